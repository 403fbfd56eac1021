using Newtonsoft.Json;

namespace TennisUmpire.DTO
{
    /// <summary>
    /// A structure to store pieces of information about a player.
    /// </summary>
    [JsonObject]
    public class PlayerUpdateData
    {
        /// <summary>
        /// Player Id to be updated. If empty will create a new player
        /// </summary>
        public string PlayerId { get; set; }

        /// <summary>
        /// A public nullable field: null means the relationship stays unchanged.
        /// </summary>
        public ClaimedRelationship? Relationship;

        /// <summary>
        /// Player friendly name
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// True if right handed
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

        /// <summary>
        /// True to set as a favorite
        /// </summary>
        public bool? IsFavorite { get; set; }
    }
}
