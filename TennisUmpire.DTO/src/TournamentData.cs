/*
 * Defines tournament payloads for Json.NET. A shared base holds the name, location and times. The
 * update form has courts that carry only an id and a name, and its response returns a code. The
 * read form adds ids, a sort time, a code, and per-court match and player details with a score.
 * Tournament lists come in pages, each with a continuation token.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace TennisUmpire.DTO
{
    [JsonObject]
    public class TournamentBaseData
    {
        public string Name { get; set; }

        public string Location { get; set; }

        public DateTime StartDate { get; set; }

        /// <summary>
        /// CreatedTime keeps its UTC offset, while StartDate is a plain DateTime with no offset.
        /// </summary>
        public DateTimeOffset CreatedTime { get; set; }
    }

    [JsonObject]
    public class TournamentUpdateData : TournamentBaseData
    {
        public bool IsUltimate { get; set; }

        /// <summary>
        /// Courts has only a getter but is set up at construction. When reading, Json.NET fills
        /// this existing list rather than replacing it, and callers add to it rather than assign
        /// it.
        /// </summary>
        public List<TournamentCourtUpdateData> Courts { get; } = new List<TournamentCourtUpdateData>();
    }

    [JsonObject]
    public class TournamentUpdateResponse
    {
        public string Code { get; set; }
    }

    [JsonObject]
    public class TournamentReadData : TournamentBaseData
    {
        public string TournamentId { get; set; }

        public DateTime SortTime { get; set; }

        public string Code { get; set; }

        public bool IsUltimate { get; set; }

        /// <summary>
        /// Uses the same get-only list as the update form, but each entry also carries the court's
        /// current match, player names and score.
        /// </summary>
        public List<TournamentCourtReadData> Courts { get; } = new List<TournamentCourtReadData>();
    }

    [JsonObject]
    public class TournamentListItemData
    {
        public string TournamentId { get; set; }

        public string Name { get; set; }

        public DateTime StartDate { get; set; }
    }

    [JsonObject]
    public class TournamentListResponse
    {
        /// <summary>
        /// Unlike Courts, this list has a setter and no starting value, so it stays null until it
        /// is assigned or read from JSON.
        /// </summary>
        public List<TournamentListItemData> Tournaments { get; set; }

        public string ContinuationToken { get; set; }
    }

    [JsonObject]
    public class TournamentCourtUpdateData
    {
        public string CourtId { get; set; }

        public string Name { get; set; }
    }

    [JsonObject]
    public class TournamentCourtReadData
    {
        public string CourtId { get; set; }

        public string MatchId { get; set; }

        public string Name { get; set; }

        public string Player1Name { get; set; }

        public string Player2Name { get; set; }

        public MatchScore Score { get; set; }
    }
}
