/*
 * Persists the match in progress as a single LastMatch row with Id 1, plus its point-by-point
 * history in LastMatchHistory, through SQLite-net. StartNewMatchAsync writes the whole row. The
 * Update methods then rewrite groups of columns (score, timers, start time, rules) with hand-built
 * UPDATE statements aimed at Id 1, and these change nothing until that row exists.
 * FindLastMatchDataAsync and LoadHistoryAsync turn the stored data back into DTOs, parsing the
 * JSON columns. Every write runs inside DataAccessHelper.RetryExecuteAsync on the async
 * connection; the two reads call the connection directly.
 */
using Newtonsoft.Json;
using Prism.Logging;
using SQLite;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using TennisUmpire.Client.Shared.DataAccess.DataModel;
using TennisUmpire.DTO;

namespace TennisUmpire.Client.Shared.DataAccess
{
    public class LastMatchDataAccess
    {
        private ISQLiteDbConnection _connection;
        private ILogger _logger;
        /// <summary>
        /// Key of the only LastMatch row. Every insert and UPDATE here uses it, so starting a match
        /// overwrites the previous one instead of adding a row.
        /// </summary>
        private const int LastMatchId = 1;

        public LastMatchDataAccess(ISQLiteDbConnection connection, ILogger logger)
        {
            this._connection = connection;
            this._logger = logger;
        }

        /// <summary>
        /// Builds the full row from matchData and writes it with InsertOrReplaceAsync, so an
        /// existing row 1 is replaced in one step. Team and start-time columns are filled only when
        /// those values are present; otherwise they stay null. History rows are left alone;
        /// ClearHistoryAsync removes them separately.
        /// </summary>
        public async Task StartNewMatchAsync(LastMatchData matchData)
        {
            // Durations become whole seconds through Convert.ToInt32, which rounds to nearest with
            // ties to even: 75.6 s is stored as 76 and 90.5 s as 90. IsTimerRunning becomes 1 or
            // 0, enums become their int values, and Score and Rules become JSON.
            var lastMatch = new LastMatchEntity
            {
                Id = LastMatchId,
                MatchId = matchData.MatchId,
                Player1Id = matchData.Player1Id,
                Player1Name = matchData.Player1Name,
                Player2Id = matchData.Player2Id,
                Player2Name = matchData.Player2Name,
                IsDoubles = matchData.IsDoubles,
                CreatedUtc = matchData.CreatedTime.UtcDateTime,
                CreatedLocal = matchData.CreatedTime.LocalDateTime,
                ModifiedUtc = matchData.ModifiedTime.UtcDateTime,
                ModifiedLocal = matchData.ModifiedTime.LocalDateTime,
                LastActivityIndex = matchData.LastActivityIndex,
                Score = JsonConvert.SerializeObject(matchData.Score),
                Rules = JsonConvert.SerializeObject(matchData.Rules),
                PlayedTimerStartUtc = matchData.PlayedTimerStartUtc,
                PlayedTimeSec = Convert.ToInt32(matchData.PlayedTime.TotalSeconds),
                IsTimerRunning = matchData.IsTimerRunning ? 1 : 0,
                MatchStatus = Convert.ToInt32(matchData.MatchStatus),
                GameTimerStartUtc = matchData.GameTimerStartUtc,
                GameTimeSec = Convert.ToInt32(matchData.GameTime.TotalSeconds),
                BreakTimerStartUtc = matchData.BreakTimerStartUtc,
                BreakTimeSec = Convert.ToInt32(matchData.BreakTime.TotalSeconds),
                BreakType = Convert.ToInt32(matchData.BreakType),
                TournamentId = matchData.TournamentId,
                IsUltimate = matchData.IsUltimate
            };

            // Team1 is null for singles. In that case the Player1A and Player1B columns stay null,
            // and on reload teams are rebuilt only when IsDoubles is true.
            if (matchData.Team1 != null)
            {
                lastMatch.Player1AId = matchData.Team1.PlayerAId;
                lastMatch.Player1AName = matchData.Team1.PlayerAName;
                lastMatch.Player1BId = matchData.Team1.PlayerBId;
                lastMatch.Player1BName = matchData.Team1.PlayerBName;
            }

            if (matchData.Team2 != null)
            {
                lastMatch.Player2AId = matchData.Team2.PlayerAId;
                lastMatch.Player2AName = matchData.Team2.PlayerAName;
                lastMatch.Player2BId = matchData.Team2.PlayerBId;
                lastMatch.Player2BName = matchData.Team2.PlayerBName;
            }

            // A match that has not started has no StartTime, so both Started columns stay null
            // until UpdateStartTimeAsync sets them.
            if (matchData.StartTime != null)
            {
                lastMatch.StartedUtc = matchData.StartTime.Value.UtcDateTime;
                lastMatch.StartedLocal = matchData.StartTime.Value.LocalDateTime;
            }

            // The connection is fetched once and captured by the lambda, so every run of the
            // lambda uses the same async connection.
            var connection = this._connection.GetAsyncConnection();
            await DataAccessHelper.RetryExecuteAsync(async () =>
            {
                await connection.InsertOrReplaceAsync(lastMatch);
            });
        }

