using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Newtonsoft.Json;

namespace TennisUmpire.DTO
{
    /// <summary>
    /// Represents a change in a match timeline.
    /// </summary>
    [JsonObject]
    [DataContract]
    public class MatchHistoryRecord
    {
        /// <summary>
        /// Index of an event in the array of history records
        /// </summary>
        public int Index { get; set; }

        /// <summary>
        /// Kind of score change this record stands for.
        /// </summary>
        public ScoreType ScoreType { get; set; }

        /// <summary>
        /// An index of a complete set when the point ended (0-based).
        /// </summary>
        public int SetIndex { get; set; }

        /// <summary>
        /// Set score after a point
        /// </summary>
        public ScoreItem SetScore { get; set; }

        /// <summary>
        /// Game score after the point if applicable
        /// </summary>
        public ScoreItem GameScore { get; set; }

        /// <summary>
        /// The player who won the point
        /// </summary>
        public Player Winner { get; set; }

        /// <summary>
        /// The player who's supposed to serve the next point after this 
        /// </summary>
        public Player ServingPlayer { get; set; }

        /// <summary>
        /// The timestamp (in local time) when the point ended. The activity is then put into chronological order.
        /// </summary>
        public DateTimeOffset EndTime { get; set; }

        /// <summary>
        /// If a game has ended (or an official time-out happended) then the claosest upcoming
        /// winning player is written here. Needed to show statistics for players Next Game Advantage
        /// </summary>
        public Player? PlayerCouldWinGame { get; set; }

        /// <summary>
        /// True if the point is in a tie-breaker
        /// </summary>
        public bool IsTiebreaker { get; set; }

        /// <summary>
        /// Starts as an empty list, so readers need no null check unless JSON sets it to null.
        /// </summary>
        public List<PointStatRecord> PointStats { get; set; } = new List<PointStatRecord>();

        /// <summary>
        /// Length of the rally
        /// </summary>
        public int? RallyLength { get; set; }

        /// <summary>
        /// True if this game completes an entire match
        /// </summary>
        public bool? IsLastGame { get; set; }

        /// <summary>
        /// True if this is the match ending point
        /// </summary>
        public bool? IsLastPoint { get; set; }
    }
}
