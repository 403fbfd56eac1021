/*
 * Integration tests that run the whole client app against a score server shared by the test
 * collection. Each test launches an app with fresh local data, signs users in by replaying the
 * provider callback through the deep-link activity, drives services resolved from the app's
 * container, and checks what the server returns. The server address comes from an environment
 * variable that the constructor sets and Dispose puts back. A few tests point it mid-test at a
 * local listener or an unused port to check how the client maps failures. Uploads go through a
 * background queue, so tests poll that queue before reading back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using Android.Content;
using Billing;
using Newtonsoft.Json;
using Prism.Events;
using TennisUmpire.Client.Shared.DataAccess;
using TennisUmpire.Client.Shared.Events;
using TennisUmpire.Client.Shared.Services;
using TennisUmpire.DTO;
using TennisUmpire.Scoring;
using TennisUmpireXamarin;
using TennisUmpireXamarin.Droid.DeepLinking;
using TennisUmpireXamarin.Services;
using Xunit;

namespace TennisUmpire.Tests
{
    /// <summary>
    /// The app against the score server stand-in: every call goes through the app's container and
    /// its own HTTP handler. Each test signs its own users in (new provider tokens), so the data
    /// it sees on the shared server is its own.
    /// </summary>
    [Collection(ScoreServerCollection.Name)]
    public class ServerTests : IDisposable
    {
        const string UrlVariable = "TENNIS_UMPIRE_API_URL";
        /// <summary>
        /// This is captured when the instance is created, before the constructor overwrites the
        /// variable, so Dispose can put back whatever was there.
        /// </summary>
        readonly string _previousUrl = Environment.GetEnvironmentVariable(UrlVariable);
        readonly ScoreServerFixture _server;

        public ServerTests(ScoreServerFixture server)
        {
            _server = server;
            // The variable is process-wide. Some tests change it after the app has started and
            // expect the next calls to go to the new address, so they rely on the app reading it
            // for each request.
            Environment.SetEnvironmentVariable(UrlVariable, server.Url);
            // Signing out here and in Dispose means every test starts signed out, whatever the
            // test before it left.
            SignOut();
        }

        public void Dispose()
        {
            SignOut();
            Environment.SetEnvironmentVariable(UrlVariable, _previousUrl);
        }

        // ---- Sign-in

        [Fact]
        public async Task SignInStoresTokensAndUserAndAStaleAccessTokenIsRefreshed()
        {
            var app = await StartAsync();
            var userId = await SignInAsync(app, ProviderEnum.Google, NewToken(), "Ann Lee");
            var identity = Get<IAuthenticatedIdentityService>(app);
            Assert.True(identity.IsAuhtenticated);
            Assert.Equal("Ann Lee", identity.UserName);
            Assert.NotNull(await identity.GetAccessTokenAsync());
            var refreshToken = await identity.GetRefreshTokenAsync();
            Assert.NotNull(refreshToken);

            // Only the access token is spoiled; the stored refresh token stays as it was.
            await identity.SetAccessTokenAsync("stale");
            var players = await Get<IPlayersService>(app).GetServerUserPlayersAsync(10, PlayerSorting.Name, true, PlayerFilter.All, false, null, null);

            // The call still succeeds, returning an empty list because the user is new. Both
            // stored tokens then differ from before, so the client refreshed after the stale token
            // and stored the new pair, refresh token included.
            Assert.Empty(players.Records);
            Assert.NotEqual("stale", await identity.GetAccessTokenAsync());
            Assert.NotEqual(refreshToken, await identity.GetRefreshTokenAsync());
            // The refreshed tokens still belong to the same user.
            Assert.Equal(userId, (await Get<IApiClient>(app).GetUserDataAsync()).UserId);
        }

        // ---- Matches

        [Fact]
        public async Task ScoredMatchIsUploadedAndResumedOnANewApp()
        {
            var app = await StartAsync();
            var match = Get<ICurrentMatchService>(app);
            await match.StartNewMatchAsync("ann", "Ann", "bea", "Bea", OneSet(), null, null, false, null);
            for (var i = 0; i < 4; i++)
                await match.PointWon(Player.Player1, null);
            await match.PointWon(Player.Player2, 3);
            // Points are queued and sent in the background, so the server is read only once the
            // queue is empty.
            await UploadedAsync(app);

            var state = await Get<IMatchClient>(app).GetFullMatchState(match.MatchId, null);
            // Five points carry activity indexes 0 to 4.
            Assert.Equal(("Ann", "Bea", 4), (state.Player1Name, state.Player2Name, state.LastActivityIndex));
            Assert.Equal((1, 1), (state.Score.SetScores[0].Score.Player1ScoreInt, state.Score.CurrentGameScore.Player2ScoreInt));

            // This second app starts with its own fresh data folder, so it can only get the match
            // from the server.
            var app2 = await StartAsync();
            var resumed = Get<ICurrentMatchService>(app2);
            await resumed.ResumeMatchAsync(match.MatchId, null, false);
            Assert.Equal(match.MatchId, resumed.MatchId);
            var score = JsonConvert.SerializeObject(match.GetCurrentScore());
            Assert.Equal(score, JsonConvert.SerializeObject(resumed.GetCurrentScore()));

            // a restart before the next point keeps the resumed score, and undoing a point goes back to it
            var app3 = await AppHost.LaunchAsync();
            resumed = Get<ICurrentMatchService>(app3);
            Assert.True(await resumed.LoadLastMatchAsync());
            Assert.Equal(score, JsonConvert.SerializeObject(resumed.GetCurrentScore()));
            await resumed.PointWon(Player.Player1, null);
            // Undo drops the point just scored, bringing the score back to the one resumed from
            // the server.
            await resumed.Undo();
            Assert.Equal(score, JsonConvert.SerializeObject(resumed.GetCurrentScore()));

            await resumed.PointWon(Player.Player2, null);
            await UploadedAsync(app3);
            var activity = await Get<IMatchHistoryService>(app3).GetMatchActivityAsync(match.MatchId, null, null);
            // There are exactly six activities, indexed 0 to 5: the first five points and the
            // final one. The point that was undone leaves no entry of its own.
            Assert.Equal(Enumerable.Range(0, 6), activity.Select(a => a.Index));
        }

        [Fact]
        public async Task HistoryIsPagedByTimeAndFilteredByPlayerWithActivityAndDetails()
        {
            var app = await StartAsync();
            await SignInAsync(app, ProviderEnum.Google, NewToken(), "Ann");
            var scored = Get<ICurrentMatchService>(app);
            await scored.StartNewMatchAsync("ann", "Ann", "cid", "Cid", OneSet(), null, null, false, null);
            // The second argument is stored as the rally length, which is checked below through
            // the activity.
            await scored.PointWon(Player.Player1, 5);
            await scored.PointWon(Player.Player2, null);
            var matches = Get<IMatchClient>(app);
            // These are created straight through the match client with start times two and three
            // hours back. Together with the scored match they give a known newest-first order.
            var older = NewMatch("ann", "bea", DateTimeOffset.Now.AddHours(-2));
            var oldest = NewMatch("bea", "cid", DateTimeOffset.Now.AddHours(-3));
            await matches.CreateMatchAsync(older);
            await matches.CreateMatchAsync(oldest);
            await UploadedAsync(app);
            var history = Get<IMatchHistoryService>(app);
            // The cutoff is a minute ahead so the match started just now falls before it.
            var now = DateTime.Now.AddMinutes(1);

            // The first page holds the two newest matches; with the last argument true they come
            // without statistics.
            var page = await history.GetMatchesAsync(now, 2, null, null, true);
            Assert.Equal(new[] { scored.MatchId, older.MatchId }, page.Select(m => m.MatchId));
            Assert.All(page, m => Assert.Null(m.Statistics));
            // The next page uses the last start time seen as its cutoff and returns only the
            // oldest match, so that cutoff excludes the match it came from. With the last argument
            // false, statistics are filled in.
            var next = await history.GetMatchesAsync(page[1].StartTime.Value.LocalDateTime, 2, null, null, false);
            Assert.Equal(oldest.MatchId, Assert.Single(next).MatchId);
            Assert.NotNull(next[0].Statistics);
            // One player id keeps the matches that player appears in; two ids keep only the match
            // between those two players.
            Assert.Equal(new[] { scored.MatchId, older.MatchId }, (await history.GetMatchesAsync(now, 10, "ann", null, true)).Select(m => m.MatchId));
            Assert.Equal(older.MatchId, Assert.Single(await history.GetMatchesAsync(now, 10, "bea", "ann", true)).MatchId);

            var activity = await history.GetMatchActivityAsync(scored.MatchId, "ann", null);
            Assert.Equal(new[] { Player.Player1, Player.Player2 }, activity.Select(a => a.Winner));
            var details = await matches.GetMatchDetails(scored.MatchId, "ann", null);
            // Ann's session created the scored match, so it is owned. Two points give a last index
            // of 1, and the first rally was 5.
            Assert.Equal((true, 1, 5), (details.IsOwned, details.LastActivity.Index, activity.First().RallyLength));
            Assert.NotNull(details.Statistics);
        }

        [Fact]
        public async Task MatchIsLinkedUnlinkedAndDeletedByItsOwner()
        {
            var app = await StartAsync();
            var annToken = NewToken();
            await SignInAsync(app, ProviderEnum.Google, annToken, "Ann");
            var matches = Get<IMatchClient>(app);
            var history = Get<IMatchHistoryService>(app);
            var data = NewMatch("ann", "bea", DateTimeOffset.Now.AddHours(-1));
            await matches.CreateMatchAsync(data);
            var deleted = new List<string>();
            // This collects the match id of every MatchDeletedEvent the app raises from here on.
            Get<IEventAggregator>(app).GetEvent<MatchDeletedEvent>().Subscribe(e => deleted.Add(e.MatchId));

            // Bea is a different user on another provider. Linking Ann's match brings it into
            // Bea's history until she unlinks it.
            await SignInAsync(app, ProviderEnum.Apple, NewToken(), "Bea");
            await matches.LinkMatchAsync(data.MatchId);
            Assert.True((await matches.GetMatchDetails(data.MatchId, null, null)).IsLinked);
            Assert.Single(await history.GetMatchesAsync(DateTime.Now, 10, null, null, true));
            await matches.UnlinkMatchAsync(data.MatchId);
            Assert.Empty(await history.GetMatchesAsync(DateTime.Now, 10, null, null, true));
            // Bea has linked the match but does not own it, so her delete is refused as a bad
            // request.
            await Assert.ThrowsAsync<BadRequestException>(() => matches.DeleteMatchAsync(data.MatchId, null));

            // The same provider token signs Ann back in as the same user, who owns the match.
            await SignInAsync(app, ProviderEnum.Google, annToken, "Ann");
            await matches.DeleteMatchAsync(data.MatchId, null);
            // Between subscribing and here the event is raised twice in all, each time for this
            // match.
            Assert.Equal(new[] { data.MatchId, data.MatchId }, deleted);
            // Once deleted, the match is reported as not found.
            await Assert.ThrowsAsync<MatchNotFoundException>(() => matches.GetMatchDetails(data.MatchId, null, null));
        }

        [Fact]
        public async Task FinishedMatchIsEnteredAndItsDetailsUpdated()
        {
            var app = await StartAsync();
            await SignInAsync(app, ProviderEnum.Google, NewToken(), "Ann");
            var matches = Get<IMatchClient>(app);
            var id = Guid.NewGuid().ToString();
            var start = DateTimeOffset.Now.AddDays(-1);

            // A finished result is entered without scoring any points; WonBy supplies a 6-0
            // single-set win for Player2.
            await matches.EnterMatchAsync(id, "ann", "Ann", "bea", "Bea", WonBy(Player.Player2), start);
            var changes = new Dictionary<string, object> { ["LocationName"] = "Lake" };
            // Both updates pass the same second argument, and the later location is the one kept.
            await matches.UpdateMatchAsync(id, "t1", changes);
            changes["LocationName"] = "Park";
            await matches.UpdateMatchAsync(id, "t1", changes);

            var entered = Assert.Single(await Get<IMatchHistoryService>(app).GetMatchesAsync(DateTime.Now, 10, "bea", null, true));
            Assert.Equal((id, true, "Park"), (entered.MatchId, entered.IsOwned, entered.LocationName));
            Assert.Equal((Winner.Player2, 6), (entered.Score.Winner, entered.Score.SetScores[0].Score.Player2ScoreInt));
            // Only whole seconds are compared, so sub-second differences are tolerated.
            Assert.Equal(start.ToUnixTimeSeconds(), entered.StartTime.Value.ToUnixTimeSeconds());
        }

        // ---- Players

        [Fact]
        public async Task PlayersAreListedSortedFilteredByNameAndPaged()
        {
            var app = await StartAsync();
            await SignInAsync(app, ProviderEnum.Google, NewToken(), "Ann");
            var players = Get<IPlayersService>(app);
            var ids = new Dictionary<string, string>();
            // The names are in mixed case; the asserts below show that sorting and the name search
            // ignore case.
            foreach (var name in new[] { "Carla", "alan", "Bob" })
                ids[name] = await AddPlayerAsync(players, name);
            await players.SetServerPlayerFavoriteAsync(ids["Bob"], true);
            // Carla is the only one of the three with a match, so she leads the last-played sort.
            await Get<IMatchClient>(app).EnterMatchAsync(Guid.NewGuid().ToString(), ids["Carla"], "Carla", "x", "X", WonBy(Player.Player1), DateTimeOffset.Now);
            // This local shortcut fixes the arguments that these asserts don't vary.
            Task<PagedResponse<PlayerData>> List(int count, PlayerSorting sorting, bool asc, PlayerFilter filter = PlayerFilter.All, string name = null, string token = null) =>
                players.GetServerUserPlayersAsync(count, sorting, asc, filter, false, name, token);

            var page = await List(2, PlayerSorting.Name, true);
            // Ascending by name with case ignored gives alan, Bob, Carla, two per page.
            Assert.Equal(new[] { "alan", "Bob" }, Names(page));
            var last = await List(2, PlayerSorting.Name, true, token: page.ContinuationToken);
            Assert.Equal(new[] { "Carla" }, Names(last));
            // The second page holds the rest, so it ends the listing with no continuation token.
            Assert.Null(last.ContinuationToken);
            Assert.Equal(new[] { "Carla", "Bob", "alan" }, Names(await List(10, PlayerSorting.Name, false)));
            Assert.Equal("Carla", (await List(10, PlayerSorting.LastMatchPlayed, false)).Records[0].Name);
            Assert.Equal(new[] { "Bob" }, Names(await List(10, PlayerSorting.Name, true, PlayerFilter.Favorites)));
            // A filter of "LA" matches alan and Carla but not Bob, so the name filter matches any
            // part of the name, ignoring case.
            Assert.Equal(new[] { "alan", "Carla" }, Names(await List(10, PlayerSorting.Name, true, name: "LA")));
        }

        [Fact]
        public async Task PlayerIsAddedUpdatedAndGetsFavouriteAndNotifications()
        {
            var app = await StartAsync();
            await SignInAsync(app, ProviderEnum.Google, NewToken(), "Ann");
            var players = Get<IPlayersService>(app);
            var id = await AddPlayerAsync(players, "Dan");

            // The update is keyed by PlayerId, and the name, handedness and notes all change in
            // one call.
            await players.UpdateSeverPlayerAsync(new PlayerUpdateData { PlayerId = id, Name = "Dan Ray", RightHanded = false, Notes = "lefty" });
            await players.SetServerPlayerFavoriteAsync(id, true);
            await players.SetServerPlayerNotificationsAsync(id, true);
            var details = await players.GetServerPlayerDetailsAsync(id);
            // CanEdit is true for the user who added the player.
            Assert.Equal(("Dan Ray", (bool?)false, "lefty", true), (details.Name, details.RightHanded, details.Notes, details.CanEdit));
            Assert.Equal((true, true), (details.IsFavorite, details.NotificationsOn));

            // Both flags can be turned off again, not only on.
            await players.SetServerPlayerFavoriteAsync(id, false);
            await players.SetServerPlayerNotificationsAsync(id, false);
            details = await players.GetServerPlayerDetailsAsync(id);
            Assert.Equal((false, false), (details.IsFavorite, details.NotificationsOn));
        }

        [Fact]
        public async Task PlayerIsClaimedAsSelfAndASecondSelfIsRefused()
        {
            var app = await StartAsync();
            await SignInAsync(app, ProviderEnum.Google, NewToken(), "Ann");
            var players = Get<IPlayersService>(app);
            var me = await AddPlayerAsync(players, "Me");
            var coach = await AddPlayerAsync(players, "Coach");
            await AddPlayerAsync(players, "Stranger");
            // No player counts as self until one is claimed.
            Assert.Null(await players.GetServerSelfPlayerAsync());

            await players.SetServerPlayerClaimedAsync(me, ClaimedRelationship.Self);
            // Each user can have only one self: a second self claim is refused with
            // SelfPlayerExists, while a coach claim goes through.
            await Assert.ThrowsAsync<SelfPlayerExists>(() => players.SetServerPlayerClaimedAsync(coach, ClaimedRelationship.Self));
            await players.SetServerPlayerClaimedAsync(coach, ClaimedRelationship.Coach);

            var self = await players.GetServerSelfPlayerAsync();
            Assert.Equal((me, ClaimedRelationship.Self), (self.PlayerId, self.Relationship));
            var claimed = await players.GetServerUserPlayersAsync(10, PlayerSorting.Name, true, PlayerFilter.Claimed, false, null, null);
            // The claimed filter lists Coach and Me by name and leaves out Stranger.
            Assert.Equal(new[] { "Coach", "Me" }, Names(claimed));

            // any other conflict is an error too
            using var listener = Answering(HttpStatusCode.Conflict, out var url, "{\"users_exist\":\"x\"}");
            // From here the same app talks to a local listener that answers every request with 409
            // and a body holding a users_exist key.
            Environment.SetEnvironmentVariable(UrlVariable, url);
            // Assert.ThrowsAsync matches the exact type, so this conflict must surface as a plain
            // Exception, not SelfPlayerExists or any other subclass.
            await Assert.ThrowsAsync<Exception>(() => players.SetServerPlayerClaimedAsync(coach, ClaimedRelationship.Self));
        }

        [Fact]
        public async Task MergedPlayerHandsItsMatchesAndFlagsToTheOther()
        {
            var app = await StartAsync();
            await SignInAsync(app, ProviderEnum.Google, NewToken(), "Ann");
            var players = Get<IPlayersService>(app);
            var from = await AddPlayerAsync(players, "Eve");
            var to = await AddPlayerAsync(players, "Eva");
            // Only the player being merged away is a favourite, so the flag on the other
            // afterwards can only come from the merge.
            await players.SetServerPlayerFavoriteAsync(from, true);
            var matchId = Guid.NewGuid().ToString();
            await Get<IMatchClient>(app).EnterMatchAsync(matchId, from, "Eve", "x", "X", WonBy(Player.Player1), DateTimeOffset.Now.AddHours(-1));

            await players.MergePlayersAsync(from, to);

            // After the merge the source player no longer exists.
            await Assert.ThrowsAsync<PlayerNotFoundException>(() => players.GetServerPlayerDetailsAsync(from));
            Assert.True((await players.GetServerPlayerDetailsAsync(to)).IsFavorite);
            // The match entered for Eve now shows in Eva's history.
            Assert.Equal(matchId, Assert.Single(await Get<IMatchHistoryService>(app).GetMatchesAsync(DateTime.Now, 10, to, null, true)).MatchId);
        }

        [Fact]
        public async Task PlayerIsDeletedUnlessAMatchNamesIt()
        {
            var app = await StartAsync();
            await SignInAsync(app, ProviderEnum.Google, NewToken(), "Ann");
            var players = Get<IPlayersService>(app);
            var played = await AddPlayerAsync(players, "Fay");
            var unused = await AddPlayerAsync(players, "Gus");
            await Get<IMatchClient>(app).EnterMatchAsync(Guid.NewGuid().ToString(), played, "Fay", "x", "X", WonBy(Player.Player1), DateTimeOffset.Now);

            // A player named in a match can't be deleted: the refusal becomes PlayerHasMatches.
            await Assert.ThrowsAsync<PlayerHasMatches>(() => players.DeletePlayersAsync(played));
            await players.DeletePlayersAsync(unused);

            // Only Gus was removed, leaving Fay.
            Assert.Equal(new[] { "Fay" }, Names(await players.GetServerUserPlayersAsync(10, PlayerSorting.Name, true, PlayerFilter.All, false, null, null)));
        }

        [Fact]
        public async Task HeadToHeadCountsFinishedMatchesOnEitherSide()
        {
            var app = await StartAsync();
            await SignInAsync(app, ProviderEnum.Google, NewToken(), "Ann");
            var players = Get<IPlayersService>(app);
            var hal = await AddPlayerAsync(players, "Hal");
            var ida = await AddPlayerAsync(players, "Ida");
            var matches = Get<IMatchClient>(app);
            Task Enter(string p1, string p2, MatchScore score) =>
                matches.EnterMatchAsync(Guid.NewGuid().ToString(), p1, "", p2, "", score, DateTimeOffset.Now);
            // Hal wins as Player1, Hal wins as Player2, and Ida wins as Player1. The last match
            // has an empty score with no winner, so the count is 2-1 to Hal and the unfinished
            // match is left out.
            await Enter(hal, ida, WonBy(Player.Player1));
            await Enter(ida, hal, WonBy(Player.Player2));
            await Enter(ida, hal, WonBy(Player.Player1));
            await Enter(hal, ida, new MatchScore());

            var h2h = await players.GetHeadToHeadDataAsync(hal, ida);

            Assert.Equal(("Hal", "Ida", 2, 1), (h2h.Player1Name, h2h.Player2Name, h2h.Player1Wins, h2h.Player2Wins));
        }

        [Fact]
        public async Task InviteLinkIsCreatedReadAcceptedListedUpdatedTransferredAndDeleted()
        {
            var app = await StartAsync();
            var annToken = NewToken();
            await SignInAsync(app, ProviderEnum.Google, annToken, "Ann");
            var players = Get<IPlayersService>(app);
            var jo = await AddPlayerAsync(players, "Jo");
            var joB = await AddPlayerAsync(players, "Jo B");
            var invite = await players.CreateInviteLinkAsync(jo, false);
            // The share URL ends with the invite path and the invite id.
            Assert.EndsWith("/player/invite/" + invite.Id, invite.Url);

            // Bea, a second user, reads and accepts the invite.
            var bea = await SignInAsync(app, ProviderEnum.Apple, NewToken(), "Bea");
            var read = await players.GetPlayerInviteAsync(invite.Id);
            // Before acceptance the invite has no linked user, and its creator shows as Ann.
            Assert.Equal(("Jo", "Ann", null), (read.PlayerName, read.CreatedUserName, read.LinkedUserId));
            // Accepting puts Jo, under the same player id, into Bea's list. With true passed here,
            // notifications for Jo then read as on for her.
            await players.AcceptPlayerInviteLinkAsync(invite.Id, true);
            Assert.Equal(jo, Assert.Single((await players.GetServerUserPlayersAsync(10, PlayerSorting.Name, true, PlayerFilter.All, false, null, null)).Records).PlayerId);
            Assert.True((await players.GetServerPlayerDetailsAsync(jo)).NotificationsOn);

            // Back as Ann, Jo's owner, to manage the link that Bea's acceptance made.
            await SignInAsync(app, ProviderEnum.Google, annToken, "Ann");
            var link = Assert.Single(await players.GetPlayerLinks(jo));
            // The link's id is the invite id, and it starts without score entry.
            Assert.Equal((invite.Id, bea, "Bea", false), (link.Id, link.LinkedUserId, link.LinkedUserName, link.AllowEnterScore));
            await players.UpdatePlayerLinkAsync(new PlayerLinkUpdateData { Id = invite.Id, AllowEnterScore = true }, jo);
            Assert.True((await players.GetPlayerLinkAsync(invite.Id, jo)).AllowEnterScore);
            // The transfer moves the link from Jo to Jo B, and later calls name Jo B as the link's
            // player.
            await players.TransferPlayerLinkAsync(invite.Id, joB);
            Assert.Empty(await players.GetPlayerLinks(jo));
            Assert.Equal("Jo B", (await players.GetPlayerLinkAsync(invite.Id, joB)).PlayerName);
            await players.DeletePlayerLinkAsync(invite.Id, joB);
            Assert.Empty(await players.GetPlayerLinks(joB));
        }

        // ---- Tournaments

        [Fact]
        public async Task TournamentIsCreatedWithACodeListedAndRead()
        {
            var app = await StartAsync();
            await SignInAsync(app, ProviderEnum.Google, NewToken(), "Ann");
            var tournaments = Get<ITournamentsService>(app);
            var cup = Tournament("Cup", DateTime.Today);
            var code = await tournaments.CreateTournamentAsync(cup);
            // Creation returns a non-empty code. Creating the same tournament again returns the
            // same code, and the listing below still holds only two tournaments.
            Assert.False(string.IsNullOrEmpty(code));
            Assert.Equal(code, await tournaments.CreateTournamentAsync(cup));
            ((UpgradeService)Get<IUpgradeService>(app)).SetUpgradeLevel(UpgradeLevel.TournamentAdminUltimate);
            var open = Tournament("Open", DateTime.Today.AddDays(1));
            await tournaments.CreateTournamentAsync(open);

            // With pages of one, Open comes first and Cup follows on the last page, which has no
            // continuation token.
            var page = await tournaments.GetTournamentsAsync(1, null);
            Assert.Equal("Open", Assert.Single(page.Records).Name);
            var last = await tournaments.GetTournamentsAsync(1, page.ContinuationToken);
            Assert.Equal((cup.Id, (string)null), (Assert.Single(last.Records).Id, last.ContinuationToken));

            var read = await tournaments.GetTournamentAsync(cup.Id);
            Assert.Equal(("Cup", "Town", code, false), (read.Name, read.Location, read.Code, read.IsUltimate));
            // The courts come back in the order given, with their names.
            Assert.Equal(new[] { "Centre", "Court 2" }, read.Courts.Select(c => c.Name));
            Assert.True((await tournaments.GetTournamentAsync(open.Id)).IsUltimate);
        }

        [Fact]
        public async Task TournamentCourtShowsItsMatchWhichMovesToAnotherCourtAndIsInTheHistory()
        {
            var app = await StartAsync();
            await SignInAsync(app, ProviderEnum.Google, NewToken(), "Ann");
            var tournaments = Get<ITournamentsService>(app);
            var cup = Tournament("Cup", DateTime.Today);
            await tournaments.CreateTournamentAsync(cup);
            var match = Get<ICurrentMatchService>(app);
            // The match is started for the tournament on court c1, so that court shows it live.
            await match.StartNewMatchAsync("kim", "Kim", "lea", "Lea", OneSet(), cup.Id, "c1", false, null);
            await match.PointWon(Player.Player1, null);
            await UploadedAsync(app);

            var courts = (await tournaments.GetTournamentAsync(cup.Id)).Courts;
            // Player1's one point shows on the court's live score, and court c2 is empty.
            Assert.Equal((match.MatchId, "Kim", "Lea", 1), (courts[0].MatchId, courts[0].Player1Name, courts[0].Player2Name, courts[0].Score.CurrentGameScore.Player1ScoreInt));
            Assert.Null(courts[1].MatchId);
            await tournaments.MoveMatch(cup.Id, "c1", "c2", match.MatchId);
            courts = (await tournaments.GetTournamentAsync(cup.Id)).Courts;
            Assert.Equal((null, match.MatchId), (courts[0].MatchId, courts[1].MatchId));
            // Moving from c1 again fails because the match is now on c2.
            await Assert.ThrowsAsync<BadRequestException>(() => tournaments.MoveMatch(cup.Id, "c1", "c2", match.MatchId));

            // The cutoff is a minute ahead so the match just started falls before it.
            var history = await Get<IMatchHistoryService>(app).GetTournamentMatchesAsync(DateTime.Now.AddMinutes(1), 10, cup.Id, true);
            Assert.Equal(match.MatchId, Assert.Single(history).MatchId);
        }

        // ---- Account

        [Fact]
        public async Task UserDataShowsLinkedLoginsAndADeletedUserStartsAfresh()
        {
            var app = await StartAsync();
            var google = NewToken();
            var userId = await SignInAsync(app, ProviderEnum.Google, google, "Ann");
            var api = Get<IApiClient>(app);
            // This adds a second provider's login to the same user; the flags below show which
            // providers are linked.
            await api.LinkLoginAsync(ProviderEnum.Facebook, NewToken());
            var user = await api.GetUserDataAsync();
            Assert.Equal((userId, "Ann", true, true, false), (user.UserId, user.UserName, user.IsGoogleLinked, user.IsFacebookLinked, user.IsAppleLinked));

            await api.DeleteUserAsync();
            // After deletion the old tokens no longer authorize.
            await Assert.ThrowsAsync<UnauthorizedException>(() => api.GetUserDataAsync());
            // Posting a log still goes through with no valid user.
            await api.PostLogAsync(new LogModel { Message = "after delete", LoggedTime = DateTimeOffset.Now, AppVersion = "1.0",
                Exceptions = new() { new ExceptionDetails { Message = "boom", Type = "System.Exception" } } });
            // Signing in again with the same provider token now gives a new user id.
            Assert.NotEqual(userId, await SignInAsync(app, ProviderEnum.Google, google, "Ann"));
        }

        // ---- Errors the client maps

        [Fact]
        public async Task NotFoundAnswersBecomeTheNotFoundExceptions()
        {
            var app = await StartAsync();
            await SignInAsync(app, ProviderEnum.Google, NewToken(), "Ann");
            var missing = Guid.NewGuid().ToString();
            var players = Get<IPlayersService>(app);

            // Each kind of missing resource maps to its own not-found exception, for reads and
            // changes alike.
            await Assert.ThrowsAsync<MatchNotFoundException>(() => Get<IMatchClient>(app).GetFullMatchState(missing, null));
            await Assert.ThrowsAsync<PlayerNotFoundException>(() => players.SetServerPlayerClaimedAsync(missing, ClaimedRelationship.Self));
            await Assert.ThrowsAsync<PlayerLinkNotFoundException>(() => players.GetPlayerLinkAsync(missing, missing));
            await Assert.ThrowsAsync<TournamentNotFoundException>(() => Get<ITournamentsService>(app).GetTournamentAsync(missing));
        }

        [Fact]
        public async Task ConflictsAreReportedForATakenLoginAndAnAcceptedInvite()
        {
            var app = await StartAsync();
            var facebook = NewToken();
            await SignInAsync(app, ProviderEnum.Google, NewToken(), "Ann");
            var api = Get<IApiClient>(app);
            var players = Get<IPlayersService>(app);
            await api.LinkLoginAsync(ProviderEnum.Facebook, facebook);
            var invite = await players.CreateInviteLinkAsync(await AddPlayerAsync(players, "Max"), false);
            await SignInAsync(app, ProviderEnum.Apple, NewToken(), "Bea");
            // Bea accepts, so the invite is used up.
            await players.AcceptPlayerInviteLinkAsync(invite.Id, false);

            await SignInAsync(app, ProviderEnum.Google, NewToken(), "Cid");
            // Cid, a third user, tries to link a login that is already tied to Ann; the exception
            // carries the server's error code as its message.
            var login = await Assert.ThrowsAsync<LoginLinkConflictException>(() => api.LinkLoginAsync(ProviderEnum.Facebook, facebook));
            Assert.Equal(ErrorCodes.FacebookIdIsUsed, login.Message);
            var accept = await Assert.ThrowsAsync<BadRequestException>(() => players.AcceptPlayerInviteLinkAsync(invite.Id, false));
            // Accepting an invite that is already accepted is also a conflict, but it surfaces as
            // a bad request whose message starts with "Conflict.".
            Assert.StartsWith("Conflict.", accept.Message);
        }

        [Fact]
        public async Task ServiceUnavailableIsReportedAndTheQueuedUploadKept()
        {
            var app = await StartAsync();
            // Every request now gets 503, and the listener is stopped when the test ends.
            using var listener = Answering(HttpStatusCode.ServiceUnavailable, out var url);
            Environment.SetEnvironmentVariable(UrlVariable, url);

            await Assert.ThrowsAsync<ServiceNotAvailableException>(() => Get<ITournamentsService>(app).GetTournamentAsync("any"));
            // Only names are given, with no player ids; the new match is queued for upload, which
            // fails against the listener.
            await Get<ICurrentMatchService>(app).StartNewMatchAsync(null, "Ann", null, "Bea", OneSet(), null, null, false, null);
            // The failed upload stays queued with its retry count raised.
            await RetriedAsync(app);
        }

        [Fact]
        public async Task UnreachableServerIsANetworkErrorAndTheQueuedUploadIsSentLater()
        {
            var app = await StartAsync();
            // Nothing listens on this free port, so connections are refused.
            Environment.SetEnvironmentVariable(UrlVariable, $"http://127.0.0.1:{AppHost.FreePort()}");
            var match = Get<ICurrentMatchService>(app);
            await match.StartNewMatchAsync(null, "Ann", null, "Bea", OneSet(), null, null, false, null);
            await RetriedAsync(app);
            await Assert.ThrowsAsync<NetworkConnectionException>(() => Get<IMatchClient>(app).GetFullMatchState(match.MatchId, null));

            Environment.SetEnvironmentVariable(UrlVariable, _server.Url);
            // Once the URL points back at the server, the uploader is prompted to send the kept
            // request.
            Get<IBackgroundUploader>(app).ProcessNextRequest();
            await UploadedAsync(app);
            Assert.Equal("Ann", (await Get<IMatchClient>(app).GetFullMatchState(match.MatchId, null)).Player1Name);
        }

        // ---- Helpers

        async Task<App> StartAsync()
        {
            // Each app gets fresh local data here; the resume test calls LaunchAsync alone to keep
            // the previous app's data.
            AppHost.NewDataFolder();
            return await AppHost.LaunchAsync();
        }

        static T Get<T>(App app) => app.Container.Resolve<T>();

        /// <summary>
        /// Each call gives 32 hex digits, so each sign-in with a new token makes a new user on the
        /// shared server.
        /// </summary>
        static string NewToken() => Guid.NewGuid().ToString("N");

        /// <summary>
        /// Signs in as the app does, the host delivering the provider's callback; returns the user id.
        /// </summary>
        static async Task<string> SignInAsync(App app, ProviderEnum provider, string token, string name)
        {
            // Sign-in waits for the provider callback delivered on the next lines, so it is
            // started here but awaited only after delivery.
            var signIn = Get<IAuthenticationService>(app).SignInAsync(provider);
            // The name is escaped, so "Ann Lee" becomes Ann%20Lee in the query.
            var callback = $"tennis-umpire://authentication-callback?access_token={token}&name={Uri.EscapeDataString(name)}";
            // This runs the app's deep-link activity on a view intent for the callback URL, which
            // completes the pending sign-in.
            new UrlInterceptorActivity { Intent = new Intent(Intent.ActionView, Android.Net.Uri.Parse(callback)) }.PerformCreate(null);
            await signIn;
            return Get<IAuthenticatedIdentityService>(app).UserId;
        }

        static void SignOut()
        {
            var identity = new AuthenticatedIdentityService();
            // Both stored tokens and the stored user are cleared through a new service instance,
            // without any app.
            identity.SetAccessTokenAsync(null).Wait();
            identity.SetRefreshTokenAsync(null).Wait();
            identity.ClearUser();
        }

        static async Task EventuallyAsync(Func<Task<bool>> condition)
        {
            // The condition is checked up to 200 times, 25 ms apart (about five seconds). It is
            // then asserted one last time, so a timeout fails the test.
            for (var i = 0; i < 200 && !await condition(); i++)
                await Task.Delay(25);
            Assert.True(await condition());
        }

        static Task UploadedAsync(App app) =>
            EventuallyAsync(async () => await Get<PendingRequestDataAccess>(app).GetNextPendingRequestAsync() == null);

        /// <summary>The first queued upload failed and is kept for a retry.</summary>
        static Task RetriedAsync(App app) =>
            EventuallyAsync(async () => (await Get<PendingRequestDataAccess>(app).GetNextPendingRequestAsync())?.RetryCount > 0);

        static async Task<string> AddPlayerAsync(IPlayersService players, string name)
        {
            var player = new PlayerUpdateData { Name = name };
            await players.AddSeverPlayerAsync(player);
            // The service fills in PlayerId on the object passed, so the id is read after the
            // call.
            return player.PlayerId;
        }

        static string[] Names(PagedResponse<PlayerData> page) => page.Records.Select(p => p.Name).ToArray();

        static MatchRules OneSet() => new MatchRules
        {
            WinningScore = 1,
            SetRules = { SetType = SetType.Games, WinningScore = 6, HasAdvantagePoints = true, TieGame = TieGame.Tiebreaker, LastGameTibreaker = { WinByTwo = true, WinningScore = 7 } }
        };

        static MatchScore WonBy(Player winner)
        {
            var match = new Match(OneSet());
            // Twenty-four straight points make six love games, a 6-0 set, which is the whole match
            // under OneSet.
            for (var i = 0; i < 24; i++)
                match.PointWon(winner);
            return match.CurrentScore;
        }

        /// <summary>
        /// The created, start and modified times are all the same, so the history tests order these
        /// matches by the given start.
        /// </summary>
        static MatchData NewMatch(string player1Id, string player2Id, DateTimeOffset start) => new MatchData
        {
            MatchId = Guid.NewGuid().ToString(),
            Player1Id = player1Id, Player1Name = player1Id, Player2Id = player2Id, Player2Name = player2Id,
            CreatedTime = start, StartTime = start, ModifiedTime = start
        };

        static TournamentUpdateModel Tournament(string name, DateTime start) => new TournamentUpdateModel
        {
            Id = Guid.NewGuid().ToString(), Name = name, Location = "Town", StartDate = start, CreatedTime = DateTimeOffset.Now,
            Courts = { new TournamentCourtUpdateModel { CourtId = "c1", Name = "Centre" }, new TournamentCourtUpdateModel { CourtId = "c2", Name = "Court 2" } }
        };

        /// <summary>A local listener giving every request the same status and body.</summary>
        static HttpListener Answering(HttpStatusCode status, out string url, string body = "")
        {
            url = $"http://127.0.0.1:{AppHost.FreePort()}";
            var listener = new HttpListener();
            listener.Prefixes.Add(url + "/");
            listener.Start();
            // A background loop answers each request with the same status and body; nothing awaits
            // it.
            _ = Task.Run(async () =>
            {
                try
                {
                    while (true)
                    {
                        // Once the listener is disposed, this call throws and the empty catch ends
                        // the loop.
                        var context = await listener.GetContextAsync();
                        context.Response.StatusCode = (int)status;
                        await context.Response.OutputStream.WriteAsync(Encoding.UTF8.GetBytes(body));
                        context.Response.Close();
                    }
                }
                catch (Exception) { }
            });
            return listener;
        }
    }
}
