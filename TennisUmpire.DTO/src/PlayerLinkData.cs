using System;
using Newtonsoft.Json;

namespace TennisUmpire.DTO
{
    /// <summary>
    /// Information about user-to-player link
    /// </summary>
    /// <remarks>
    /// This initial design of this object does not mind the direction of a link, either forward or backward.
    /// In all cases <c>PlayerId</c> will refer to a player, managed by <c>LinkedUserId</c>.
    /// 
    /// This object is readonly.
    /// </remarks>
    [JsonObject]
    public class PlayerLinkData
    {
        /// <summary>
        /// Id of the link itself
        /// </summary>
        public string Id { get; set; }

        /// <summary>
        /// Id of the player player is mananged or attempted to be managed
        /// </summary>
        public string PlayerId { get; set; }

        /// <summary>
        /// Name of the player
        /// </summary>
        public string PlayerName { get; set; }

        /// <summary>
        /// Name of the user who created this object (same as account id, NOT full name)
        /// </summary>
        public string CreatedUserName { get; set; }

        /// <summary>
        /// Id of the user who was invited to manage the player
        /// </summary>
        public string LinkedUserId { get; set; }

        /// <summary>
        /// Full name of the user who was invited to manage the player (if possible)
        /// </summary>
        public string LinkedUserName { get; set; }

        /// <summary>
        /// When this invitation was created
        /// </summary>
        public DateTime CreatedUtc { get; set; }

        /// <summary>
        /// When this link had been established
        /// </summary>
        public DateTime? AcceptedUtc { get; set; }

        /// <summary>
        /// True if link allows the user to enter score
        /// </summary>
        public bool AllowEnterScore { get; set; }
    }
}
