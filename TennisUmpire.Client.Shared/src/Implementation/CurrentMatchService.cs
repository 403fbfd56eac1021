/*
 * Holds the one active tennis match on the client. It wraps a scoring Match, runs played, break
 * and game timers, and keeps an in-memory list of scoring records. Each change is mirrored to
 * local storage through LastMatchDataAccess, sent to the server through IMatchClient, and
 * announced as Prism events. PointWon, GameWon and Retire share one path: record the score before
 * the change, change the Match, set status and timers, fill the record from the new score, save
 * it, post it and publish. StartNewMatchAsync, ResumeMatchAsync or a successful LoadLastMatchAsync
 * must run first, because the scoring methods read _match directly.
 */
using System;
using TennisUmpire.Client.Shared.Services;
using TennisUmpire.DTO;
using TennisUmpire.Scoring;
using TennisUmpire.Client.Shared.DataAccess;
using System.Collections.Generic;
using System.Threading.Tasks;
using Prism.Logging;
using Prism.Events;
using TennisUmpire.Client.Shared.Events;

namespace TennisUmpire.Client.Shared.Implementation
{
    public class CurrentMatchService : ICurrentMatchService
    {
        IEventAggregator _eventAggregator;
        readonly MatchDataAccess _matchDataAccess;
        LastMatchDataAccess _lastMatchDataAccess;

        /// <summary>
        /// Only stores the dependencies. No match exists until a start, resume or load method runs,
        /// so HasMatch is false after construction.
        /// </summary>
        public CurrentMatchService(IEventAggregator eventAggregator,
            MatchDataAccess matchDataAccess, 
            LastMatchDataAccess lastMatchDataAccess,
            IMatchClient matchClient,
            ILogger logger,
            IPlayersService playersService,
            IUpgradeService upgradeService)
        {
            _eventAggregator = eventAggregator;
            _matchDataAccess = matchDataAccess;
            _lastMatchDataAccess = lastMatchDataAccess;
            _matchClient = matchClient;
            _logger = logger;
            _playersService = playersService;
            _upgradeService = upgradeService;
        }


        public string Player1Name { get; private set; }
        public string Player2Name { get; private set; }

        /// <summary>
        /// Null until the first play from NotStarted stamps it in StartPlaying, or until it is
        /// taken from the server on resume or from local data on load.
        /// </summary>
        private DateTimeOffset? _matchStartTime;

        /// <summary>
        /// Played-timer pair. While _playedTimerStartUtc has a value, the played time is
        /// _playedTime plus (now minus start). Stopping adds that span into _playedTime and nulls
        /// the start. The break and game timers below follow the same pattern.
        /// </summary>
        private DateTime? _playedTimerStartUtc;
        private TimeSpan _playedTime;

        private DateTimeOffset _matchCreatedTime;
        /// <summary>
        /// The last value passed to SetStatusAndTimer. The Break case reads it before it is
        /// overwritten, and PausePlayingAsync checks it.
        /// </summary>
        private bool _isTimerRunning;
        private MatchStatus _matchStatus;
        private DateTime? _breakStartTimerUtc;
        private TimeSpan _breakTime;
        /// <summary>
        /// Set only in the Break case of SetStatusAndTimer; other statuses keep the last value.
        /// </summary>
        private MatchBreakType _breakType;

        

        private DateTime? _gameStartTimerUtc;
        private TimeSpan _gameTime;

        public DateTimeOffset? StartTime => _matchStartTime;
        public bool HasMatch => _match != null;

        /// <summary>
        /// Records since the match started or was resumed. The record at list position i carries
        /// Index i + _historyIndexOffset, and its State is the match state after that record.
        /// </summary>
        private readonly List<StateMatchHistoryRecord> _history = new List<StateMatchHistoryRecord>();
        private readonly object _syncObject = new object();
        private Match _match;
        private string _matchId;
        private string _tournamentId;
        private string _courtId;
        private bool _isUltimate;
        public bool IsUltimate => _match != null && _isUltimate;
        /// <summary>
        /// The score last read from _match.CurrentScore. SetStatusAndTimer and
        /// PublishScoreChangedEvent read this field, so it must be refreshed after each Match
        /// change before they run.
        /// </summary>
        private MatchScore _currentScore;
        private IMatchClient _matchClient;
        private IUpgradeService _upgradeService;
        private ILogger _logger;
        private IPlayersService _playersService;

