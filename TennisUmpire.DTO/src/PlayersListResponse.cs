using Newtonsoft.Json;
using System.Collections.Generic;

namespace TennisUmpire.DTO
{
	/// <summary>
	/// Returns a list of players, using continuation pattern.
	/// </summary>
	[JsonObject]
	public class PlayersListResponse
	{
		/// <summary>
		/// Player list
		/// </summary>
		public List<PlayerData> Players { get; set; }

		/// <summary>
		/// If not null use a page id in the next request to rertive the next profile
		/// </summary>
		public string ContinuationToken { get; set; }
	}
}
