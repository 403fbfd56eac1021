using Newtonsoft.Json;
using System;

namespace TennisUmpire.DTO
{
	/// <summary>
	/// Basic info about a player
	/// </summary>
	[JsonObject]
	public class PlayerData
	{
		/// <summary>
		/// Player Id
		/// </summary>
		public string PlayerId { get; set; }

		/// <summary>
		/// Player name
		/// </summary>
		public string Name { get; set; }

		/// <summary>
		/// If true this player is favoured by the caller of Players/List
		/// </summary>
		public bool IsFavorite { get; set; }

		/// <summary>
		/// Last date a match had been played
		/// </summary>
		public DateTimeOffset LastPlayedTime { get; set; }

		/// <summary>
		/// If true the player is available for modifications by the caller
		/// </summary>
		public bool CanEdit { get; set; }

        /// <summary>
        /// True if the player could see Live Scoring button
        /// </summary>
        public bool CanEnterScore { get; set; }
        /// <summary>
        /// True if the caller owns this player
        /// </summary>
        public bool IsOwner { get; set; }
    }

    /// <summary>
    /// Plaer ownership desctiption
    /// </summary>
    [JsonObject]
    public class ClaimedParameter
    {
        /// <summary>
        /// Relationship between the caller and the player
        /// </summary>
        public ClaimedRelationship Relationship { get; set; }
    }
}
