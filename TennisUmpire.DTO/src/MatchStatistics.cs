using Newtonsoft.Json;
using System.Collections.Generic;

namespace TennisUmpire.DTO
{
	/// <summary>
	/// Set-by-set match stats and a summary statistics for the entire match
	/// </summary>
	[JsonObject]
	public class MatchStatistics
	{
		/// <summary>
		/// Set-by-set match stats
		/// </summary>
		public List<SetStatistics> Sets { get; } = new List<SetStatistics>();
		/// <summary>
		/// Summary stats for the entire match
		/// </summary>
		public SetStatistics Total { get; set; } = new SetStatistics();
	}
}
