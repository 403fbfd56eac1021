using Newtonsoft.Json;
using System;

namespace TennisUmpire.DTO
{
	/// <summary>
	/// Actual and full match status
	/// </summary>
	[JsonObject]
	public class MatchFullState
	{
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
        /// For doubles the first team information
        /// </summary>
        public TeamPlayer Team1 { get; set; }

        /// <summary>
        /// Name of the match second player or the second team
        /// </summary>
        public string Player2Name { get; set; }

        /// <summary>
        /// The match second player ID (or the second team id).
        /// </summary>
        public string Player2Id { get; set; }

        /// <summary>
        /// For doubles the second team information
        /// </summary>
        public TeamPlayer Team2 { get; set; }

        /// <summary>
        /// True if this is a doubles match
        /// </summary>
        public bool IsDoubles { get; set; }

		/// <summary>
		/// Local time when the match had been played
		/// </summary>
		public DateTimeOffset? StartTime { get; set; }

		/// <summary>
		/// Local time when the match was created
		/// </summary>
		public DateTimeOffset CreatedTime { get; set; }

		/// <summary>
		/// Match play duration
		/// </summary>
		public int? MatchDurationSec { get; set; }

        /// <summary>
        /// Details about the status of match
        /// </summary>
        public MatchScore Score { get; set; }

		/// <summary>
		/// Extended match stats
		/// </summary>
		public MatchStatistics Statistics { get; set; }

		/// <summary>
		/// The corresponding activity row
		/// </summary>
		public int LastActivityIndex { get; set; }

		/// <summary>
		/// Rules. May not influence the views, though let's keep an eye on it.
		/// </summary>
		public MatchRules Rules { get; set; }

		/// <summary>
		/// Id of the tournament the match was played in
		/// </summary>
		public string TournamentId { get; set; }

		/// <summary>
		/// Id of the court the match had been played on
		/// </summary>
		public string CourtId { get; set; }

		/// <summary>
		/// The entire match state, so the user can "replay" the match.
		/// </summary>
		/// <remarks>
		/// It might be too expensive to download the entire state so it is made available only by request.
		/// </remarks>
		public MatchState State { get; set; }

        /// <summary>
        /// Category/Type of the match, such as League or Exhibition
        /// </summary>
        public string MatchType { get; set; }

        /// <summary>
        /// Tournament name
        /// </summary>
        public string TournamentName { get; set; }

        /// <summary>
        /// A location of the club where courts are
        /// </summary>
        public string LocationName { get; set; }

        /// <summary>
        /// Type of the court
        /// </summary>
        public MatchSurface? Surface { get; set; }
    }
}
