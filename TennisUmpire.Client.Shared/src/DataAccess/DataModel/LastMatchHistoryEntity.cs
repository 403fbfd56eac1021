/*
 * Maps one step of the last match's history to the LastMatchHistory table through sqlite-net
 * attributes, as flat columns for scores, serving player, winner, state and point statistics.
 */
using System;
using SQLite;

namespace TennisUmpire.Client.Shared.DataAccess.DataModel
{
    [Table("LastMatchHistory")]
    public class LastMatchHistoryEntity
    {
        /// <summary>
        /// The caller supplies Index, because it is not auto-incremented, so a second insert with
        /// the same Index fails.
        /// </summary>
        [PrimaryKey]
        public int Index { get; set; }
        public int ScoreType { get; set; }
        public int SetIndex { get; set; }
        public string SetScoreP1 { get; set; }
        public string SetScoreP2 { get; set; }
        public string GameScoreP1 { get; set; }
        public string GameScoreP2 { get; set; }
        public int Winner { get; set; }
        public int ServingPlayer { get; set; }
        public string PointStats { get; set; }
        /// <summary>
        /// The nullable properties become nullable columns, so rows may leave them unset.
        /// </summary>
        public int? PlayerCouldWinGame { get; set; }
        public bool IsTiebreakser { get; set; }
        public int? RallyLength { get; set; }
        public string State { get; set; }
        public bool? IsLastGame { get; set; }
        public bool? IsLastPoint { get; set; }
    }
}
