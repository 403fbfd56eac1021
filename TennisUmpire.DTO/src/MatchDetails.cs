using Newtonsoft.Json;
using System;

namespace TennisUmpire.DTO
{
	/// <summary>
	/// Match status info
	/// </summary>
	[JsonObject]
	public class MatchDetails
	{
		/// <summary>
		/// Match Id
		/// </summary>
		public string MatchId { get; set; }

        /// <summary>
        /// First player name or name of the team as entered
        /// </summary>
        public string Player1Name { get; set; }

		/// <summary>
		/// First player id or as entered
		/// </summary>
		public string Player1Id { get; set; }

        /// <summary>
        /// Players of the first doubles team
        /// </summary>
        public TeamPlayer Team1 { get; set; }

        /// <summary>
        /// Name of the second player or team
        /// </summary>
        public string Player2Name { get; set; }

        //This is the ID of the player or the team as it is in the database
        /// <summary>
        /// Id of the second player or team(depending on the match type)
        /// </summary>
        public string Player2Id { get; set; }

        /// <summary>
        /// Players of the second doubles team
        /// </summary>
        public TeamPlayer Team2 { get; set; }

        /// <summary>
        /// True if doubles
        /// </summary>
        public bool IsDoubles { get; set; }

        // Time match has started if available. A of now
        // new matches will not have this time associated.
        /// <summary>
        /// Local time when match began (in the timezone of the player who created the match)
        /// </summary>
        public DateTimeOffset? StartTime { get; set; }

        /// <summary>
        /// Local time when a match has been uploaded
        /// </summary>
        public DateTimeOffset CreatedTime { get; set; }

		/// <summary>
		/// Local time of the last activity in the match
		/// </summary>
		public DateTimeOffset ModifiedTime { get; set; }

        /// <summary>
        /// Play duration. If present then the match probabably completed
        /// </summary>
        public int? MatchDurationSec { get; set; }

        /// <summary>
        /// Details about the match status
        /// </summary>
        public MatchScore Score { get; set; }

		/// <summary>
		/// Extended match stats
		/// </summary>
		public MatchStatistics Statistics { get; set; }

		/// <summary>
		/// Last activity in a match, like a medical time-out. Only used for display purposes
		/// </summary>
		public MatchHistoryRecord LastActivity { get; set; }
		/// <summary>
		/// Does the calling player own this match?
		/// </summary>
		public bool IsOwned { get; set; }

        /// <summary>
        /// Is this match linked to the calling player?
        /// </summary>
        public bool IsLinked { get; set; }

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
    }
}
