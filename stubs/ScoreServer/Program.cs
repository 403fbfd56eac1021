// Stand-in for the score web service that is not in the repository: the routes ApiClient calls,
// answered from memory.
using System;
using System.Globalization;
using System.IO;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Newtonsoft.Json;
using ScoreServer;
using TennisUmpire.DTO;

var app = WebApplication.CreateBuilder(args).Build();
var store = new Store();

// Every call reads its body, then runs under one lock on the store. `required` routes answer 401
// without a known bearer token; the others run anonymously when it is missing or unknown.
void Map(string verb, string pattern, bool required, Func<Call, IResult> handler)
{
    app.MapMethods(pattern, new[] { verb }, async (HttpContext http) =>
    {
        var body = await new StreamReader(http.Request.Body).ReadToEndAsync();
        lock (store)
        {
            var call = new Call(http, store.UserOf(http), body);
            return required && call.UserId == null ? Results.Unauthorized() : handler(call);
        }
    });
}

// Account
Map("POST", "api/v2/account/ExternalLogin", false, c => store.ExternalLogin(c.Read<LoginRequest>()));
Map("POST", "api/v2/account/ExtendLogin", false, c => store.ExtendLogin(c.Read<RefreshRequest>().RefreshToken));
Map("POST", "api/v2/account/linklogin", true, c => store.LinkLogin(c.UserId, c.Read<LoginRequest>()));
Map("GET", "api/v2/account/user", true, c => store.GetUser(c.UserId));
Map("DELETE", "api/v2/account/user", true, c => store.DeleteUser(c.UserId));

// Matches
Map("PUT", "api/v2/match/{id}", false, c => store.PutMatch(c.UserId, c.Route("id"), c.Read<MatchData>()));
Map("PATCH", "api/v2/match/{id}", false, c => store.PatchMatch(c.Route("id"), c.Body));
Map("POST", "api/v2/match/score", false, c => store.UpdateScore(c.Read<MatchUpdateData>()));
Map("GET", "api/v2/history", true, c => store.History(c.UserId, c.Time("earlierThan", "yyyyMMdd-HHmmss"), c.Int("count"),
    c.Query("player1Id"), c.Query("player2Id"), c.Flag("excludeStats")));
Map("DELETE", "api/v2/match/{id}", true, c => store.DeleteMatch(c.UserId, c.Route("id")));
Map("GET", "api/v2/match/activity/{id}", false, c => store.Activity(c.Route("id")));
Map("GET", "api/v2/match/{id}", false, c => store.MatchDetails(c.UserId, c.Route("id")));
Map("GET", "api/v2/match/state/{id}", false, c => store.FullState(c.Route("id")));
Map("PUT", "api/v2/match/link/{id}", true, c => store.LinkMatch(c.UserId, c.Route("id"), true));
Map("DELETE", "api/v2/match/link/{id}", true, c => store.LinkMatch(c.UserId, c.Route("id"), false));

// Players
Map("GET", "api/v2/players", true, c => store.Players(c.UserId, c.Query("sortBy"), c.Flag("sortAsc"), c.Int("maxCount"),
    c.Flag("allowEnterScoreOnly"), c.Query("nameFilter"), c.Query("tournamentId"), c.Flag("favoritesOnly"), c.Flag("claimedOnly"),
    c.Query("continuationToken")));
Map("GET", "api/v2/players/self", true, c => store.SelfPlayer(c.UserId));
Map("GET", "api/v2/players/head2head", true, c => store.HeadToHead(c.Query("player1Id"), c.Query("player2Id")));
Map("GET", "api/v2/players/{id}", true, c => store.PlayerDetails(c.UserId, c.Route("id")));
Map("PUT", "api/v2/players/{id}", true, c => store.PutPlayer(c.UserId, c.Route("id"), c.Read<PlayerUpdateData>()));
Map("DELETE", "api/v2/players/{id}", true, c => store.DeletePlayer(c.Route("id")));
Map("PUT", "api/v2/players/favorite/{id}", true, c => store.SetFavorite(c.UserId, c.Route("id"), true));
Map("DELETE", "api/v2/players/favorite/{id}", true, c => store.SetFavorite(c.UserId, c.Route("id"), false));
Map("PUT", "api/v2/players/notifications/{id}", true, c => store.SetNotifications(c.UserId, c.Route("id"), true));
Map("DELETE", "api/v2/players/notifications/{id}", true, c => store.SetNotifications(c.UserId, c.Route("id"), false));
Map("PUT", "api/v2/players/claimed/{id}", true, c => store.SetClaimed(c.UserId, c.Route("id"), c.Read<ClaimedParameter>().Relationship));
Map("POST", "api/v2/players/merge", true, c => store.Merge(c.Read<MergePlayersData>()));