        public async Task UpdateScoreAsync(MatchScore score, DateTimeOffset modifiedTime, int? lastActivityIndex)
        {
            var scoreJson = JsonConvert.SerializeObject(score);
            var modifiedUtc = modifiedTime.UtcDateTime;
            var modifiedLocal = modifiedTime.LocalDateTime;

            // cols and pList must grow in step. SQLite numbers named parameters by their first
            // appearance and the arguments are bound by position, so each value is added right
            // after its column and the Id value comes last, matching the where clause.
            var cols = new StringBuilder();
            var pList = new List<object>();

            cols.AppendFormat("{0} = @{0}", nameof(LastMatchEntity.Score));
            pList.Add(scoreJson);

            cols.AppendFormat(", {0} = @{0}", nameof(LastMatchEntity.ModifiedUtc));
            pList.Add(modifiedUtc);

            cols.AppendFormat(", {0} = @{0}", nameof(LastMatchEntity.ModifiedLocal));
            pList.Add(modifiedLocal);

            if (lastActivityIndex.HasValue)
            {
                cols.AppendFormat(", {0} = @{0}", nameof(LastMatchEntity.LastActivityIndex));
                pList.Add(lastActivityIndex.Value);
            }

            pList.Add(LastMatchId);
            var stmt = string.Format("update {0} set {1} where {2} = @{2}",
                "LastMatch", cols.ToString(), nameof(LastMatchEntity.Id));

            var connection = this._connection.GetAsyncConnection();
            await DataAccessHelper.RetryExecuteAsync(async () =>
            {
                await connection.ExecuteAsync(stmt, pList.ToArray());
            });
        }

        /// <summary>
        /// Overwrites all nine timer columns in one UPDATE, so callers must pass the complete timer
        /// state. A null start time is bound as NULL and clears the stored value rather than
        /// keeping it. Durations are rounded to whole seconds, as in StartNewMatchAsync.
        /// </summary>
        public async Task UpdateTimerStateAsync(
            MatchStatus matchStatus, bool isTimerRunning, MatchBreakType breakType,
            DateTime? playedTimerStartUtc, TimeSpan playedTime,
            DateTime? breakTimerStartUtc, TimeSpan breakTime,
            DateTime? gameTimerStartUtc, TimeSpan gameTime)
        {
            var cols = new StringBuilder();
            var pList = new List<object>();

            cols.AppendFormat("{0} = @{0}", nameof(LastMatchEntity.MatchStatus));
            // Both enums are stored as their numeric values, which FindLastMatchDataAsync casts
            // back to MatchStatus and MatchBreakType.
            pList.Add((int)matchStatus);

            cols.AppendFormat(", {0} = @{0}", nameof(LastMatchEntity.IsTimerRunning));
            pList.Add(isTimerRunning ? 1 : 0);

            cols.AppendFormat(", {0} = @{0}", nameof(LastMatchEntity.BreakType));
            pList.Add(Convert.ToInt32(breakType));

            cols.AppendFormat(", {0} = @{0}", nameof(LastMatchEntity.PlayedTimerStartUtc));
            pList.Add(playedTimerStartUtc);

            cols.AppendFormat(", {0} = @{0}", nameof(LastMatchEntity.PlayedTimeSec));
            pList.Add(Convert.ToInt32(playedTime.TotalSeconds));

            cols.AppendFormat(", {0} = @{0}", nameof(LastMatchEntity.BreakTimerStartUtc));
            pList.Add(breakTimerStartUtc);

            cols.AppendFormat(", {0} = @{0}", nameof(LastMatchEntity.BreakTimeSec));
            pList.Add(Convert.ToInt32(breakTime.TotalSeconds));

            cols.AppendFormat(", {0} = @{0}", nameof(LastMatchEntity.GameTimerStartUtc));
            pList.Add(gameTimerStartUtc);

            cols.AppendFormat(", {0} = @{0}", nameof(LastMatchEntity.GameTimeSec));
            pList.Add(Convert.ToInt32(gameTime.TotalSeconds));

            // The nine values before this one follow the order of the set list; Id goes last to
            // match the where clause.
            pList.Add(LastMatchId);

            var stmt = string.Format("update {0} set {1} where {2} = @{2}",
                "LastMatch", cols.ToString(), nameof(LastMatchEntity.Id));

            var connection = this._connection.GetAsyncConnection();
            await DataAccessHelper.RetryExecuteAsync(async () =>
            {
                await connection.ExecuteAsync(stmt, pList.ToArray());
            });

        }

