/*
 * Maps the LastMatch table row that holds the match in progress, which LastMatchDataAccess reads
 * and writes. Each timestamp is stored twice, as UTC and as local time, so the offset can be
 * rebuilt from their difference. Durations are whole seconds, IsTimerRunning is 0 or 1, enums are
 * stored as ints, and Score and Rules hold JSON text.
 */
using System;
using SQLite;
using TennisUmpire.DTO;

namespace TennisUmpire.Client.Shared.DataAccess.DataModel
{
    [Table("LastMatch")]
    public class LastMatchEntity
    {
        /// <summary>
        /// LastMatchDataAccess reads and writes only key 1, so the match in progress always lives
        /// in that one row.
        /// </summary>
        [PrimaryKey]
        public int Id { get; set; }
        public string MatchId { get; set; }
        public string Player1Id { get; set; }
        public string Player1Name { get; set; }
        public string Player1AId { get; set; }
        public string Player1AName { get; set; }
        public string Player1BId { get; set; }
        public string Player1BName { get; set; }
        public string Player2Id { get; set; }
        public string Player2Name { get; set; }
        public string Player2AId { get; set; }
        public string Player2AName { get; set; }
        public string Player2BId { get; set; }
        public string Player2BName { get; set; }
        public DateTime? StartedUtc { get; set; }
        public DateTime? StartedLocal { get; set; }
        public DateTime CreatedUtc { get; set; }
        public DateTime CreatedLocal { get; set; }
        public DateTime? PlayedTimerStartUtc { get; set; }
        public int IsTimerRunning { get; set; }
        public int MatchStatus { get; set; }
        public int PlayedTimeSec { get; set; }
        public int BreakType { get; set; }
        public DateTime? BreakTimerStartUtc { get; set; }
        public int BreakTimeSec { get; set; }
        public DateTime? GameTimerStartUtc { get; set; }
        public int GameTimeSec { get; set; }
        public DateTime ModifiedUtc { get; set; }
        public DateTime ModifiedLocal { get; set; }
        public bool IsDoubles { get; set; }
        public string Score { get; set; }
        public string Rules { get; set; }
        public int LastActivityIndex { get; set; }
        public string TournamentId { get; set; }
        public bool IsUltimate { get; set; }
    }
}