// Invites and links
Map("POST", "api/v2/players/invite", false, c => store.CreateInvite(c.UserId, c.Read<PlayerInviteRequest>()));
Map("GET", "api/v2/players/invite/{linkId}", false, c => store.GetInvite(c.Route("linkId")));
Map("POST", "api/v2/players/invite/accept", true, c => store.AcceptInvite(c.UserId, c.Read<PlayerAcceptInviteRequest>()));
Map("POST", "api/v2/players/transfer", true, c => store.TransferLink(c.Read<PlayerTransferRequest>()));
Map("GET", "api/v2/players/{pid}/links", true, c => store.Links(c.Route("pid")));
Map("GET", "api/v2/players/{pid}/links/{lid}", true, c => store.GetLink(c.Route("pid"), c.Route("lid")));
Map("DELETE", "api/v2/players/{pid}/links/{lid}", true, c => store.DeleteLink(c.Route("pid"), c.Route("lid")));
Map("PUT", "api/v2/players/{pid}/links/{lid}", true, c => store.UpdateLink(c.Route("pid"), c.Route("lid"), c.Read<PlayerLinkUpdateData>()));

// Tournaments and logs
Map("PUT", "api/v2/tournaments/{id}", false, c => store.PutTournament(c.UserId, c.Route("id"), c.Read<TournamentUpdateData>()));
Map("GET", "api/v2/tournaments", true, c => store.Tournaments(c.UserId, c.Int("count"), c.Query("continuationToken")));
Map("GET", "api/v2/tournaments/{id}", false, c => store.Tournament(c.Route("id"), c.Flag("includeCode")));
Map("POST", "api/v2/tournaments/move-match", false, c => store.MoveMatch(c.Read<MoveMatchRequest>()));
Map("GET", "api/v2/tournaments/history/{id}", true, c => store.TournamentHistory(c.UserId, c.Route("id"), c.Time("earlierThan", null),
    c.Int("count"), c.Flag("excludeStats")));
Map("POST", "api/v2/logs", false, c => store.Log(c.Body));

app.Run();

/// <summary>
/// One request as the routes see it: the caller (null when anonymous), the body text, route and
/// query values.
/// </summary>
class Call(HttpContext http, string userId, string body)
{
    public string UserId { get; } = userId;
    public string Body { get; } = body;

    public T Read<T>() => JsonConvert.DeserializeObject<T>(Body);

    public string Route(string name) => http.Request.RouteValues[name] as string;

    public string Query(string name)
    {
        var value = http.Request.Query[name].ToString();
        return value.Length == 0 ? null : value;
    }

    public bool Flag(string name) => bool.TryParse(Query(name), out var value) && value;

    public int Int(string name) => int.TryParse(Query(name), out var value) ? value : 0;

    /// <summary>
    /// The clock value as sent, without a zone: history sends yyyyMMdd-HHmmss, tournament history
    /// a round-trip value marked UTC; both are compared with the matches' local times.
    /// </summary>
    public DateTime Time(string name, string format)
    {
        var value = Query(name);
        if (value == null)
        {
            return DateTime.MaxValue;
        }
        var time = format == null
            ? DateTime.Parse(value, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind)
            : DateTime.ParseExact(value, format, CultureInfo.InvariantCulture);
        return DateTime.SpecifyKind(time, DateTimeKind.Unspecified);
    }
}
