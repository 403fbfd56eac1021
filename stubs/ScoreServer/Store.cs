// Stand-in for the score web service that is not in the repository: all its data, in memory.
// Callers hold the lock on the store (Program.Map) while a method runs.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.WebUtilities;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using TennisUmpire.DTO;
using TennisUmpire.Statistics;

namespace ScoreServer
{
    public class Store
    {
        readonly Dictionary<string, User> _users = new();
        readonly Dictionary<string, string> _accessTokens = new();
        readonly Dictionary<string, string> _refreshTokens = new();
        readonly Dictionary<string, MatchEntry> _matches = new();
        readonly Dictionary<string, PlayerEntry> _players = new();
        readonly Dictionary<string, LinkEntry> _links = new();
        readonly Dictionary<string, TournamentEntry> _tournaments = new();
        // Per user and player: (userId, playerId).
        readonly HashSet<(string, string)> _favorites = new();
        readonly HashSet<(string, string)> _notifications = new();
        readonly Dictionary<(string, string), ClaimedRelationship> _relationships = new();
        readonly List<string> _logs = new();

        // ---- Account

        public string UserOf(HttpContext http)
        {
            var header = http.Request.Headers.Authorization.ToString();
            return header.StartsWith("Bearer ") && _accessTokens.TryGetValue(header.Substring(7), out var userId) ? userId : null;
        }

        public IResult ExternalLogin(LoginRequest request)
        {
            var user = UserWithLogin(request.Provider, request.AccessToken);
            if (user == null)
            {
                user = new User { Id = Guid.NewGuid().ToString(), Name = request.Name };
                user.Logins[request.Provider] = request.AccessToken;
                _users[user.Id] = user;
            }
            return Issue(user.Id);
        }

        public IResult ExtendLogin(string refreshToken)
        {
            if (refreshToken == null || !_refreshTokens.Remove(refreshToken, out var userId))
            {
                return Results.Unauthorized();
            }
            return Issue(userId);
        }

        public IResult LinkLogin(string userId, LoginRequest request)
        {
            var owner = UserWithLogin(request.Provider, request.AccessToken);
            if (owner != null && owner.Id != userId)
            {
                var code = request.Provider switch
                {
                    "Google" => ErrorCodes.GoogleIdIsUsed,
                    "Facebook" => ErrorCodes.FacebookIdIsUsed,
                    _ => ErrorCodes.AppleIdIsUsed
                };
                return Error(409, "code", code);
            }
            _users[userId].Logins[request.Provider] = request.AccessToken;
            return Results.Ok();
        }

        public IResult GetUser(string userId) => Json(UserData(_users[userId]));

        public IResult DeleteUser(string userId)
        {
            var user = _users[userId];
            _users.Remove(userId);
            foreach (var token in _accessTokens.Where(t => t.Value == userId).Select(t => t.Key).ToList())
            {
                _accessTokens.Remove(token);
            }
            foreach (var token in _refreshTokens.Where(t => t.Value == userId).Select(t => t.Key).ToList())
            {
                _refreshTokens.Remove(token);
            }
            return Json(UserData(user));
        }

        User UserWithLogin(string provider, string accessToken) =>
            _users.Values.FirstOrDefault(u => u.Logins.TryGetValue(provider, out var token) && token == accessToken);

        IResult Issue(string userId)
        {
            var result = new LoginResult { AccessToken = RandomId(32), RefreshToken = RandomId(32), UserId = userId };
            _accessTokens[result.AccessToken] = userId;
            _refreshTokens[result.RefreshToken] = userId;
            return Json(result);
        }

        static UserData UserData(User user) => new UserData
        {
            UserId = user.Id,
            UserName = user.Name,
            IsGoogleLinked = user.Logins.ContainsKey("Google"),
            IsFacebookLinked = user.Logins.ContainsKey("Facebook"),
            IsAppleLinked = user.Logins.ContainsKey("Apple")
        };

