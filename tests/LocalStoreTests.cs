/*
 * Drives the app's own client services end to end. Each test gets a fresh data folder, launches
 * the app through AppHost, resolves services from its container, and checks both the in-memory
 * state and what reaches the SQLite file. Helpers wrap the repetitive calls: they look up preset
 * rules by their negative id, start matches with fixed player ids, and feed points or games one at
 * a time. Event subscriptions are made before the actions, so counts and last values reflect only
 * what the test triggers. Several tests relaunch the app on the same folder to check what survives
 * a restart, relying on AppHost putting the previous app to sleep first.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Prism.Events;
using TennisUmpire.Client.Shared;
using TennisUmpire.Client.Shared.DataAccess;
using TennisUmpire.Client.Shared.DataAccess.DataModel;
using TennisUmpire.Client.Shared.Events;
using TennisUmpire.Client.Shared.Implementation;
using TennisUmpire.Client.Shared.Services;
using TennisUmpire.DTO;
using TennisUmpireXamarin;
using Xunit;

namespace TennisUmpire.Tests
{
    /// <summary>
    /// Client services from the app's container on a real SQLite file; the API address is a closed
    /// local port, so the running uploader never reaches a server.
    /// </summary>
    public class LocalStoreTests
    {
        /// <summary>
        /// Each call points HOME at a new folder before launching, so the app opens an empty
        /// database; a later LaunchAsync without NewDataFolder reuses that folder and its file.
        /// </summary>
        static async Task<App> NewAppAsync()
        {
            AppHost.NewDataFolder();
            return await AppHost.LaunchAsync();
        }

        /// <summary>
        /// Passing false returns presets and custom rules together, as the presets test shows;
        /// Single throws unless exactly one entry has this id. The presets are -1 to -4.
        /// </summary>
        static async Task<MatchRules> PresetAsync(App app, int id) =>
            (await app.Container.Resolve<IMatchRulesService>().GetMatchRulesAsync(false)).Single(r => r.Id == id).Rules;

        /// <summary>
        /// Player ids are always id1 and id2, which the saved row is later checked against; only
        /// names, tournament and doubles vary between calls.
        /// </summary>
        static Task StartAsync(ICurrentMatchService match, MatchRules rules, string tournamentId = null, string p1 = "Ann", string p2 = "Bob", DoublesInfo doubles = null) =>
            match.StartNewMatchAsync("id1", p1, "id2", p2, rules, tournamentId, null, false, doubles);

        /// <summary>
        /// Awards points one after another with no rally length; four in a row from 0:0 win a game
        /// under the presets used here.
        /// </summary>
        static async Task PointsAsync(ICurrentMatchService match, Player player, int count)
        {
            for (var i = 0; i < count; i++)
                await match.PointWon(player, null);
        }

        /// <summary>
        /// Awards whole games directly, skipping point scoring; each call adds one game to the
        /// player's count in the current set.
        /// </summary>
        static async Task GamesAsync(ICurrentMatchService match, Player player, int count)
        {
            for (var i = 0; i < count; i++)
                await match.GameWon(player);
        }

        /// <summary>
        /// Renders each set as Player1-Player2 games, space separated; for example, a finished 6-1
        /// set followed by a fresh one gives "6-1 0-0".
        /// </summary>
        static string Sets(MatchScore score) => string.Join(" ", score.SetScores.Select(s => $"{s.Score.Player1Score}-{s.Score.Player2Score}"));

        /// <summary>
        /// The returned closure reads the captured counter, so it reports the publications made up
        /// to the moment it is called.
        /// </summary>
        static Func<int> Count<TEvent>(App app) where TEvent : PubSubEvent, new()
        {
            var count = 0;
            app.Container.Resolve<IEventAggregator>().GetEvent<TEvent>().Subscribe(() => count++);
            return () => count;
        }

        /// <summary>
        /// Reads the persisted last-match row from the data access layer rather than from the
        /// service, so asserts on it prove what was written to the file.
        /// </summary>
        static Task<LastMatchData> SavedAsync(App app) => app.Container.Resolve<LastMatchDataAccess>().FindLastMatchDataAsync();

        [Fact]
        public async Task ScoringAMatchSavesScoreAndHistoryAndPublishesEvents()
        {
            var app = await NewAppAsync();
            var match = app.Container.Resolve<ICurrentMatchService>();
            var scores = AppHost.Listen<ScoreChangedEvent, ScoreChangedEventData>(app);
            var timers = AppHost.Listen<TimerStateChangedEvent, TimerStateChangedEventData>(app);
            var started = Count<MatchStartedEvent>(app);
            var completed = Count<MatchCompletedEvent>(app);
            (MatchStatus, bool) Timer() => (timers.Last().TimerData.MatchStatus, timers.Last().TimerData.IsTimerRunning);
            StateMatchHistoryRecord Last() => match.GetHistory().Last();

            // Before a match starts there is no score, and the service throws rather than
            // returning a default.
            Assert.Throws<InvalidOperationException>(() => match.GetCurrentScore());
            // Starting publishes MatchStartedEvent once and leaves an empty history, so undo is
            // unavailable.
            await StartAsync(match, await PresetAsync(app, -1));
            Assert.Equal((1, "0-0", false), (started(), Sets(match.GetCurrentScore()), match.CanUndo));

            // Changing the server publishes a score event flagged as not a new point.
            match.SetServingPlayer(Player.Player2);
            Assert.Equal((Player.Player2, false), (scores.Last().MatchScore.ServingPlayer, scores.Last().NewPoint));

            // Passing true starts the clock: the timer event reports Playing and running, and the
            // start time is set.
            await match.StartOrResumePlayingAsync(true);
            Assert.Equal((MatchStatus.Playing, true), Timer());
            Assert.NotNull(match.StartTime);

            // a game on points: the server changes and the players change ends
            await PointsAsync(match, Player.Player1, 4);
            // Player1 wins the game, serve passes from Player2 to Player1, and the players are
            // flagged to change ends after this first game.
            var score = match.GetCurrentScore();
            Assert.Equal(("1-0", Player.Player1, true), (Sets(score), score.ServingPlayer, score.PlayersSwitched));
            // Records 0 to 3 are the four points, and only the last is marked as the game's last
            // point.
            Assert.Equal(new[] { (0, false), (1, false), (2, false), (3, true) }, match.GetHistory().Select(r => (r.Index, r.IsLastPoint.Value)));
            // After the game, the timer moves to a running break between points.
            Assert.Equal(((MatchStatus.Break, true), MatchBreakType.BreakBetweenPoints), (Timer(), timers.Last().TimerData.BreakType));
            // Acknowledging the change of ends clears the flag.
            match.SwitchPlayers();
            Assert.False(match.GetCurrentScore().PlayersSwitched);

            // a game awarded, then the set won on a point
            await match.GameWon(Player.Player2);
            // An outright game award is a single Game record, and it also counts as a last point.
            Assert.Equal((ScoreType.Game, Player.Player2, true), (Last().ScoreType, Last().Winner, Last().IsLastPoint));
            // Indices trace the records: 0-3 are the first game's points, 4 the awarded game, 5-8
            // the four awarded games, and 9-12 the points that take the set from 5-1 to 6-1. So
            // the set point is index 12, and a new set opens at 0-0.
            await GamesAsync(match, Player.Player1, 4);
            await PointsAsync(match, Player.Player1, 4);
            Assert.Equal("6-1 0-0", Sets(match.GetCurrentScore()));
            Assert.Equal((true, true, 12), (Last().IsLastGame, Last().IsLastPoint, Last().Index));
            // Winning a set switches the break type to between sets, and its score event still
            // counts as a new point.
            Assert.Equal((MatchBreakType.BreakBetweenSets, true), (timers.Last().TimerData.BreakType, scores.Last().NewPoint));

            // challenges: the set's allowance of 3, never below zero, saved without moving the activity index
            Assert.True(await match.ChangeChallenges(-1, Player.Player1));
            // Player1 starts the new set with 3; spending one leaves 2, and removing 3 more would
            // go below zero, so the call returns false and the count stays at 2 while Player2
            // keeps 3.
            Assert.False(await match.ChangeChallenges(-3, Player.Player1));
            Assert.Equal((2, 3), (match.GetCurrentScore().Player1Challenges, match.GetCurrentScore().Player2Challenges));
            // Challenge changes are written to the file, but LastActivityIndex stays at 12, the
            // last scoring record.
            var saved = await SavedAsync(app);
            Assert.Equal((2, 12, "id1", "id2"), (saved.Score.Player1Challenges, saved.LastActivityIndex, saved.Player1Id, saved.Player2Id));

            // pause and resume the timer; a second pause does nothing
            await match.PausePlayingAsync();
            // Counting events after the first pause lets the test show the second one added none;
            // the saved row also shows the clock stopped.
            var eventsAfterPause = timers.Count;
            await match.PausePlayingAsync();
            Assert.Equal((eventsAfterPause, (MatchStatus.Break, false), false), (timers.Count, Timer(), (await SavedAsync(app)).IsTimerRunning));
            // Resuming with false keeps the between-sets break status but sets the clock running
            // again, and the saved row follows.
            await match.StartOrResumePlayingAsync(false);
            Assert.Equal(((MatchStatus.Break, true), true), (Timer(), (await SavedAsync(app)).IsTimerRunning));

            // undo the set point
            await match.Undo();
            // Undo drops record 12, leaving 12 records (indices 0 to 11). The set returns to 5-1
            // with Player1 at 40:0 after three of that game's four points, and the saved index
            // falls to 11.
            score = match.GetCurrentScore();
            Assert.Equal(("5-1", "40:0", 12, 11), (Sets(score), score.CurrentGameScore.ToString(), match.GetHistory().Count, (await SavedAsync(app)).LastActivityIndex));

            // retire: the opponent wins, scoring stops
            await match.Retire(Player.Player1, "injury");
            // The Retire record carries the retiring Player1 in its Winner field while the match
            // goes to Player2; MatchCompletedEvent fires exactly once.
            Assert.Equal((Winner.Player2, ScoreType.Retire, Player.Player1, 1), (match.GetCurrentScore().Winner, Last().ScoreType, Last().Winner, completed()));
            Assert.Equal((MatchStatus.Completed, false), Timer());
            // Counts of score events, timer events and history records are snapshotted so the
            // following calls can be shown to change nothing.
            var events = (scores.Count, timers.Count, match.GetHistory().Count);
            await match.PointWon(Player.Player1, null);
            await match.StartOrResumePlayingAsync(true);
            Assert.Equal(events, (scores.Count, timers.Count, match.GetHistory().Count));
            // The retire record takes index 12, the slot freed by the undo, and the saved row
            // keeps Completed and the winner.
            saved = await SavedAsync(app);
            Assert.Equal((MatchStatus.Completed, Winner.Player2, 12), (saved.MatchStatus, saved.Score.Winner, saved.LastActivityIndex));
        }

        [Fact]
        public async Task LastMatchIsLoadedByANewAppOnTheSameFile()
        {
            var first = await NewAppAsync();
            var match = first.Container.Resolve<ICurrentMatchService>();
            // A fresh database has no last match, so loading returns false.
            Assert.False(await match.LoadLastMatchAsync());
            await StartAsync(match, await PresetAsync(first, -1));
            await PointsAsync(match, Player.Player1, 4);
            await PointsAsync(match, Player.Player2, 1);
            // Index, type, winner and both score strings per record are enough to show whether
            // history was rebuilt exactly.
            static List<(int, ScoreType, Player, string)> Records(ICurrentMatchService m) => m.GetHistory().Select(r => (r.Index, r.ScoreType, r.Winner, $"{r.SetScore} {r.GameScore}")).ToList();
            var history = Records(match);

            // No new data folder, so this launch opens the same file after AppHost sends the first
            // app to sleep.
            var second = await AppHost.LaunchAsync();
            var loaded = second.Container.Resolve<ICurrentMatchService>();
            // A new service instance stays empty until it is told to load.
            Assert.False(loaded.HasMatch);
            Assert.True(await loaded.LoadLastMatchAsync());
            Assert.Equal((match.MatchId, "Ann", "Bob"), (loaded.MatchId, loaded.Player1Name, loaded.Player2Name));
            // Four Player1 points took the first game and one Player2 point followed: 1-0 in games
            // and 0:15 in the current game.
            Assert.Equal(("1-0", "0:15"), (Sets(loaded.GetCurrentScore()), loaded.GetCurrentScore().CurrentGameScore.ToString()));
            Assert.Equal(history, Records(loaded));
            Assert.Equal((MatchStatus.Break, true), (loaded.GetCurrentTimerData().MatchStatus, loaded.GetCurrentTimerData().IsTimerRunning));

            // Two undos take back Player2's point and Player1's game-winning point, leaving 0-0
            // and 40:0.
            await loaded.Undo();
            await loaded.Undo();
            Assert.Equal(("0-0", "40:0"), (Sets(loaded.GetCurrentScore()), loaded.GetCurrentScore().CurrentGameScore.ToString()));

            // the undone records stay in the table but are not loaded again
            var third = (await AppHost.LaunchAsync()).Container.Resolve<ICurrentMatchService>();
            Assert.True(await third.LoadLastMatchAsync());
            // Three records remain, indices 0 to 2, which are Player1's first three points.
            Assert.Equal((3, "40:0"), (third.GetHistory().Count, third.GetCurrentScore().CurrentGameScore.ToString()));
            await third.PointWon(Player.Player2, null);
            // The next point reuses index 3 instead of continuing after the undone records still
            // stored in the table.
            Assert.Equal(3, third.GetHistory().Last().Index);
        }

        [Fact]
        public async Task RulesChangeMidMatchOnlyWhenTheScoreStaysTheSame()
        {
            var app = await NewAppAsync();
            var match = app.Container.Resolve<ICurrentMatchService>();
            await StartAsync(match, await PresetAsync(app, -1));
            await PointsAsync(match, Player.Player1, 4);
            await match.PointWon(Player.Player2, null);
            // Set after the points, so the test can check that the server survives the rules
            // change.
            match.SetServingPlayer(Player.Player1);

            // The pro set preset (-2) is accepted because 1-0 and 0:15 are still a valid,
            // unfinished score under it.
            Assert.True(match.ChangeRules(await PresetAsync(app, -2)));
            var score = match.GetCurrentScore();
            Assert.Equal(("Pro set", "1-0", "0:15", Player.Player1), (match.GetRules().Name, Sets(score), score.CurrentGameScore.ToString(), score.ServingPlayer));
            // a reload keeps the new rules: eight games win a pro set, and with it the match
            var reloaded = (await AppHost.LaunchAsync()).Container.Resolve<ICurrentMatchService>();
            Assert.True(await reloaded.LoadLastMatchAsync());
            // Six more games make 7-0 with no winner yet; the eighth game wins the single pro set
            // and with it the match.
            await GamesAsync(reloaded, Player.Player1, 6);
            Assert.Equal(("Pro set", Winner.None), (reloaded.GetRules().Name, reloaded.GetCurrentScore().Winner));
            await reloaded.GameWon(Player.Player1);
            Assert.Equal(("8-0", Winner.Player1), (Sets(reloaded.GetCurrentScore()), reloaded.GetCurrentScore().Winner));

            // four games already won would have ended a Fast 4 set: refused, rules kept
            await StartAsync(match, await PresetAsync(app, -1));
            await GamesAsync(match, Player.Player1, 4);
            // ChangeRules is synchronous and reports refusal through its return value, not an
            // exception.
            Assert.False(match.ChangeRules(await PresetAsync(app, -4)));
            Assert.Equal(("2 of 3 sets", "4-0"), (match.GetRules().Name, Sets(match.GetCurrentScore())));
        }

        [Fact]
        public async Task MatchRulesPresetsAndCustomRulesAreKept()
        {
            var app = await NewAppAsync();
            var service = app.Container.Resolve<IMatchRulesService>();

            var presets = await service.GetMatchRulesAsync(false);
            // Exactly four presets come back in this order with negative ids; asking for custom
            // rules only (true) gives nothing on a new file.
            Assert.Equal(new[] { (-1, "2 of 3 sets"), (-2, "Pro set"), (-3, "USTA 10 pt. tiebreaker"), (-4, "Fast 4") }, presets.Select(p => (p.Id, p.Rules.Name)));
            Assert.Empty(await service.GetMatchRulesAsync(true));

            // Short sets its winning score on SetRules, while Long sets it on the match rules,
            // which is why Long's set winning score later reads 0.
            var first = await service.InsertMatchRulesAsync(new MatchRulesModel { Rules = new MatchRules { Name = "Short", SetRules = { WinningScore = 4, Challenges = 2 } } });
            var second = await service.InsertMatchRulesAsync(new MatchRulesModel { Rules = new MatchRules { Name = "Long", WinningScore = 3 } });
            // Custom rules get ids from 1 upward in insertion order.
            Assert.Equal((1, 2), (first, second));
            // Names must be unique: a second rule named Short is refused.
            await Assert.ThrowsAsync<DuplicateMatchRulesException>(() => service.InsertMatchRulesAsync(new MatchRulesModel { Rules = new MatchRules { Name = "Short" } }));

            var read = await service.GetMatchRulesAsync(first);
            Assert.Equal((first, "Short", 4, 2), (read.Id, read.Rules.Name, read.Rules.SetRules.WinningScore, read.Rules.SetRules.Challenges));

            // The model read back is edited and saved under the same id; the custom list stays in
            // id order.
            read.Rules.Name = "Shorter";
            read.Rules.SetRules.WinningScore = 3;
            await service.UpdateMatchRulesAsync(read);
            var custom = await service.GetMatchRulesAsync(true);
            Assert.Equal(new[] { (first, "Shorter", 3), (second, "Long", 0) }, custom.Select(c => (c.Id, c.Rules.Name, c.Rules.SetRules.WinningScore)));
            // Four presets plus two custom rules.
            Assert.Equal(6, (await service.GetMatchRulesAsync(false)).Count);

            await service.DeleteMatchRulesAsync(first);
            Assert.Equal(new[] { second }, (await service.GetMatchRulesAsync(true)).Select(c => c.Id));
        }

        [Fact]
        public async Task ReadingMissingMatchRulesThrowsNotFound()
        {
            var app = await NewAppAsync();
            // No custom rule has been inserted, so id 1 does not exist yet.
            await Assert.ThrowsAsync<NotFoundException>(() => app.Container.Resolve<IMatchRulesService>().GetMatchRulesAsync(1));
        }

        [Fact]
        public async Task LocalPlayerNamesAreOrderedByMatchesThenLastPlayed()
        {
            var app = await NewAppAsync();
            var players = app.Container.Resolve<IPlayersService>();
            // Dates are fixed offsets from ten days ago: Ann is added on days 1 and 3, Bob on day
            // 2, Cid on day 4.
            var day = DateTime.UtcNow.Date.AddDays(-10);
            await players.AddPlayerAsync("Ann", day.AddDays(1));
            await players.AddPlayerAsync("Bob", day.AddDays(2));
            await players.AddPlayerAsync("Ann", day.AddDays(3));
            await players.AddPlayerAsync("Cid", day.AddDays(4));
            // Ann's two entries put her first; Cid and Bob have one each, and Cid's is later.
            Assert.Equal(new[] { "Ann", "Cid", "Bob" }, await players.GetLocalPlayerNamesAsync());

            // a match outside a tournament counts its named players (Bob's second match puts him
            // first); a tournament match and an empty name add nothing
            var match = app.Container.Resolve<ICurrentMatchService>();
            var rules = await PresetAsync(app, -1);
            await StartAsync(match, rules, p1: "", p2: "Bob");
            await StartAsync(match, rules, tournamentId: "t1", p1: "Dan", p2: "Bob");
            // Bob now has two like Ann, but his latest is today, later than Ann's day 3, so he
            // leads, and Cid with one follows.
            Assert.Equal(new[] { "Bob", "Ann", "Cid" }, await players.GetLocalPlayerNamesAsync());
        }

        [Fact]
        public async Task StartedMatchQueuesCreateAndScoreRequestsInOrderWhileServerIsUnreachable()
        {
            var app = await NewAppAsync();
            var match = app.Container.Resolve<ICurrentMatchService>();
            var queue = app.Container.Resolve<PendingRequestDataAccess>();
            await StartAsync(match, await PresetAsync(app, -1));
            // 7 is the rally length, carried into the update request; null means none.
            await match.PointWon(Player.Player1, 7);
            await match.PointWon(Player.Player2, null);

            // the uploader tries the oldest request, fails and keeps it for a retry
            PendingRequest next = null;
            // Polls up to 200 times at 25 ms, about 5 seconds, until the head of the queue shows a
            // failed attempt, since the uploader runs on its own schedule.
            for (var i = 0; i < 200 && (next == null || next.RetryCount == 0); i++)
            {
                await Task.Delay(25);
                next = await queue.GetNextPendingRequestAsync();
            }
            // The oldest request is the match creation, and the failed attempt recorded both a
            // retry count and a first-retry time.
            Assert.Equal(((byte)PendingRequestType.CreateMatch, true), (next.Request, next.RetryCount >= 1 && next.FirstRetryUtc > DateTime.MinValue));

            var requests = new List<PendingRequest>();
            // Drains the queue in the order GetNextPendingRequestAsync yields, deleting each entry
            // so the next call returns the following one; the loop ends when null comes back.
            for (; next != null; next = await queue.GetNextPendingRequestAsync())
            {
                requests.Add(next);
                await queue.DeletePendingRequestAsync(next.Id);
            }
            // One create request, then one request per point, each deserialized below as
            // MatchUpdateData.
            Assert.Equal(new byte[] { 1, 2, 2 }, requests.Select(r => r.Request));
            var created = JsonConvert.DeserializeObject<MatchData>(requests[0].SerializedModel);
            Assert.Equal((match.MatchId, "Ann", false), (created.MatchId, created.Player1Name, created.Upgraded));
            var updates = requests.Skip(1).Select(r => JsonConvert.DeserializeObject<MatchUpdateData>(r.SerializedModel)).ToList();
            Assert.All(updates, u => Assert.Equal(match.MatchId, u.MatchId));
            // Indices 0 and 1, and the game score after each point, show that every update carries
            // the score as of its own point.
            Assert.Equal(new[] { (0, Player.Player1, (int?)7, "15:0"), (1, Player.Player2, null, "15:15") },
                updates.Select(u => (u.Activity.Index, u.Activity.Winner, u.Activity.RallyLength, u.Score.CurrentGameScore.ToString())));
        }

        [Fact]
        public async Task UploaderSuspendedAgainAfterAQuickRestartStops()
        {
            var app = await NewAppAsync();
            var uploader = app.Container.Resolve<IBackgroundUploader>();
            // the first loop ends only after the second one has started
            uploader.Suspend();
            uploader.Start();
            await Task.Delay(200);
            // This second suspend is the one under test: after it, no loop may still be uploading.
            uploader.Suspend();
            await Task.Delay(200);

            await StartAsync(app.Container.Resolve<ICurrentMatchService>(), await PresetAsync(app, -1));
            await Task.Delay(500);
            // The new match queued a create request; after half a second it has never been
            // attempted, so its retry count is still 0.
            Assert.Equal(0, (await app.Container.Resolve<PendingRequestDataAccess>().GetNextPendingRequestAsync()).RetryCount);
        }

        [Fact]
        public void MergeListsRewritesTheLookupListInPlace()
        {
            var lookup = new ObservableCollection<string>();
            // The lookup becomes the two sources combined, with Bob appearing once though both
            // lists hold him.
            ListUtils.MergeLists(lookup, new[] { "Ann", "Bob" }, new[] { "Bob", "Cid" });
            Assert.Equal(new[] { "Ann", "Bob", "Cid" }, lookup);

            // names already in place stay; only the missing one is added and the stale one removed
            lookup = new ObservableCollection<string> { "Ann", "Cid", "Old" };
            var changes = new List<(NotifyCollectionChangedAction, string)>();
            // Add notifications carry NewItems and Remove notifications carry OldItems, so each is
            // recorded with its single item.
            lookup.CollectionChanged += (_, e) => changes.Add((e.Action, (string)(e.NewItems ?? e.OldItems)[0]));
            ListUtils.MergeLists(lookup, new[] { "Ann", "Bob" }, new[] { "Cid" });
            Assert.Equal(new[] { "Ann", "Bob", "Cid" }, lookup);
            // Exactly one add and one remove: Ann and Cid were already present and raise no
            // events.
            Assert.Equal(new[] { (NotifyCollectionChangedAction.Add, "Bob"), (NotifyCollectionChangedAction.Remove, "Old") }, changes);

            // A plain List also works, and an existing wrong order is corrected.
            var reordered = new List<string> { "Cid", "Bob", "Ann" };
            ListUtils.MergeLists(reordered, new[] { "Ann" }, new[] { "Bob", "Cid" });
            Assert.Equal(new[] { "Ann", "Bob", "Cid" }, reordered);
            // Empty sources clear the target.
            ListUtils.MergeLists(reordered, new string[0], new string[0]);
            Assert.Empty(reordered);
        }

        /// <summary>
        /// The LastMatch columns added by version 12, dropped to recreate a version 11 layout and
        /// checked after the upgrade.
        /// </summary>
        static readonly string[] Version12Columns = { "Player1Id", "Player2Id", "Player1AId", "Player1AName", "Player1BId", "Player1BName", "Player2AId", "Player2AName", "Player2BId", "Player2BName", "IsDoubles" };

        [Theory]
        [InlineData(11)] // the LastMatch columns of version 12 are missing; the saved match is kept
        [InlineData(1)] // only the version table exists, so every upgrade step runs
        public async Task DatabaseStampedWithAnOlderVersionIsUpgraded(int version)
        {
            // A match is saved first, so there is a LastMatch row to keep or lose.
            var old = await NewAppAsync();
            var oldMatch = old.Container.Resolve<ICurrentMatchService>();
            await StartAsync(oldMatch, await PresetAsync(old, -1));
            await PointsAsync(oldMatch, Player.Player2, 2);
            // Version 11 loses only the columns; version 1 loses every data table, leaving the
            // Version table alone.
            var drops = version == 11
                ? Version12Columns.Select(c => $"ALTER TABLE LastMatch DROP COLUMN {c}")
                : new[] { "Matches", "LastMatch", "LastMatchHistory", "Players", "MatchRules", "PendingRequests" }.Select(t => $"DROP TABLE {t}");
            // A connection of its own, so the old app's running uploader waits on the file lock
            // instead of stepping on these statements.
            using (var own = new SQLite.SQLiteConnection(old.Container.Resolve<ISQLiteDbConnection>().GetAsyncConnection().DatabasePath))
            {
                foreach (var sql in drops)
                    own.Execute(sql);
                // Stamps the Version row with id 1 with the older number, so the next launch sees
                // an out-of-date schema.
                own.Execute("UPDATE Version SET VersionNumber = ? WHERE Id = ?", version, 1);
            }

            // Relaunching on the same file runs the upgrade during start.
            var app = await AppHost.LaunchAsync();
            var db = app.Container.Resolve<ISQLiteDbConnection>().GetAsyncConnection();
            // The stamp reaches the current version, and LastMatch has every version 12 column
            // again.
            Assert.Equal(DataSchema.CurrentVersion, (await db.FindAsync<VersionEntity>(1)).VersionNumber);
            Assert.Subset((await db.GetTableInfoAsync("LastMatch")).Select(c => c.Name).ToHashSet(), Version12Columns.ToHashSet());
            var match = app.Container.Resolve<ICurrentMatchService>();
            // Only the column upgrade keeps the saved match; after the table drops there is
            // nothing to load.
            Assert.Equal(version == 11, await match.LoadLastMatchAsync());
            if (version == 11)
                Assert.Equal(("0:30", 2), (match.GetCurrentScore().CurrentGameScore.ToString(), match.GetHistory().Count));

            // Every table works after the upgrade: a doubles match saves its team names and index
            // 0, Cid enters the players list, the first custom rule gets id 1, and a pending
            // request is queued.
            await StartAsync(match, await PresetAsync(app, -1), p1: "Cid", doubles: new DoublesInfo { Player1AName = "Ann", Player2BName = "Dan" });
            await match.PointWon(Player.Player1, null);
            var saved = await SavedAsync(app);
            Assert.Equal((true, "Ann", "Dan", 0), (saved.IsDoubles, saved.Team1.PlayerAName, saved.Team2.PlayerBName, saved.LastActivityIndex));
            Assert.Contains("Cid", await app.Container.Resolve<IPlayersService>().GetLocalPlayerNamesAsync());
            Assert.Equal(1, await app.Container.Resolve<IMatchRulesService>().InsertMatchRulesAsync(new MatchRulesModel { Rules = new MatchRules { Name = "Mine" } }));
            Assert.NotNull(await app.Container.Resolve<PendingRequestDataAccess>().GetNextPendingRequestAsync());
        }
    }
}