        /// <summary>
        /// Discards the break total, whereas StopBreakTimer keeps it and adds the running span.
        /// </summary>
        private void ClearBreakTimer()
        {
            _breakStartTimerUtc = null;
            _breakTime = TimeSpan.Zero;
        }
        /// <summary>
        /// Example: a break started at 10:00:00 and stopped at 10:01:30 adds 90 seconds to
        /// _breakTime. A second call adds nothing because the start is already null.
        /// </summary>
        private void StopBreakTimer()
        {
            if (_breakStartTimerUtc.HasValue)
            {
                _breakTime += DateTime.UtcNow - _breakStartTimerUtc.Value;
            }
            _breakStartTimerUtc = null;
        }
        private void StopMatchTimer()
        {
            if (_playedTimerStartUtc.HasValue)
            {
                _playedTime += DateTime.UtcNow - _playedTimerStartUtc.Value;
            }
            _playedTimerStartUtc = null;
        }
        private void StopGameTimer()
        {
            if (_gameStartTimerUtc.HasValue)
            {
                _gameTime += DateTime.UtcNow - _gameStartTimerUtc.Value;
                
            }
            _gameStartTimerUtc = null;
        }
        private void ClearGameTimer()
        {
            _gameStartTimerUtc = null;
            _gameTime = TimeSpan.Zero;
        }
        /// <summary>
        /// Pauses every timer but keeps the totals, so a later start continues from them.
        /// </summary>
        private void StopAllTimers()
        {
            StopBreakTimer();
            StopGameTimer();
            StopMatchTimer();
        }

        /// <summary>
        /// Number of activities that came before the first record in _history. Example: resuming at
        /// server LastActivityIndex 7 gives 8, so the next record gets Index 8. Undo and
        /// ChangeRules treat a value above zero as a resumed match.
        /// </summary>
        int _historyIndexOffset;
        /// <summary>
        /// The state a match resumed from the server started from; it is saved as history record -1.
        /// </summary>
        MatchState _resumedState;
        /// <summary>
        /// The match start time is stamped once, on the first play from NotStarted, and saved
        /// straight away. Later calls keep the running played timer and only reset the break timer.
        /// </summary>
        private async Task StartPlaying()
        {
            if (_matchStatus == MatchStatus.NotStarted && !_matchStartTime.HasValue)
            {
                _matchStartTime = DateTimeOffset.Now;
                await _lastMatchDataAccess.UpdateStartTimeAsync(_matchStartTime.Value);
            }
            // Starting only when not already running keeps the span that has already run from
            // being lost on repeated calls.
            if (!_playedTimerStartUtc.HasValue)
            {
                _playedTimerStartUtc = DateTime.UtcNow;
            }
            // Each start zeros the break total, so break time counts only the break that follows.
            ClearBreakTimer();

        }

        /// <summary>
        /// Every status change goes through this method. It adjusts the timers for the new status,
        /// stores the status and the timer flag, and saves the timer state. It then publishes
        /// TimerStateChangedEvent with a snapshot. On Completed the break and game timers are
        /// discarded, and the played time is stopped but kept.
        /// </summary>
        private async Task SetStatusAndTimer(MatchStatus matchStatus, bool isTimerRunning)
        {
            switch (matchStatus)
            {
                case MatchStatus.Completed:
                    ClearBreakTimer();
                    ClearGameTimer();
                    StopMatchTimer();
                    break;
                case MatchStatus.NotStarted:
                case MatchStatus.Playing:
                    if (isTimerRunning)
                    {
                        await StartPlaying();
                    }
                    else
                    {
                        StopAllTimers();
                    }
                    break;
                case MatchStatus.Break:
                    if (isTimerRunning)
                    {
                        // If the timer was already running, the played timer just continues and
                        // the break total is not zeroed. After a pause, StartPlaying resumes play
                        // and zeros the total. In both cases the break clock starts from now.
                        if (!_isTimerRunning)
                        {
                            await StartPlaying();
                        }
                        _breakStartTimerUtc = DateTime.UtcNow;
                    }
                    else
                    {
                        StopAllTimers();
                    }
                    // Break type rule: with no points in the current game and at least one set,
                    // the break is between sets if the last set is won or has no games yet. It is a
                    // changeover break on a changeover after more than one game. In every other case
                    // it stays a break between points.
                    _breakType = MatchBreakType.BreakBetweenPoints;
                    // Example: game 0-0 and last set won 6-4 gives BreakBetweenSets. Game 0-0,
                    // last set 3-2 not won, on a changeover: 5 games is more than 1, so
                    // BreakChangeover. A last set at 1-0 on a changeover stays BreakBetweenPoints.
                    // This reads _currentScore, so callers refresh it before calling.
                    if (_currentScore.CurrentGameScore.Player1ScoreInt + _currentScore.CurrentGameScore.Player2ScoreInt == 0 && _currentScore.SetScores.Count > 0)
                    {
                        var lastSet = _currentScore.SetScores[_currentScore.SetScores.Count - 1];
                        if (lastSet.Winner != Winner.None || lastSet.Score.Player1ScoreInt + lastSet.Score.Player2ScoreInt == 0)
                        {
                            _breakType = MatchBreakType.BreakBetweenSets;
                        }
                        else if (_currentScore.IsChangeover && lastSet.Score.Player1ScoreInt + lastSet.Score.Player2ScoreInt > 1)
                        {
                            _breakType = MatchBreakType.BreakChangeover;
                        }
                    }
                    break;
            }

            // These assignments must stay after the switch, because the Break case compares
            // against the previous _isTimerRunning.
            _isTimerRunning = isTimerRunning;
            _matchStatus = matchStatus;

            // Saved so that LoadLastMatchAsync can restore the timers exactly, including running
            // start times.
            await _lastMatchDataAccess.UpdateTimerStateAsync(_matchStatus, _isTimerRunning, _breakType,
                _playedTimerStartUtc, _playedTime,
                _breakStartTimerUtc, _breakTime,
                _gameStartTimerUtc, _gameTime);

            _eventAggregator.GetEvent<TimerStateChangedEvent>().Publish(new TimerStateChangedEventData
            {
                TimerData = new MatchTimerData(_matchStatus, _isTimerRunning,
                    _playedTimerStartUtc, _playedTime,
                    _breakStartTimerUtc, _breakTime, _breakType,
                    _gameStartTimerUtc, _gameTime)
            });
        }