        // ---- Matches

        public IResult PutMatch(string userId, string matchId, MatchData data)
        {
            if (!_matches.TryGetValue(matchId, out var match))
            {
                _matches[matchId] = match = new MatchEntry();
            }
            data.MatchId = matchId;
            match.Data = data;
            match.OwnerId = userId ?? match.OwnerId;
            return Results.Ok();
        }

        /// <summary>
        /// Sets the MatchData fields the body names; other keys are ignored.
        /// </summary>
        public IResult PatchMatch(string matchId, string body)
        {
            if (!_matches.TryGetValue(matchId, out var match))
            {
                return Results.NotFound();
            }
            var asText = new JsonSerializerSettings { DateParseHandling = DateParseHandling.None };
            var current = JsonConvert.DeserializeObject<JObject>(JsonConvert.SerializeObject(match.Data), asText);
            var changes = JsonConvert.DeserializeObject<JObject>(body, asText);
            foreach (var change in changes.Properties())
            {
                var field = current.Property(change.Name, StringComparison.OrdinalIgnoreCase);
                if (field != null && field.Name != nameof(MatchData.MatchId))
                {
                    field.Value = change.Value;
                }
            }
            match.Data = current.ToObject<MatchData>();
            return Results.Ok();
        }

        public IResult UpdateScore(MatchUpdateData update)
        {
            if (update.MatchId == null || !_matches.TryGetValue(update.MatchId, out var match))
            {
                return Results.NotFound();
            }
            match.Data.Score = update.Score;
            match.State = update.MatchState;
            match.Data.ModifiedTime = update.ModifiedTime ?? match.Data.ModifiedTime;
            match.Data.StartTime = update.StartTime ?? match.Data.StartTime;
            match.DurationSec = update.MatchDurationSec ?? match.DurationSec;
            if (update.Activity != null)
            {
                // An undo re-sends an older index: everything from it on is replaced.
                match.Activity.RemoveAll(a => a.Index >= update.Activity.Index);
                match.Activity.Add(update.Activity);
            }
            return Results.Ok();
        }

        public IResult History(string userId, DateTime earlierThan, int count, string player1Id, string player2Id, bool excludeStats)
        {
            var matches = _matches.Values
                .Where(m => m.OwnerId == userId || m.LinkedUsers.Contains(userId))
                .Where(m => Names(m, player1Id) && Names(m, player2Id));
            return Json(Page(matches, earlierThan, count, userId, excludeStats));
        }

        public IResult DeleteMatch(string userId, string matchId)
        {
            if (!_matches.TryGetValue(matchId, out var match))
            {
                return Results.NotFound();
            }
            if (match.OwnerId != userId)
            {
                return Error(400, "match", "Only the owner can delete the match");
            }
            _matches.Remove(matchId);
            return Results.Ok();
        }

        public IResult Activity(string matchId) =>
            _matches.TryGetValue(matchId, out var match) ? Json(match.Activity.OrderBy(a => a.Index)) : Results.NotFound();

        public IResult MatchDetails(string userId, string matchId) =>
            _matches.TryGetValue(matchId, out var match) ? Json(Details(match, userId, true)) : Results.NotFound();

        public IResult FullState(string matchId)
        {
            if (!_matches.TryGetValue(matchId, out var match))
            {
                return Results.NotFound();
            }
            var data = match.Data;
            return Json(new MatchFullState
            {
                MatchId = data.MatchId,
                Player1Name = data.Player1Name,
                Player1Id = data.Player1Id,
                Team1 = data.Team1,
                Player2Name = data.Player2Name,
                Player2Id = data.Player2Id,
                Team2 = data.Team2,
                IsDoubles = data.IsDoubles,
                StartTime = data.StartTime,
                CreatedTime = data.CreatedTime,
                MatchDurationSec = match.DurationSec,
                Score = data.Score ?? new MatchScore(),
                LastActivityIndex = match.Activity.Count == 0 ? -1 : match.Activity.Max(a => a.Index),
                Rules = data.Rules,
                TournamentId = data.TournamentId,
                CourtId = data.CourtId,
                State = match.State,
                MatchType = data.MatchType,
                TournamentName = data.TournamentName,
                LocationName = data.LocationName,
                Surface = data.Surface
            });
        }

