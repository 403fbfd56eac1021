/*
 * Defines the row shape of the SQLite table "LastMatchHistory": each public property maps to a
 * column, score values are kept as strings, and the nullable properties allow NULL in their
 * columns.
 */
using SQLite;

namespace TennisUmpire.Client.Shared.DataAccess.DataModel
{
    [Table("LastMatchHistory")]
    public class BaseLastMatchHistoryEntity
    {
        /// <summary>
        /// Index is the table key, so each row needs its own Index value; inserting a second row
        /// with the same value conflicts.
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
        public int? PlayerCouldWinGame { get; set; }
        public bool IsTiebreakser { get; set; }
        public int? RallyLength { get; set; }
        public string State { get; set; }
        public bool? IsLastGame { get; set; }
        public bool? IsLastPoint { get; set; }
    }
}
