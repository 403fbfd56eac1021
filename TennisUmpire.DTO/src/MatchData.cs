using Newtonsoft.Json;
using System;

namespace TennisUmpire.DTO
{
	/// <summary>
	/// Information about the match in general
	/// </summary>
	[JsonObject]
	public class MatchData
	{
		#region Details

		/// <summary>
		/// Match Id
		/// </summary>
		public string MatchId { get; set; }

        /// <summary>
        /// Name of the match first player or the first team
        /// </summary>
        public string Player1Name { get; set; }

        /// <summary>
        /// The match first player ID (or the first team id).
        /// </summary>
        public string Player1Id { get; set; }

        /// <summary>
        /// Name of the match second player or the second team
        /// </summary>
        public string Player2Name { get; set; }

        /// <summary>
        /// The match second player ID (or the second team id).
        /// </summary>
        public string Player2Id { get; set; }

        /// <summary>
        /// For doubles the first team information
        /// </summary>
        public TeamPlayer Team1 { get; set; }

        /// <summary>
        /// For doubles the second team information
        /// </summary>
        public TeamPlayer Team2 { get; set; }

        /// <summary>
        /// True if this is a doubles match
        /// </summary>
        public bool IsDoubles { get; set; }

		/// <summary>
		/// Local time when the match was created
		/// </summary>
		public DateTimeOffset CreatedTime { get; set; }

		/// <summary>
		/// Local time when the match had been played
		/// </summary>
		public DateTimeOffset? StartTime { get; set; }

		#endregion

		#region Timers

		/// <summary>
		/// UTC time when the last timer had been started. Equal to NULL if the match timer is on pause
		/// Can be used to refesh timers on match refresh.
		/// </summary>
		public DateTime? PlayedTimerStartUtc { get; set; }

		/// <summary>
		/// Total time match had been played (including the statistics from previous matches of a soft match)
		/// </summary>
		public TimeSpan PlayedTime { get; set; }

        /// <summary>
        /// If true then the playing time is being tracked (some match types may lock and hide the time)
        /// </summary>
        public bool IsTimerRunning { get; set; }

		/// <summary>
		/// Status of the match. May be in progress, completed or not started yet. If in progress then the sub-state may be a Changeover break 
		/// or a Commercial break. 
		/// </summary>
		public MatchStatus MatchStatus { get; set; }

		/// <summary>
		/// Type of the current break
		/// </summary>
		public MatchBreakType BreakType { get; set; }

		/// <summary>
		/// UTC time when the last break timer has been started (null if paused or not running).
		/// Can be used to refesh timers on match refresh.
		/// </summary>
		public DateTime? BreakTimerStartUtc { get; set; }

		/// <summary>
		/// Total time spend on the break since the previous match (soft matches will contain the time total from the previous matches)
		/// </summary>
		public TimeSpan BreakTime { get; set; }

		/// <summary>
		/// UTC time when the current game timer had started. Can be used to refesh timers on match refresh
		/// </summary>
		public DateTime? GameTimerStartUtc { get; set; }

		/// <summary>
		/// Total game time since the soft match has started (in case of a completed match will contain the correct time). In combination with
		/// a scoring matches database it helps to calculate the average.
		/// </summary>
		public TimeSpan GameTime { get; set; }

		#endregion

		#region Score

		/// <summary>
		/// Local time of the last activity in the match
		/// </summary>
		public DateTimeOffset ModifiedTime { get; set; }

        /// <summary>
        /// Details about the status of match
        /// </summary>
		public MatchScore Score { get; set; } 

		/// <summary>
		/// Rules. May not influence the views, though let's keep an eye on it.
		/// </summary>
		public MatchRules Rules { get; set; }

        /// <summary>
        /// Is this a score-only (legacy view)
        /// </summary>
        public bool Upgraded { get; set; }

        /// <summary>
        /// Name/Category of a match
        /// </summary>
        public string MatchType { get; set; }
        /// <summary>
        /// The name of the tournament
        /// </summary>
        public string TournamentName { get; set; }

        /// <summary>
        /// A location of the club where courts are
        /// </summary>
        public string LocationName { get; set; }

        /// <summary>
        /// Court type (surface)
        /// </summary>
        public MatchSurface? Surface { get; set; }

        /// <summary>
        /// Id of the tournament
        /// </summary>
        public string TournamentId { get; set; }

        /// <summary>
        /// Id of the court
        /// </summary>
        public string CourtId { get; set; }

        #endregion
    }
}
