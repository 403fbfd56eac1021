/*
 * Maps a MatchHistory row that stores state and point statistics as text under a RecId set by the
 * caller.
 */
using SQLite;

namespace TennisUmpire.Client.Shared.DataAccess.DataModel
{
    [Table("MatchHistory")]
    public class MatchHistoryRecordEntity
    {
        [PrimaryKey]
        public int RecId { get; set; }

        public string State { get; set; }

        public string PointStatistics { get; set; }
    }
}