        public IResult LinkMatch(string userId, string matchId, bool linked)
        {
            if (!_matches.TryGetValue(matchId, out var match))
            {
                return Results.NotFound();
            }
            if (linked)
            {
                match.LinkedUsers.Add(userId);
            }
            else
            {
                match.LinkedUsers.Remove(userId);
            }
            return Results.Ok();
        }

        /// <summary>
        /// Matches played before earlierThan (local clock time), newest first, count of them.
        /// </summary>
        List<MatchDetails> Page(IEnumerable<MatchEntry> matches, DateTime earlierThan, int count, string userId, bool excludeStats) =>
            matches
                .Where(m => Played(m).LocalDateTime < earlierThan)
                .OrderByDescending(Played)
                .Take(count)
                .Select(m => Details(m, userId, !excludeStats))
                .ToList();

        static MatchDetails Details(MatchEntry match, string userId, bool withStatistics)
        {
            var data = match.Data;
            return new MatchDetails
            {
                MatchId = data.MatchId,
                Player1Name = data.Player1Name,
                Player1Id = data.Player1Id,
                Team1 = data.Team1,
                Player2Name = data.Player2Name,
                Player2Id = data.Player2Id,
                Team2 = data.Team2,
                IsDoubles = data.IsDoubles,
                StartTime = data.StartTime,
                CreatedTime = data.CreatedTime,
                ModifiedTime = data.ModifiedTime,
                MatchDurationSec = match.DurationSec,
                Score = data.Score,
                Statistics = withStatistics ? StatisticsCalculator.Calculate(match.Activity) : null,
                LastActivity = match.Activity.OrderBy(a => a.Index).LastOrDefault(),
                IsOwned = userId != null && match.OwnerId == userId,
                IsLinked = userId != null && match.LinkedUsers.Contains(userId),
                Upgraded = data.Upgraded,
                MatchType = data.MatchType,
                TournamentName = data.TournamentName,
                LocationName = data.LocationName,
                Surface = data.Surface
            };
        }

        static DateTimeOffset Played(MatchEntry match) => match.Data.StartTime ?? match.Data.CreatedTime;

        /// <summary>
        /// Player ids and names on either side, team members included.
        /// </summary>
        static IEnumerable<(string Id, string Name)> Sides(MatchEntry match)
        {
            var data = match.Data;
            var all = new[]
            {
                (data.Player1Id, data.Player1Name), (data.Player2Id, data.Player2Name),
                (data.Team1?.PlayerAId, data.Team1?.PlayerAName), (data.Team1?.PlayerBId, data.Team1?.PlayerBName),
                (data.Team2?.PlayerAId, data.Team2?.PlayerAName), (data.Team2?.PlayerBId, data.Team2?.PlayerBName)
            };
            return all.Where(s => !string.IsNullOrEmpty(s.Item1));
        }

        static bool Names(MatchEntry match, string playerId) => playerId == null || Sides(match).Any(s => s.Id == playerId);

        // ---- Players