        /// <summary>
        /// Does nothing once the match has a winner. Serving player, PlayerCanWinGame, set index
        /// and the last set's game count are all read before the point changes the Match, because
        /// the record describes the point as it was played.
        /// </summary>
        public async Task PointWon(Player player, int? rallyLength, params PointStatRecord[] pointStatRecords)
        {
            if (_match.Winner != Winner.None)
            {
                return;
            }

            // Used to tell whether this point ended a game. Example: a set at 3-2 (5 games) that
            // becomes 4-2 (6 games) marks the record IsLastPoint.
            int lastGameCount = _currentScore.SetScores[_currentScore.SetScores.Count-1].GamesCount;

            StateMatchHistoryRecord newHistoryRecord = new StateMatchHistoryRecord();
            newHistoryRecord.ScoreType = ScoreType.Point;
            newHistoryRecord.ServingPlayer = _currentScore.ServingPlayer;
            newHistoryRecord.PlayerCouldWinGame = _currentScore.PlayerCanWinGame;
            // Example: with offset 8 and two records already held, the new record gets Index 10.
            newHistoryRecord.Index = _history.Count + _historyIndexOffset;
            newHistoryRecord.EndTime = DateTimeOffset.Now;
            newHistoryRecord.SetIndex = _currentScore.SetScores.Count - 1;
            newHistoryRecord.Winner = player;
            newHistoryRecord.RallyLength = rallyLength;
            newHistoryRecord.PointStats.AddRange(pointStatRecords);

            _match.PointWon(player);
            _currentScore = _match.CurrentScore;

            // Any point in an unfinished match leads to Break with the timer running; a won match
            // leads to Completed.
            await UpdateStatusAndTimer();

            // SetIndex is the set the point was played in, so a set that was just won is read
            // rather than the new empty set.
            var currentSet = _currentScore.SetScores[newHistoryRecord.SetIndex];
            // True when the point opened a new set or won the match.
            newHistoryRecord.IsLastGame = ((_currentScore.SetScores.Count > newHistoryRecord.SetIndex + 1) || _currentScore.Winner != Winner.None);
            newHistoryRecord.IsLastPoint = newHistoryRecord.IsLastGame.Value || (currentSet.GamesCount > lastGameCount);
            newHistoryRecord.SetScore = currentSet.Score;
            newHistoryRecord.GameScore = _currentScore.CurrentGameScore;
            newHistoryRecord.State = _match.GetCurrentState();
            newHistoryRecord.IsTiebreaker = _currentScore.IsTiebreaker;

            _history.Add(newHistoryRecord);
            DateTimeOffset modifiedTime = DateTimeOffset.Now;
            // A local storage failure is logged here, and the server post and event still follow.
            // GameWon and Retire do not catch these calls.
            try
            {
                await _lastMatchDataAccess.AddHistoryItemAsync(newHistoryRecord);
                await _lastMatchDataAccess.UpdateScoreAsync(_currentScore, modifiedTime, newHistoryRecord.Index);

            }
            catch(Exception ex)
            {
                _logger.Report(ex);
            }

            await PostUpdateMatchScoreAsync(newHistoryRecord, newHistoryRecord.State, _matchStartTime, modifiedTime, _tournamentId);

            // True marks a scoring change. The method also raises MatchCompletedEvent when the
            // score has a winner.
            PublishScoreChangedEvent(true);

        }

        /// <summary>
        /// Awards a whole game at once. The record is always IsLastPoint, and PlayerCouldWinGame
        /// and RallyLength are left unset.
        /// </summary>
        public async Task GameWon(Player player)
        {
            if (_match.Winner != Winner.None)
            {
                return;
            }

            StateMatchHistoryRecord newHistoryRecord = new StateMatchHistoryRecord();
            newHistoryRecord.Index = _history.Count + _historyIndexOffset;
            newHistoryRecord.ScoreType = ScoreType.Game;
            newHistoryRecord.ServingPlayer = _currentScore.ServingPlayer;
            newHistoryRecord.EndTime = DateTimeOffset.Now;
            newHistoryRecord.SetIndex = _currentScore.SetScores.Count - 1;

            _match.GameWon(player);
            _currentScore = _match.CurrentScore;

            await UpdateStatusAndTimer();

            var currentSet = _currentScore.SetScores[newHistoryRecord.SetIndex];
            newHistoryRecord.SetScore = currentSet.Score;
            newHistoryRecord.GameScore = _currentScore.CurrentGameScore;
            newHistoryRecord.Winner = player;
            newHistoryRecord.State = _match.GetCurrentState();
            newHistoryRecord.IsLastPoint = true;
            newHistoryRecord.IsLastGame =
                (_currentScore.SetScores.Count > newHistoryRecord.SetIndex + 1) ||
                _currentScore.Winner != Winner.None;

            _history.Add(newHistoryRecord);
            DateTimeOffset modifiedTime = DateTimeOffset.Now;


            await _lastMatchDataAccess.AddHistoryItemAsync(newHistoryRecord);
            await _lastMatchDataAccess.UpdateScoreAsync(_currentScore, modifiedTime, newHistoryRecord.Index);

            await PostUpdateMatchScoreAsync(newHistoryRecord, newHistoryRecord.State, _matchStartTime, modifiedTime, _tournamentId);

            PublishScoreChangedEvent(true);

        }