        /// <summary>
        /// Writes both Started columns from a single DateTimeOffset so FindLastMatchDataAsync can
        /// rebuild the offset from their difference. StartedLocal is listed first in the statement,
        /// so its value is added first.
        /// </summary>
        public async Task UpdateStartTimeAsync(DateTimeOffset startTime)
        {
            var cols = new StringBuilder();
            var pList = new List<object>();

            cols.AppendFormat("{0} = @{0}", nameof(LastMatchEntity.StartedLocal));
            pList.Add(startTime.LocalDateTime);

            cols.AppendFormat(", {0} = @{0}", nameof(LastMatchEntity.StartedUtc));
            pList.Add(startTime.UtcDateTime);

            pList.Add(LastMatchId);
            var stmt = string.Format("update {0} set {1} where {2} = @{2}",
                "LastMatch", cols.ToString(), nameof(LastMatchEntity.Id));

            var connection = this._connection.GetAsyncConnection();
            await DataAccessHelper.RetryExecuteAsync(async () =>
            {
                await connection.ExecuteAsync(stmt, pList.ToArray());
            });
        }

        public async Task UpdateRulesAsync(MatchRules rules)
        {
            var stmt = string.Format("update {0} set {1} = @{1} where {2} = @{2}",
                "LastMatch", nameof(LastMatchEntity.Rules), nameof(LastMatchEntity.Id));

            var connection = this._connection.GetAsyncConnection();
            await DataAccessHelper.RetryExecuteAsync(async () =>
            {
                await connection.ExecuteAsync(stmt, JsonConvert.SerializeObject(rules), LastMatchId);
            });
        }

        /// <summary>
        /// Maps one history record to a LastMatchHistoryEntity, storing PointStats and State as
        /// JSON and enums as ints. The nullable cast keeps a missing PlayerCouldWinGame as NULL.
        /// InsertOrReplaceAsync replaces any row with the same primary key instead of failing.
        /// </summary>
        public async Task AddHistoryItemAsync(StateMatchHistoryRecord item)
        {
            var historyItem = new LastMatchHistoryEntity
            {
                Index = item.Index,
                ScoreType = (int)item.ScoreType,
                SetIndex = item.SetIndex,
                SetScoreP1 = item.SetScore.Player1Score,
                SetScoreP2 = item.SetScore.Player2Score,
                GameScoreP1 = item.GameScore.Player1Score,
                GameScoreP2 = item.GameScore.Player2Score,
                Winner = (int)item.Winner,
                ServingPlayer = (int)item.ServingPlayer,
                PointStats = JsonConvert.SerializeObject(item.PointStats),
                PlayerCouldWinGame = (int?)item.PlayerCouldWinGame,
                RallyLength = item.RallyLength,
                IsTiebreakser = item.IsTiebreaker,
                State = JsonConvert.SerializeObject(item.State),
                IsLastGame = item.IsLastGame,
                IsLastPoint = item.IsLastPoint,
            };

            var connection = this._connection.GetAsyncConnection();
            await DataAccessHelper.RetryExecuteAsync(async () =>
            {
                await connection.InsertOrReplaceAsync(historyItem);
            });
        }

        /// <summary>
        /// Reads every LastMatchHistory row and sorts them by Index in memory, so results come back
        /// in Index order whatever the table order. An empty table gives an empty list. A row whose
        /// mapping or JSON parsing throws is reported to the logger and skipped, so the list can be
        /// shorter than the table.
        /// </summary>
        public async Task<List<StateMatchHistoryRecord>> LoadHistoryAsync()
        {
            var connection = this._connection.GetAsyncConnection();
            List<LastMatchHistoryEntity> list = await connection.QueryAsync<LastMatchHistoryEntity>(
                "select * from LastMatchHistory");

            var records = new List<StateMatchHistoryRecord>();
            foreach (var item in list.OrderBy(x => x.Index))
            {
                try
                {
                    var r = new StateMatchHistoryRecord
                    {
                        Index = item.Index,
                        ScoreType = (ScoreType)item.ScoreType,
                        SetIndex = item.SetIndex,
                        SetScore = new ScoreItem
                        {
                            Player1Score = item.SetScoreP1,
                            Player2Score = item.SetScoreP2,
                        },
                        GameScore = new ScoreItem
                        {
                            Player1Score = item.GameScoreP1,
                            Player2Score = item.GameScoreP2,
                        },
                        Winner = (Player)item.Winner,
                        ServingPlayer = (Player)item.ServingPlayer,
                        PointStats = JsonConvert.DeserializeObject<List<PointStatRecord>>(item.PointStats),
                        PlayerCouldWinGame = (Player?)item.PlayerCouldWinGame,
                        IsTiebreaker = item.IsTiebreakser,
                        RallyLength = item.RallyLength,
                        IsLastGame = item.IsLastGame,
                        IsLastPoint = item.IsLastPoint,
                    };
                    // State may be null or empty in the table. In that case r.State keeps its
                    // default instead of being deserialized.
                    if (!string.IsNullOrEmpty(item.State))
                    {
                        r.State = JsonConvert.DeserializeObject<MatchState>(item.State);
                    }

                    records.Add(r);
                }
                catch (Exception e)
                {
                    this._logger.Report(e);
                }
            }

            return records;
        }