        public IResult Players(string userId, string sortBy, bool sortAsc, int maxCount, bool enterScoreOnly, string nameFilter,
            string tournamentId, bool favoritesOnly, bool claimedOnly, string continuationToken)
        {
            IEnumerable<PlayerData> players;
            if (tournamentId != null)
            {
                players = _matches.Values
                    .Where(m => m.Data.TournamentId == tournamentId)
                    .SelectMany(Sides)
                    .GroupBy(s => s.Id)
                    .Select(g => _players.TryGetValue(g.Key, out var player)
                        ? PlayerData(userId, player)
                        : new PlayerData { PlayerId = g.Key, Name = g.First().Name, LastPlayedTime = LastPlayed(g.Key) });
            }
            else
            {
                players = _players.Values.Where(p => IsVisible(userId, p)).Select(p => PlayerData(userId, p));
            }
            players = players
                .Where(p => !enterScoreOnly || p.CanEnterScore)
                .Where(p => nameFilter == null || (p.Name ?? "").Contains(nameFilter, StringComparison.OrdinalIgnoreCase))
                .Where(p => !favoritesOnly || p.IsFavorite)
                .Where(p => !claimedOnly || Relationship(userId, p.PlayerId) != ClaimedRelationship.None);

            var sorted = sortBy == "LastMatchPlayed"
                ? (sortAsc ? players.OrderBy(p => p.LastPlayedTime) : players.OrderByDescending(p => p.LastPlayedTime))
                : (sortAsc ? players.OrderBy(p => p.Name, StringComparer.OrdinalIgnoreCase) : players.OrderByDescending(p => p.Name, StringComparer.OrdinalIgnoreCase));
            var list = sorted.ThenBy(p => p.PlayerId).ToList();

            var offset = FromToken(continuationToken);
            return Json(new PlayersListResponse
            {
                Players = list.Skip(offset).Take(maxCount).ToList(),
                ContinuationToken = offset + maxCount < list.Count ? ToToken(offset + maxCount) : null
            });
        }

        public IResult PlayerDetails(string userId, string playerId) =>
            _players.TryGetValue(playerId, out var player) ? Json(Details(userId, player)) : Results.NotFound();

        public IResult SelfPlayer(string userId)
        {
            var self = _players.Values.FirstOrDefault(p => Relationship(userId, p.Id) == ClaimedRelationship.Self);
            return self != null ? Json(Details(userId, self)) : Results.NotFound();
        }

        /// <summary>
        /// Creates the player for the caller, or updates it when the caller owns it; favourite and
        /// relationship are the caller's own and are set when given.
        /// </summary>
        public IResult PutPlayer(string userId, string playerId, PlayerUpdateData update)
        {
            if (update.Relationship == ClaimedRelationship.Self && OtherSelf(userId, playerId))
            {
                return Error(409, ErrorCodes.SelfPlayerExists, "Another player is already claimed as self");
            }
            if (!_players.TryGetValue(playerId, out var player))
            {
                _players[playerId] = player = new PlayerEntry { Id = playerId, OwnerId = userId };
            }
            if (player.OwnerId == userId)
            {
                player.Name = update.Name;
                player.RightHanded = update.RightHanded;
                player.TwoHandedBackhand = update.TwoHandedBackhand;
                player.Notes = update.Notes;
            }
            if (update.IsFavorite.HasValue)
            {
                SetFlag(_favorites, userId, playerId, update.IsFavorite.Value);
            }
            if (update.Relationship.HasValue)
            {
                SetRelationship(userId, playerId, update.Relationship.Value);
            }
            return Results.Ok();
        }

        public IResult SetFavorite(string userId, string playerId, bool on) =>
            _players.ContainsKey(playerId) ? SetFlag(_favorites, userId, playerId, on) : Results.NotFound();

        public IResult SetNotifications(string userId, string playerId, bool on) =>
            _players.ContainsKey(playerId) ? SetFlag(_notifications, userId, playerId, on) : Results.NotFound();

        public IResult SetClaimed(string userId, string playerId, ClaimedRelationship relationship)
        {
            if (!_players.ContainsKey(playerId))
            {
                return Results.NotFound();
            }
            if (relationship == ClaimedRelationship.Self && OtherSelf(userId, playerId))
            {
                return Error(409, ErrorCodes.SelfPlayerExists, "Another player is already claimed as self");
            }
            SetRelationship(userId, playerId, relationship);
            return Results.Ok();
        }