        /// <summary>
        /// The player passed in is the one retiring, so the opponent becomes the match winner. Does
        /// nothing if the match is already won.
        /// </summary>
        public async Task Retire(Player player, string reason)
        {
            if (_match.Winner != Winner.None)
            {
                return;
            }

            StateMatchHistoryRecord newHistoryRecord = new StateMatchHistoryRecord();
            newHistoryRecord.Index = _history.Count + _historyIndexOffset;
            newHistoryRecord.ScoreType = ScoreType.Retire;
            newHistoryRecord.ServingPlayer = _currentScore.ServingPlayer;
            newHistoryRecord.EndTime = DateTimeOffset.Now;
            newHistoryRecord.SetIndex = _currentScore.SetScores.Count - 1;

            if (player == Player.Player1)
            {
                _match.SetWinner(Player.Player2);
            }
            else
            {
                _match.SetWinner(Player.Player1);
            }

            _currentScore = _match.CurrentScore;

            await UpdateStatusAndTimer();

            var currentSet = _currentScore.SetScores[newHistoryRecord.SetIndex];
            newHistoryRecord.SetScore = currentSet.Score;
            newHistoryRecord.GameScore = _currentScore.CurrentGameScore;
            // Holds the retiring player, not the match winner.
            newHistoryRecord.Winner = player;
            newHistoryRecord.State = _match.GetCurrentState();
            newHistoryRecord.IsLastPoint = true;
            newHistoryRecord.IsLastGame =
                (_currentScore.SetScores.Count > newHistoryRecord.SetIndex + 1) ||
                _currentScore.Winner != Winner.None;
            _history.Add(newHistoryRecord);
            DateTimeOffset modifiedTime = DateTimeOffset.Now;

            await _lastMatchDataAccess.AddHistoryItemAsync(newHistoryRecord);
            await _lastMatchDataAccess.UpdateScoreAsync(_currentScore, modifiedTime, newHistoryRecord.Index);

            await PostUpdateMatchScoreAsync(newHistoryRecord, newHistoryRecord.State, _matchStartTime, modifiedTime, _tournamentId);

            PublishScoreChangedEvent(true);

            _logger.TrackEvent("Retired");

        }

        /// <summary>
        /// Status after any score change: Break with the timer running while unfinished, Completed
        /// with the timer stopped once won.
        /// </summary>
        private async Task UpdateStatusAndTimer()
        {

            MatchStatus matchStatus;
            bool timerStarted;

            if (_match.Winner == Winner.None)
            {
                matchStatus = MatchStatus.Break;
                timerStarted = true;
            }
            else
            {
                matchStatus = MatchStatus.Completed;
                timerStarted = false;
            }

            await SetStatusAndTimer(matchStatus, timerStarted);
        }

        /// <summary>
        /// The newPoint flag is true for scoring changes and Undo. It is false for serve, switch
        /// and challenge changes, which add no record.
        /// </summary>
        private void PublishScoreChangedEvent(bool newPoint)
        {
            var score = _currentScore;
            _eventAggregator.GetEvent<ScoreChangedEvent>().Publish(new ScoreChangedEventData(score, newPoint));

            if (score.Winner != Winner.None)
            {
                _eventAggregator.GetEvent<MatchCompletedEvent>().Publish();
            }
        }

        /// <summary>
        /// Drops the last record and restores the Match from the state saved in the record that is
        /// now last, since each record holds the state after it. Does nothing when the history is
        /// empty or no match exists.
        /// </summary>
        public async Task Undo()
        {
            if (_history.Count > 0 && _match != null)
            {
                _history.RemoveAt(_history.Count - 1);
                if (_history.Count > 0)
                {
                    _match.RestoreFromState(_history[_history.Count - 1].State);
                }
                else
                {
                    // With no records left the match restarts from the same rules, from the state
                    // it was resumed from or with an empty score.
                    _match = new Match(_match.Rules);
                    // An offset above zero means a resumed match. Without a saved resumed state,
                    // the match restarts with an empty score.
                    if (_historyIndexOffset > 0 && _resumedState != null)
                    {
                        _match.RestoreFromState(_resumedState);
                    }
                }

                _currentScore = _match.CurrentScore;

                await UpdateStatusAndTimer();

                DateTimeOffset modifiedTime = DateTimeOffset.Now;

                // The stored activity index becomes the new last record's Index. Example: offset 8
                // with 3 records leaves 2, giving 9. With none left, it gives 7, the server's last
                // activity. LoadLastMatchAsync ignores stored records above this index.
                await _lastMatchDataAccess.UpdateScoreAsync(_currentScore, modifiedTime, _history.Count - 1 + _historyIndexOffset);

                // With no record left, nothing is posted to the server, but the score event is
                // still published.
                if (_history.Count > 0)
                {
                    var historyRecord = _history[_history.Count - 1];
                    await PostUpdateMatchScoreAsync(historyRecord, historyRecord.State, _matchStartTime, modifiedTime, _tournamentId);
                }
                
                PublishScoreChangedEvent(true);
            }
        }

