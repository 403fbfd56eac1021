using Newtonsoft.Json;

namespace TennisUmpire.DTO
{
    /// <summary>
    /// Request to move a match from one court to another
    /// </summary>
    [JsonObject]
    public class MoveMatchRequest
    {
        /// <summary>
        /// Id of a tournament the match is currently assigned to
        /// </summary>
        public string TournamentId { get; set; }

        /// <summary>
        /// Id of a match to move
        /// </summary>
        public string MatchId { get; set; }

        /// <summary>
        /// Id of the court the match is currently on
        /// </summary>
        public string FromCourtId { get; set; }

        /// <summary>
        /// Id of the court the match will be moved to
        /// </summary>
        public string ToCourtId { get; set; }
    }
}