        /// <summary>
        /// Moves matches, per-user flags and links from one player to the other, then deletes the first.
        /// </summary>
        public IResult Merge(MergePlayersData merge)
        {
            string from = merge.FromPlayerId, to = merge.ToPlayerId;
            if (!_players.ContainsKey(from) || !_players.ContainsKey(to))
            {
                return Results.NotFound();
            }
            foreach (var data in _matches.Values.Select(m => m.Data))
            {
                if (data.Player1Id == from) data.Player1Id = to;
                if (data.Player2Id == from) data.Player2Id = to;
                foreach (var team in new[] { data.Team1, data.Team2 }.Where(t => t != null))
                {
                    if (team.PlayerAId == from) team.PlayerAId = to;
                    if (team.PlayerBId == from) team.PlayerBId = to;
                }
            }
            foreach (var flags in new[] { _favorites, _notifications })
            {
                foreach (var (user, _) in flags.Where(f => f.Item2 == from).ToList())
                {
                    flags.Remove((user, from));
                    flags.Add((user, to));
                }
            }
            foreach (var ((user, _), relationship) in _relationships.Where(r => r.Key.Item2 == from).ToList())
            {
                _relationships.Remove((user, from));
                _relationships.TryAdd((user, to), relationship);
            }
            foreach (var link in _links.Values.Where(l => l.PlayerId == from))
            {
                link.PlayerId = to;
            }
            _players.Remove(from);
            return Results.Ok();
        }

        public IResult DeletePlayer(string playerId)
        {
            if (!_players.ContainsKey(playerId))
            {
                return Results.NotFound();
            }
            if (_matches.Values.Any(m => Names(m, playerId)))
            {
                return Error(400, ErrorCodes.PlayerHasMatches, "The player has matches");
            }
            _players.Remove(playerId);
            _favorites.RemoveWhere(f => f.Item2 == playerId);
            _notifications.RemoveWhere(f => f.Item2 == playerId);
            foreach (var key in _relationships.Keys.Where(k => k.Item2 == playerId).ToList())
            {
                _relationships.Remove(key);
            }
            foreach (var link in _links.Values.Where(l => l.PlayerId == playerId).ToList())
            {
                _links.Remove(link.Id);
            }
            return Results.Ok();
        }

        /// <summary>
        /// Wins of each over finished matches between the two, on whichever side each played.
        /// </summary>
        public IResult HeadToHead(string player1Id, string player2Id)
        {
            if (player1Id == null || player2Id == null || !_players.TryGetValue(player1Id, out var player1) || !_players.TryGetValue(player2Id, out var player2))
            {
                return Results.NotFound();
            }
            var result = new HeadToHeadData { Player1Name = player1.Name, Player2Name = player2.Name };
            foreach (var data in _matches.Values.Select(m => m.Data))
            {
                var winner = data.Score?.Winner ?? Winner.None;
                var between = (data.Player1Id == player1Id && data.Player2Id == player2Id) || (data.Player1Id == player2Id && data.Player2Id == player1Id);
                if (!between || winner == Winner.None)
                {
                    continue;
                }
                var winnerId = winner == Winner.Player1 ? data.Player1Id : data.Player2Id;
                if (winnerId == player1Id) result.Player1Wins++; else result.Player2Wins++;
            }
            return Json(result);
        }

        bool IsVisible(string userId, PlayerEntry player) =>
            player.OwnerId == userId || _links.Values.Any(l => l.PlayerId == player.Id && l.LinkedUserId == userId);

        bool CanEnterScore(string userId, PlayerEntry player) =>
            player.OwnerId == userId || _links.Values.Any(l => l.PlayerId == player.Id && l.LinkedUserId == userId && l.AllowEnterScore);

        DateTimeOffset LastPlayed(string playerId) =>
            _matches.Values.Where(m => Names(m, playerId)).Select(Played).DefaultIfEmpty(DateTimeOffset.MinValue).Max();