        /// <summary>
        /// Undo cannot go back past the start, or past the point a match was resumed from.
        /// </summary>
        public bool CanUndo => _history.Count > 0;

        /// <summary>
        /// Reads the Match itself rather than the cached _currentScore.
        /// </summary>
        public MatchScore GetCurrentScore()
        {
            if (_match == null)
            {
                throw new InvalidOperationException("No active match");
            }
            return _match.CurrentScore;
        }

        /// <summary>
        /// Resets every timer, the history and the offset, then creates a fresh Match and a new id.
        /// The data is saved locally before the server request. MatchStartedEvent is published
        /// last. LastActivityIndex -1 means no activity yet.
        /// </summary>
        public async Task StartNewMatchAsync(
            string player1Id, string player1Name, 
            string player2Id, string player2Name, 
            MatchRules matchRules, 
            string tournamentId, string courtId,
            bool isUltimate,
            DoublesInfo doublesInfo)
        {
            Player1Name = player1Name;
            Player2Name = player2Name;
            _matchCreatedTime = DateTimeOffset.Now;
            _matchStartTime = null;

            _playedTimerStartUtc = null;
            _playedTime = TimeSpan.Zero;

            _isTimerRunning = false;
            _matchStatus = MatchStatus.NotStarted;

            _gameStartTimerUtc = null;
            _gameTime = TimeSpan.Zero;
            _breakStartTimerUtc = null;
            _breakTime = TimeSpan.Zero;

            _match = new Match(matchRules);

            _history.Clear();
            _historyIndexOffset = 0;
            _resumedState = null;
            // Format "D" gives 32 hex digits in hyphen-separated groups.
            _matchId = Guid.NewGuid().ToString("D");
            _tournamentId = tournamentId;
            _courtId = courtId;
            _isUltimate = isUltimate;
            _currentScore = _match.CurrentScore;
            var startTime = DateTimeOffset.Now;
            LastMatchData matchData = new LastMatchData();
            matchData.MatchId = _matchId;
            matchData.TournamentId = _tournamentId;
            matchData.CourtId = _courtId;
            matchData.IsUltimate = _isUltimate;
            matchData.Player1Id = player1Id;
            matchData.Player1Name = Player1Name;
            matchData.Player2Id = player2Id;
            matchData.Player2Name = Player2Name;
            // A null doublesInfo means a singles match, and no team data is stored.
            if (doublesInfo == null)
            {
                matchData.IsDoubles = false;
            }
            else
            {
                matchData.IsDoubles = true;
                matchData.Team1 = new TeamPlayer
                {
                    PlayerAId = doublesInfo.Player1AId,
                    PlayerAName = doublesInfo.Player1AName,
                    PlayerBId = doublesInfo.Player1BId,
                    PlayerBName = doublesInfo.Player1BName,
                };
                matchData.Team2 = new TeamPlayer
                {
                    PlayerAId = doublesInfo.Player2AId,
                    PlayerAName = doublesInfo.Player2AName,
                    PlayerBId = doublesInfo.Player2BId,
                    PlayerBName = doublesInfo.Player2BName,
                };
            }
            matchData.Score = _match.CurrentScore;
            matchData.CreatedTime = startTime;
            matchData.ModifiedTime = DateTimeOffset.Now;
            matchData.LastActivityIndex = -1;
            matchData.Rules = _match.Rules;

            await _lastMatchDataAccess.StartNewMatchAsync(matchData);

            // Names go into the local player list only for matches outside a tournament, and only
            // when non-empty.
            if (string.IsNullOrEmpty(tournamentId))
            {
                if (!string.IsNullOrEmpty(Player1Name))
                {
                    await _playersService.AddPlayerAsync(Player1Name, _matchCreatedTime.UtcDateTime);
                }
                if (!string.IsNullOrEmpty(Player2Name))
                {
                    await _playersService.AddPlayerAsync(Player2Name, _matchCreatedTime.UtcDateTime);
                }
            }

            await PostCreateMatchAsync(matchData);

            _eventAggregator.GetEvent<MatchStartedEvent>().Publish();
        }