        /// <summary>
        /// Deletes every LastMatchHistory row; the LastMatch row itself stays.
        /// </summary>
        public async Task ClearHistoryAsync()
        {
            var connection = this._connection.GetAsyncConnection();
            await DataAccessHelper.RetryExecuteAsync(async () =>
            {
                await connection.DeleteAllAsync<LastMatchHistoryEntity>();
            });
        }

        /// <summary>
        /// Returns null when no row 1 exists, because SQLite-net FindAsync yields null for a
        /// missing key. The offset is rebuilt as local minus UTC: CreatedLocal 14:00 and CreatedUtc
        /// 12:00 give 14:00 +02:00.
        /// </summary>
        public async Task<LastMatchData> FindLastMatchDataAsync()
        {
            var entity = await this._connection.GetAsyncConnection().FindAsync<LastMatchEntity>(LastMatchId);
            if (entity == null)
            {
                return null;
            }

            var createdTime = new DateTimeOffset(entity.CreatedLocal, entity.CreatedLocal - entity.CreatedUtc);
            var modifiedTime = new DateTimeOffset(entity.ModifiedLocal, entity.ModifiedLocal - entity.ModifiedUtc);
            DateTimeOffset? startTime = null;
            // A start time is rebuilt only when both Started columns hold values; if either is
            // null, StartTime stays null.
            if (entity.StartedLocal != null && entity.StartedUtc != null)
            {
                startTime = new DateTimeOffset(entity.StartedLocal.Value, entity.StartedLocal.Value - entity.StartedUtc.Value);
            }


            // Guards the JSON parsing and casts. If Score or Rules fails to deserialize, the
            // exception is reported and the method returns null instead of throwing.
            try
            {
                var last = new LastMatchData
                {
                    MatchId = entity.MatchId,
                    Player1Id = entity.Player1Id,
                    Player1Name = entity.Player1Name,
                    Player2Id = entity.Player2Id,
                    Player2Name = entity.Player2Name,
                    StartTime = startTime,
                    ModifiedTime = modifiedTime,
                    Score = JsonConvert.DeserializeObject<MatchScore>(entity.Score),
                    LastActivityIndex = entity.LastActivityIndex,
                    Rules = JsonConvert.DeserializeObject<MatchRules>(entity.Rules),

                    PlayedTimerStartUtc = entity.PlayedTimerStartUtc,
                    PlayedTime = TimeSpan.FromSeconds(entity.PlayedTimeSec),

                    CreatedTime = createdTime,
                    IsTimerRunning = entity.IsTimerRunning == 1,
                    MatchStatus = (MatchStatus)entity.MatchStatus,
                    BreakType = (MatchBreakType)entity.BreakType,
                    BreakTimerStartUtc = entity.BreakTimerStartUtc,
                    BreakTime = TimeSpan.FromSeconds(entity.BreakTimeSec),
                    GameTimerStartUtc = entity.GameTimerStartUtc,
                    GameTime = TimeSpan.FromSeconds(entity.GameTimeSec),
                    TournamentId = entity.TournamentId,
                    IsUltimate = entity.IsUltimate,
                    IsDoubles = entity.IsDoubles,
                };

                // Teams are rebuilt only for doubles. For singles, Team1 and Team2 stay null even
                // if the team columns hold values.
                if (entity.IsDoubles)
                {
                    last.Team1 = new TeamPlayer
                    {
                        PlayerAId = entity.Player1AId,
                        PlayerAName = entity.Player1AName,
                        PlayerBId = entity.Player1BId,
                        PlayerBName = entity.Player1BName,
                    };
                    last.Team2 = new TeamPlayer
                    {
                        PlayerAId = entity.Player2AId,
                        PlayerAName = entity.Player2AName,
                        PlayerBId = entity.Player2BId,
                        PlayerBName = entity.Player2BName,
                    };
                }

                return last;
            }
            catch (Exception e)
            {
                this._logger.Report(e);
                return null;
            }
        }
    }
}
