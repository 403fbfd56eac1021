using Newtonsoft.Json;
using System;

namespace TennisUmpire.DTO
{
	/// <summary>
	/// Detailed player information
	/// </summary>
	[JsonObject]
	public class PlayerDetails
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
		/// If true this player is favoured by the caller
		/// </summary>
		public bool IsFavorite { get; set; }

        /// <summary>
        /// True if the people joined the player news subscription
        /// </summary>
        public bool NotificationsOn { get; set; }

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
        /// True if the callig player owns this player
        /// </summary>
        public ClaimedRelationship Relationship { get; set; }

		/// <summary>
		/// True if right handed.
		/// </summary>
		public bool? RightHanded { get; set; }

		/// <summary>
		/// Defines if the player has two-handed backhand
		/// </summary>
		public bool? TwoHandedBackhand { get; set; }

		/// <summary>
		/// General notes
		/// </summary>
		public string Notes { get; set; }
	}
}