        /// <summary>
        /// Fetches the full match from the server and replaces local state. The exception is when
        /// the locally held match has the same id and is already at or beyond the server's last
        /// activity. Publishes MatchLoadedEvent rather than MatchStartedEvent.
        /// </summary>
        public async Task ResumeMatchAsync(string matchId, string tournamentId, bool isUltimate)
        {
            var fullMatchState = await _matchClient.GetFullMatchState(matchId, tournamentId);

            Player1Name = fullMatchState.Player1Name;
            Player2Name = fullMatchState.Player2Name;

            // Loads the stored match first when none is in memory, so the comparison below can use
            // it.
            if (_matchId == null)
            {
                await LoadLastMatchAsync();
            }

            // Example: local offset 0 with 5 records gives last index 4. A server
            // LastActivityIndex of 4 returns here, keeping local state and timers. An index of 6
            // replaces it.
            if (_matchId == matchId &&
                _historyIndexOffset + _history.Count - 1 >= fullMatchState.LastActivityIndex)
            {
                return;
            }

            _matchCreatedTime = fullMatchState.CreatedTime;
            _matchStartTime = fullMatchState.StartTime;

            // The played time comes from the server's duration in seconds, and the timer stays
            // stopped until play resumes.
            _playedTimerStartUtc = null;
            if (fullMatchState.MatchDurationSec.HasValue)
            {
                _playedTime = TimeSpan.FromSeconds(fullMatchState.MatchDurationSec.Value);
            }
            else
            {
                _playedTime = TimeSpan.Zero;
            }

            _isTimerRunning = false;

            // Status is derived from the score. A winner gives Completed. More than one set gives
            // Break. A first set with any games or game points gives Break. Otherwise the status
            // stays NotStarted.
            _matchStatus = MatchStatus.NotStarted;
            if (fullMatchState.Score.Winner != Winner.None)
            {
                _matchStatus = MatchStatus.Completed;
            }
            else if (fullMatchState.Score.SetScores.Count > 1)
            {
                _matchStatus = MatchStatus.Break;
            }
            else if (fullMatchState.Score.SetScores.Count > 0)
            {
                var firstSet = fullMatchState.Score.SetScores[0];
                if (firstSet.Winner != Winner.None ||
                    firstSet.Score.Player1ScoreInt > 0 ||
                    firstSet.Score.Player2ScoreInt > 0 ||
                    (firstSet.LastGame != null &&
                        (firstSet.LastGame.Player1ScoreInt > 0 || firstSet.LastGame.Player2ScoreInt > 0)))
                {
                    _matchStatus = MatchStatus.Break;
                }
            }

            _gameStartTimerUtc = null;
            _gameTime = TimeSpan.Zero;
            _breakStartTimerUtc = null;
            _breakTime = TimeSpan.Zero;

            _match = new Match(fullMatchState.Rules);

            // A missing state is allowed only when the server reports no activity (index below 0);
            // otherwise the resume fails with InconsitentMatchState.
            if (fullMatchState.State != null)
            {
                _match.RestoreFromState(fullMatchState.State);
            }
            else if (fullMatchState.LastActivityIndex >= 0)
            {
                throw new InconsitentMatchState("LastActivityIndex >= 0 but no match state available");
            }

            _history.Clear();
            _resumedState = fullMatchState.State;
            // New records continue numbering after the server's last activity.
            _historyIndexOffset = fullMatchState.LastActivityIndex + 1;
            _matchId = fullMatchState.MatchId;
            _tournamentId = tournamentId;
            _courtId = fullMatchState.CourtId;
            _isUltimate = isUltimate;
            _currentScore = _match.CurrentScore;
            var startTime = DateTimeOffset.Now;
            LastMatchData matchData = new LastMatchData();
            matchData.MatchId = _matchId;
            matchData.TournamentId = _tournamentId;
            matchData.CourtId = _courtId;
            matchData.IsUltimate = _isUltimate;
            matchData.Player1Id = fullMatchState.Player1Id;
            matchData.Player1Name = Player1Name;
            matchData.Player2Id = fullMatchState.Player2Id;
            matchData.Player2Name = Player2Name;
            matchData.Score = _match.CurrentScore;
            matchData.CreatedTime = startTime;
            matchData.ModifiedTime = DateTimeOffset.Now;
            matchData.LastActivityIndex = fullMatchState.LastActivityIndex;
            matchData.Rules = _match.Rules;

            // Old stored records are cleared before the new match data is saved, so a reload
            // cannot mix records from two matches.
            await _lastMatchDataAccess.ClearHistoryAsync();
            await _lastMatchDataAccess.StartNewMatchAsync(matchData);
            // The state resumed from is saved as record -1, so a reload rebuilds it and keeps
            // numbering after the server's last activity.
            if (_resumedState != null)
            {
                await _lastMatchDataAccess.AddHistoryItemAsync(new StateMatchHistoryRecord { Index = -1, SetScore = new ScoreItem(), GameScore = new ScoreItem(), State = _resumedState });
            }

            _eventAggregator.GetEvent<MatchLoadedEvent>().Publish();
        }

