/*
 * Holds queued requests with retry tracking, with the payload kept as text in Model next to its
 * ModelVersion and a byte Request code.
 */
using SQLite;
using System;

namespace TennisUmpire.Client.Shared.DataAccess.DataModel
{
    [Table("PendingRequests")]
    public class PendingRequestEntity
    {
        /// <summary>
        /// AutoIncrement makes SQLite assign Id on insert.
        /// </summary>
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }

        public DateTime CreatedUtc { get; set; }

        public DateTime FirstRetryUtc { get; set; }

        public int RetryCount { get; set; }

        public byte Request { get; set; }

        public int ModelVersion { get; set; }

        public string Model { get; set; }
    }
}
