using Newtonsoft.Json;
using System;

namespace TennisUmpire.DTO
{
	/// <summary>
	/// Information submitted from the scoring app to reflect a change in a match
	/// </summary>
	[JsonObject]
	public class MatchUpdateData
	{
		/// <summary>
		/// Match Id
		/// </summary>
		public string MatchId { get; set; }

		/// <summary>
		/// Tournament id if the update contains information about that
		/// </summary>
		public string TournamentId { get; set; }

		/// <summary>
		/// Match status
		/// </summary>
		public MatchScore Score { get; set; }

		/// <summary>
		/// Next activity event. Null if the match is paused
		/// </summary>
		public MatchHistoryRecord Activity { get; set; }

		/// <summary>
		/// Local time when match had been played. Set once
		/// </summary>
		public DateTimeOffset? StartTime { get; set; }

		/// <summary>
		/// Match play duration. Set once after a match ends
		/// </summary>
		public int? MatchDurationSec { get; set; }

		/// <summary>
		/// Updates the next internal state element. All previously known are ignored
		/// </summary>
		public MatchState MatchState { get; set; }

		/// <summary>
		/// Match modification date
		/// </summary>
		public DateTimeOffset? ModifiedTime { get; set; }
	}
}
