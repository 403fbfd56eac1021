/*
 * Maps a match to the Matches table, keyed by a Guid MatchId that the caller sets.
 */
using System;
using SQLite;

namespace TennisUmpire.Client.Shared.DataAccess.DataModel
{
    [Table("Matches")]
    public class MatchEntity
    {
        [PrimaryKey]
        public Guid MatchId { get; set; }

        public string Player1Name { get; set; }

        public string Player2Name { get; set; }

        /// <summary>
        /// Indexed builds an SQLite index on this column.
        /// </summary>
        [NotNull, Indexed]
        public DateTime CreatedUtc { get; set; }

        [NotNull]
        public DateTime CreatedLocal { get; set; }
    }
}
