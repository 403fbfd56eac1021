/*
 * Version table, with an integer VersionNumber stored under an Id set by the caller.
 */
using System;
using SQLite;

namespace TennisUmpire.Client.Shared.DataAccess.DataModel
{
    [Table("Version")]
    public class VersionEntity
    {
        [PrimaryKey]
        public int Id { get; set; }

        public int VersionNumber { get; set; }
    }
}