        /// <summary>
        /// Rebuilds the match from local storage. Returns false when nothing is stored, when the
        /// rules are missing, or when an exception occurs; the exception is logged. Replays no
        /// points; it restores the Match from the state in the last accepted record.
        /// </summary>
        public async Task<bool> LoadLastMatchAsync()
        {
            var matchData = await _lastMatchDataAccess.FindLastMatchDataAsync();
            if (matchData == null)
            {
                return false;
            }
            var rules = matchData.Rules;
            if (rules == null)
            {
                return false;
            }

            try
            {
                _match = new Match(rules);
                _matchId = matchData.MatchId;
                _tournamentId = matchData.TournamentId;
                _courtId = matchData.CourtId;
                _isUltimate = matchData.IsUltimate;

                StateMatchHistoryRecord lastHistoryRecord = null;

                _history.Clear();
                _resumedState = null;
                if (matchData.LastActivityIndex >= 0)
                {
                    List<StateMatchHistoryRecord> history = await _lastMatchDataAccess.LoadHistoryAsync();
                    for (int i = 0; i < history.Count; i++)
                    {
                        var record = history[i];
                        // Records above LastActivityIndex are skipped, such as those left after
                        // Undo lowered the index. The loop stops at the first such record, so
                        // stored records are expected in ascending Index order.
                        if (record.Index > matchData.LastActivityIndex)
                        {
                            break;
                        }
                        // Record -1 holds the state a resumed match started from; it is no activity.
                        if (record.Index < 0)
                        {
                            _resumedState = record.State;
                        }
                        else
                        {
                            _history.Add(record);
                        }
                        lastHistoryRecord = record;
                    }
                    // Example: LastActivityIndex 9 with stored records -1, 8 and 9 keeps two in
                    // _history, giving offset 9 - 2 + 1 = 8. A new match with records 0 to 4 and
                    // index 4 gives 0.
                    _historyIndexOffset = matchData.LastActivityIndex - _history.Count + 1;
                }
                else
                {
                    _historyIndexOffset = 0;
                }

                // When record -1 is the last one accepted, the match restarts from the resumed
                // state.
                if (lastHistoryRecord != null)
                {
                    _match.RestoreFromState(lastHistoryRecord.State);
                }

                Player1Name = matchData.Player1Name;
                Player2Name = matchData.Player2Name;
                _matchStartTime = matchData.StartTime;
                _currentScore = _match.CurrentScore;
                // Timer starts are absolute UTC times, so a timer saved as running also counts the
                // time the app was closed.
                _playedTimerStartUtc = matchData.PlayedTimerStartUtc;
                _playedTime = matchData.PlayedTime;
                _breakType = matchData.BreakType;
                _matchStatus = matchData.MatchStatus;
                _isTimerRunning = matchData.IsTimerRunning;

                _breakStartTimerUtc = matchData.BreakTimerStartUtc;
                _breakTime = matchData.BreakTime;

                _gameStartTimerUtc = matchData.GameTimerStartUtc;
                _gameTime = matchData.GameTime;

                _eventAggregator.GetEvent<MatchLoadedEvent>().Publish();

                return true;
            }
            catch(Exception ex)
            {
                _logger.Report(ex);
                return false;
            }
        }

        /// <summary>
        /// Neither this nor SwitchPlayers adds a history record or saves anything; both only
        /// refresh the cached score and publish.
        /// </summary>
        public void SetServingPlayer(Player player)
        {
            _match.ServingPlayer = player;
            _currentScore = _match.CurrentScore;
            PublishScoreChangedEvent(false);
        }

        public void SwitchPlayers()
        {
            _match.SwitchPlayers();
            _currentScore = _match.CurrentScore;
            PublishScoreChangedEvent(false);
        }

        /// <summary>
        /// Returns the internal list itself, so the caller sees later changes to it.
        /// </summary>
        public IList<StateMatchHistoryRecord> GetHistory()
        {
            return _history;
        }

        public string MatchId => _match == null ? null : _matchId;

        /// <summary>
        /// A started point moves the status to Playing. Otherwise the current status resumes with the
        /// timer running. A completed match is left alone.
        /// </summary>
        public async Task StartOrResumePlayingAsync(bool pointStarted)
        {
            if (_matchStatus != MatchStatus.Completed)
            {
                if (pointStarted)
                {
                    await SetStatusAndTimer(MatchStatus.Playing, true);
                }
                else
                {
                    // Keeps the current status, so resuming during a break restarts the break
                    // clock.
                    await SetStatusAndTimer(_matchStatus, true);
                }
            }
        }
        /// <summary>
        /// Does nothing when already paused. Otherwise it keeps the status and stops all timers,
        /// keeping their totals.
        /// </summary>
        public async Task PausePlayingAsync()
        {
            if (_isTimerRunning)
            {
                await SetStatusAndTimer(_matchStatus, false);
            }
        }

        /// <summary>
        /// A snapshot of raw starts and totals; readers compute running values from the start
        /// times.
        /// </summary>
        public MatchTimerData GetCurrentTimerData() => new MatchTimerData(_matchStatus, _isTimerRunning,
                    _playedTimerStartUtc, _playedTime,
                    _breakStartTimerUtc, _breakTime, _breakType,
                    _gameStartTimerUtc, _gameTime);

