/*
 * Carries a user's id and name, and flags for the linked Google, Facebook and Apple accounts,
 * serialized under camelCase JSON names.
 */
using Newtonsoft.Json;

namespace TennisUmpire.DTO
{
    [JsonObject]
    public class UserData
    {
        /// <summary>
        /// Each property sets its JSON name explicitly, so renaming the C# property leaves the wire
        /// format unchanged.
        /// </summary>
        [JsonProperty("userId")]
        public string UserId { get; set; }

        [JsonProperty("userName")]
        public string UserName { get; set; }

        [JsonProperty("isGoogleLinked")]
        public bool IsGoogleLinked { get; set; }

        [JsonProperty("isFacebookLinked")]
        public bool IsFacebookLinked { get; set; }

        [JsonProperty("isAppleLinked")]
        public bool IsAppleLinked { get; set; }
    }
}