        ClaimedRelationship Relationship(string userId, string playerId) =>
            _relationships.TryGetValue((userId, playerId), out var relationship) ? relationship : ClaimedRelationship.None;

        bool OtherSelf(string userId, string playerId) =>
            _players.Keys.Any(id => id != playerId && Relationship(userId, id) == ClaimedRelationship.Self);

        void SetRelationship(string userId, string playerId, ClaimedRelationship relationship)
        {
            if (relationship == ClaimedRelationship.None)
            {
                _relationships.Remove((userId, playerId));
            }
            else
            {
                _relationships[(userId, playerId)] = relationship;
            }
        }

        static IResult SetFlag(HashSet<(string, string)> flags, string userId, string playerId, bool on)
        {
            if (on)
            {
                flags.Add((userId, playerId));
            }
            else
            {
                flags.Remove((userId, playerId));
            }
            return Results.Ok();
        }

        PlayerData PlayerData(string userId, PlayerEntry player) => new PlayerData
        {
            PlayerId = player.Id,
            Name = player.Name,
            IsFavorite = _favorites.Contains((userId, player.Id)),
            LastPlayedTime = LastPlayed(player.Id),
            CanEdit = player.OwnerId == userId,
            CanEnterScore = CanEnterScore(userId, player),
            IsOwner = player.OwnerId == userId
        };

        PlayerDetails Details(string userId, PlayerEntry player) => new PlayerDetails
        {
            PlayerId = player.Id,
            Name = player.Name,
            IsFavorite = _favorites.Contains((userId, player.Id)),
            NotificationsOn = _notifications.Contains((userId, player.Id)),
            LastPlayedTime = LastPlayed(player.Id),
            CanEdit = player.OwnerId == userId,
            CanEnterScore = CanEnterScore(userId, player),
            Relationship = Relationship(userId, player.Id),
            RightHanded = player.RightHanded,
            TwoHandedBackhand = player.TwoHandedBackhand,
            Notes = player.Notes
        };

        // ---- Invites and links

        public IResult CreateInvite(string userId, PlayerInviteRequest request)
        {
            if (request.PlayerId == null || !_players.ContainsKey(request.PlayerId))
            {
                return Results.NotFound();
            }
            var link = new LinkEntry
            {
                Id = RandomId(12),
                PlayerId = request.PlayerId,
                CreatedUserId = userId,
                CreatedUtc = DateTime.UtcNow,
                AllowEnterScore = request.AllowEnterScore
            };
            _links[link.Id] = link;
            return Json(new PlayerInviteResponse { Id = link.Id });
        }

        public IResult GetInvite(string linkId) =>
            _links.TryGetValue(linkId, out var link) ? Json(LinkData(link)) : Results.NotFound();

        public IResult AcceptInvite(string userId, PlayerAcceptInviteRequest request)
        {
            if (request.Id == null || !_links.TryGetValue(request.Id, out var link))
            {
                return Results.NotFound();
            }
            if (link.LinkedUserId != null && link.LinkedUserId != userId)
            {
                return Error(409, "link", "The invite was accepted by another user");
            }
            link.LinkedUserId = userId;
            link.AcceptedUtc ??= DateTime.UtcNow;
            SetFlag(_notifications, userId, link.PlayerId, request.NotificationsOn);
            return Results.Ok();
        }

        public IResult TransferLink(PlayerTransferRequest request)
        {
            if (request.PlayerLinkId == null || request.PlayerId == null ||
                !_links.TryGetValue(request.PlayerLinkId, out var link) || !_players.ContainsKey(request.PlayerId))
            {
                return Results.NotFound();
            }
            link.PlayerId = request.PlayerId;
            return Results.Ok();
        }