        /// <summary>
        /// Null when no match exists.
        /// </summary>
        public MatchRules GetRules()
        {
            return _match?.Rules;
        }


        //Converts the rules while keeping all the scoring unchanged
        public bool ChangeRules(MatchRules rules)
        {
            // Refused for resumed matches, whose history does not begin from an empty score.
            if (_historyIndexOffset > 0)
            {
                return false;
            }
            // Replays each Point and Game record on a fresh Match under the new rules. After each
            // record, it compares that score with the record's saved state read under the old
            // rules. The first mismatch returns false with the current match untouched. Retire
            // records are not replayed but are still compared.
            Match newMatch = new Match(rules);
            foreach(var record in _history)
            {
                if (record.ScoreType == ScoreType.Point)
                {
                    newMatch.PointWon(record.Winner);
                }
                else if (record.ScoreType == ScoreType.Game)
                {
                    newMatch.GameWon(record.Winner);
                }
                var newScore = newMatch.CurrentScore;
                Match tmp = new Match(_match.Rules);
                tmp.RestoreFromState(record.State);
                var oldScore = tmp.CurrentScore;
                if (!AreScoresCompatible(oldScore,newScore))
                {
                    return false;
                }
            }
            // The serving player is not in the history, so it is carried over to the new Match.
            newMatch.ServingPlayer = _match.ServingPlayer;
            _match = newMatch;
            _currentScore = _match.CurrentScore;
            // The new rules, and the last record's state under them, are saved without waiting, so
            // a reload rebuilds the match with the new rules.
            _ = _lastMatchDataAccess.UpdateRulesAsync(rules);
            // Only the last record's state is rewritten under the new rules; Undo and reload
            // restore from it. Earlier records keep states made under the old rules.
            if (_history.Count > 0)
            {
                _history[_history.Count - 1].State = _match.GetCurrentState();
                _ = _lastMatchDataAccess.AddHistoryItemAsync(_history[_history.Count - 1]);
            }
            return true;
        }

        /// <summary>
        /// Compares the set count and, for each set, the winner, the set score text and the last
        /// game score. A null on one side must match a null on the other. The current game score
        /// and serving player are not compared.
        /// </summary>
        private bool AreScoresCompatible(MatchScore scoreA, MatchScore scoreB)
        {
            if (scoreA.SetScores.Count != scoreB.SetScores.Count)
            {
                return false;
            }
            for (int s = 0; s < scoreA.SetScores.Count; s++)
            {
                var setA = scoreA.SetScores[s];
                var setB = scoreB.SetScores[s];
                if (setA.Winner != setB.Winner)
                {
                    return false;
                }
                if (setA.Score != null)
                {
                    if (setB.Score == null)
                    {
                        return false;
                    }
                    if (setA.Score.Player1Score != setB.Score.Player1Score)
                    {
                        return false;
                    }
                    if (setA.Score.Player2Score != setB.Score.Player2Score)
                    {
                        return false;
                    }
                    if (setA.LastGame != null)
                    {
                        if (setB.LastGame == null)
                        {
                            return false;
                        }
                        if (setA.LastGame.Player1Score != setB.LastGame.Player1Score)
                        {
                            return false;
                        }
                        if (setA.LastGame.Player2Score != setB.LastGame.Player2Score)
                        {
                            return false;
                        }
                    }
                    else if (setB.LastGame != null)
                    {
                        return false;
                    }
                }
                else if (setB.Score != null)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// The Match decides whether the change is allowed. Only on success is the score refreshed,
        /// saved and published. Null is passed as the activity index because no history record is
        /// added.
        /// </summary>
        public async Task<bool> ChangeChallenges(int delta, Player player)
        {
            var result = _match.ChangeChallenges(delta,player);
            if (result)
            {
                _currentScore = _match.CurrentScore;
                await _lastMatchDataAccess.UpdateScoreAsync(_currentScore, DateTimeOffset.Now, null);
                PublishScoreChangedEvent(false);
            }
            return result;
        }

        /// <summary>
        /// Marks the data as upgraded for any upgrade level other than None, then asks the server
        /// to create the match.
        /// </summary>
        private async Task PostCreateMatchAsync(MatchData matchData)
        {
            var upgradeLevel = await _upgradeService.GetUpgradeLevelAsync(false);
            matchData.Upgraded = upgradeLevel != UpgradeLevel.None;

            await _matchClient.RequestCreateMatchAsync(matchData);

        }
        private async Task PostUpdateMatchScoreAsync(
            MatchHistoryRecord historyRecord,
            MatchState state,
            DateTimeOffset? startTime,
            DateTimeOffset modifiedTime,
            string tournamentId)
        {


            // If the played timer is not running, the played time so far is sent.
            var matchDuration = _playedTime + ((DateTime.UtcNow - _playedTimerStartUtc) ?? TimeSpan.Zero);

            // Example: 20 minutes stored plus a timer started 5 minutes ago sends 25 minutes. The
            // score, the record and its state go in one request.
            await _matchClient.RequestUpdateMatchScoreAsync(_matchId, _currentScore, historyRecord, state, startTime, modifiedTime, matchDuration, tournamentId);

        }

    }
}
