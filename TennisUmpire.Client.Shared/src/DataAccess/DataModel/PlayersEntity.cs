/*
 * Local player rows keyed by Name, one per name, with match count and last play time.
 */
using SQLite;
using System;

namespace TennisUmpire.Client.Shared.DataAccess.DataModel
{
    [Table("Players")]
    public class PlayersEntity
    {
        [PrimaryKey]
        public string Name { get; set; }

        public int MatchesPlayed { get; set; }

        public DateTime LastPlayedUtc { get; set; }
    }
}