        public IResult Links(string playerId) =>
            _players.ContainsKey(playerId)
                ? Json(_links.Values.Where(l => l.PlayerId == playerId).OrderBy(l => l.CreatedUtc).Select(LinkData))
                : Results.NotFound();

        public IResult GetLink(string playerId, string linkId) =>
            PlayerLink(playerId, linkId) is LinkEntry link ? Json(LinkData(link)) : Results.NotFound();

        public IResult DeleteLink(string playerId, string linkId)
        {
            if (PlayerLink(playerId, linkId) is not LinkEntry link)
            {
                return Results.NotFound();
            }
            _links.Remove(link.Id);
            return Results.Ok();
        }

        public IResult UpdateLink(string playerId, string linkId, PlayerLinkUpdateData update)
        {
            if (PlayerLink(playerId, linkId) is not LinkEntry link)
            {
                return Results.NotFound();
            }
            link.AllowEnterScore = update.AllowEnterScore;
            return Results.Ok();
        }

        LinkEntry PlayerLink(string playerId, string linkId) =>
            _links.TryGetValue(linkId, out var link) && link.PlayerId == playerId ? link : null;

        PlayerLinkData LinkData(LinkEntry link) => new PlayerLinkData
        {
            Id = link.Id,
            PlayerId = link.PlayerId,
            PlayerName = _players.TryGetValue(link.PlayerId, out var player) ? player.Name : null,
            CreatedUserName = UserName(link.CreatedUserId),
            LinkedUserId = link.LinkedUserId,
            LinkedUserName = UserName(link.LinkedUserId),
            CreatedUtc = link.CreatedUtc,
            AcceptedUtc = link.AcceptedUtc,
            AllowEnterScore = link.AllowEnterScore
        };

        string UserName(string userId) => userId != null && _users.TryGetValue(userId, out var user) ? user.Name : null;

        // ---- Tournaments and logs

        public IResult PutTournament(string userId, string tournamentId, TournamentUpdateData data)
        {
            if (!_tournaments.TryGetValue(tournamentId, out var tournament))
            {
                _tournaments[tournamentId] = tournament = new TournamentEntry { Id = tournamentId, Code = NewCode() };
            }
            tournament.OwnerId ??= userId;
            tournament.Data = data;
            return Json(new TournamentUpdateResponse { Code = tournament.Code });
        }

        public IResult Tournaments(string userId, int count, string continuationToken)
        {
            var list = _tournaments.Values
                .Where(t => t.OwnerId == userId)
                .OrderByDescending(t => t.Data.StartDate).ThenBy(t => t.Id)
                .Select(t => new TournamentListItemData { TournamentId = t.Id, Name = t.Data.Name, StartDate = t.Data.StartDate })
                .ToList();
            var offset = FromToken(continuationToken);
            return Json(new TournamentListResponse
            {
                Tournaments = list.Skip(offset).Take(count).ToList(),
                ContinuationToken = offset + count < list.Count ? ToToken(offset + count) : null
            });
        }

        /// <summary>
        /// The tournament with each court joined to the match last active on it.
        /// </summary>
        public IResult Tournament(string tournamentId, bool includeCode)
        {
            if (!_tournaments.TryGetValue(tournamentId, out var tournament))
            {
                return Results.NotFound();
            }
            var data = tournament.Data;
            var result = new TournamentReadData
            {
                TournamentId = tournament.Id,
                Name = data.Name,
                Location = data.Location,
                StartDate = data.StartDate,
                CreatedTime = data.CreatedTime,
                SortTime = data.StartDate,
                Code = includeCode ? tournament.Code : null,
                IsUltimate = data.IsUltimate
            };
            foreach (var court in data.Courts)
            {
                var match = _matches.Values
                    .Where(m => m.Data.TournamentId == tournamentId && m.Data.CourtId == court.CourtId)
                    .OrderByDescending(m => m.Data.ModifiedTime).ThenByDescending(m => m.Data.CreatedTime)
                    .FirstOrDefault()?.Data;
                result.Courts.Add(new TournamentCourtReadData
                {
                    CourtId = court.CourtId,
                    Name = court.Name,
                    MatchId = match?.MatchId,
                    Player1Name = match?.Player1Name,
                    Player2Name = match?.Player2Name,
                    Score = match?.Score
                });
            }
            return Json(result);
        }

        public IResult MoveMatch(MoveMatchRequest request)
        {
            if (request.TournamentId == null || !_tournaments.ContainsKey(request.TournamentId))
            {
                return Results.NotFound();
            }
            if (request.MatchId == null || !_matches.TryGetValue(request.MatchId, out var match) ||
                match.Data.TournamentId != request.TournamentId || match.Data.CourtId != request.FromCourtId)
            {
                return Error(400, "match", "The match is not on that court");
            }
            match.Data.CourtId = request.ToCourtId;
            return Results.Ok();
        }

        public IResult TournamentHistory(string userId, string tournamentId, DateTime earlierThan, int count, bool excludeStats) =>
            Json(Page(_matches.Values.Where(m => m.Data.TournamentId == tournamentId), earlierThan, count, userId, excludeStats));

        public IResult Log(string body)
        {
            _logs.Add(body);
            return Results.Ok();
        }

        string NewCode()
        {
            const string letters = "ABCDEFGHJKLMNPQRSTUVWXYZ23456789";
            string code;
            do
            {
                code = new string(Enumerable.Range(0, 6).Select(_ => letters[RandomNumberGenerator.GetInt32(letters.Length)]).ToArray());
            }
            while (_tournaments.Values.Any(t => t.Code == code));
            return code;
        }

        // ---- Helpers

        static IResult Json(object value) => Results.Content(JsonConvert.SerializeObject(value), "application/json");

        /// <summary>
        /// An error body is a JSON object of strings, as the client reads it.
        /// </summary>
        static IResult Error(int status, string code, string message) =>
            Results.Content(JsonConvert.SerializeObject(new Dictionary<string, string> { [code] = message }), "application/json", null, status);

        static string RandomId(int bytes) => WebEncoders.Base64UrlEncode(RandomNumberGenerator.GetBytes(bytes));

        static string ToToken(int offset) => WebEncoders.Base64UrlEncode(Encoding.UTF8.GetBytes("offset:" + offset));

        static int FromToken(string token) =>
            token == null ? 0 : int.Parse(Encoding.UTF8.GetString(WebEncoders.Base64UrlDecode(token)).Substring("offset:".Length));
    }

    public class User
    {
        public string Id;
        public string Name;
        // Provider name -> provider access token.
        public Dictionary<string, string> Logins = new();
    }

    public class MatchEntry
    {
        public MatchData Data;
        public string OwnerId;
        public int? DurationSec;
        public MatchState State;
        public List<MatchHistoryRecord> Activity = new();
        public HashSet<string> LinkedUsers = new();
    }

    public class PlayerEntry
    {
        public string Id;
        public string OwnerId;
        public string Name;
        public bool? RightHanded;
        public bool? TwoHandedBackhand;
        public string Notes;
    }

    public class LinkEntry
    {
        public string Id;
        public string PlayerId;
        public string CreatedUserId;
        public string LinkedUserId;
        public DateTime CreatedUtc;
        public DateTime? AcceptedUtc;
        public bool AllowEnterScore;
    }

    public class TournamentEntry
    {
        public string Id;
        public string OwnerId;
        public string Code;
        public TournamentUpdateData Data;
    }

    public class LoginRequest
    {
        public string Provider { get; set; }
        public string AccessToken { get; set; }
        public string Name { get; set; }
    }

    public class RefreshRequest
    {
        public string RefreshToken { get; set; }
    }

    public class LoginResult
    {
        public string AccessToken { get; set; }
        public string RefreshToken { get; set; }
        public string UserId { get; set; }
    }
}
