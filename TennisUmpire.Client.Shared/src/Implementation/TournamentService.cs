/*
 * Maps tournament models to the API's DTOs and back, passing every call through IApiClient.
 * Creating a tournament also asks IUpgradeService for the user's upgrade level to set the ultimate
 * flag. Listing is paged: the continuation token from the server is handed back so the caller can
 * request the next page. Nothing is cached here, so every method makes a fresh API request.
 */
using System;
using System.Threading.Tasks;
using TennisUmpire.Client.Shared.DataAccess;
using TennisUmpire.Client.Shared.Services;
using TennisUmpire.Scoring;
using DTO = TennisUmpire.DTO;

namespace TennisUmpire.Client.Shared.Implementation
{
    public class TournamentService : ITournamentsService
    {
        private readonly IApiClient _apiClient;
        private readonly IUpgradeService _upgradeService;

        public TournamentService(IApiClient apiClient, IUpgradeService upgradeService)
        {
            _apiClient = apiClient;
            _upgradeService = upgradeService;
        }

        public async Task<string> CreateTournamentAsync(TournamentUpdateModel tournament)
        {
            var data = new DTO.TournamentUpdateData
            {
                Name = tournament.Name,
                Location = tournament.Location,
                StartDate = tournament.StartDate,
                CreatedTime = tournament.CreatedTime,
            };

            UpgradeLevel upgradeLevel = await _upgradeService.GetUpgradeLevelAsync(false);
            // Only the TournamentAdminUltimate level marks the tournament as ultimate, and every
            // other level sends false.
            data.IsUltimate = upgradeLevel == UpgradeLevel.TournamentAdminUltimate;

            // Each court is sent with only its id and name. A null Courts collection throws before
            // any request is made.
            foreach (var court in tournament.Courts)
            {
                data.Courts.Add(new DTO.TournamentCourtUpdateData()
                {
                    CourtId = court.CourtId,
                    Name = court.Name,
                });
            }

            // The tournament is PUT under the id the caller supplies, and only the Code field of
            // the response is returned.
            var response = await _apiClient.PutTournamentAsync(tournament.Id, data);
            return response.Code;
        }

        public async Task<PagedResponse<TournamentListItemModel>> GetTournamentsAsync(int count, string continuationToken)
        {
            // count and continuationToken go to the server unchanged. The token returned here has
            // to be passed back to fetch the next page.
            DTO.TournamentListResponse tournamentListResponse = await _apiClient.GetTournaments(count, continuationToken);

            // Records starts empty, so a page with no tournaments yields an empty list, not null.
            PagedResponse<TournamentListItemModel> result = new PagedResponse<TournamentListItemModel>
            {
                Records = new System.Collections.Generic.List<TournamentListItemModel>(),
                ContinuationToken = tournamentListResponse.ContinuationToken
            };

            foreach (var item in tournamentListResponse.Tournaments)
            {
                TournamentListItemModel listItem = new TournamentListItemModel
                {
                    Id = item.TournamentId,
                    Name = item.Name,
                    StartDate = item.StartDate,
                };

                result.Records.Add(listItem);
            }

            return result;
        }

        public async Task<TournamentReadModel> GetTournamentAsync(string tournamentId)
        {
            DTO.TournamentReadData readData = await _apiClient.GetTournament(tournamentId);
            // The read model also carries the server's SortTime and Code, which the create path
            // never sends.
            TournamentReadModel tournamentModel = new TournamentReadModel
            {
                Id = readData.TournamentId,
                Name = readData.Name,
                Location = readData.Location,
                StartDate = readData.StartDate,
                SortTime = readData.SortTime,
                Code = readData.Code,
                IsUltimate = readData.IsUltimate,
            };

            // Each court brings along the match currently on it, with the player names and score
            // as the server reports them.
            foreach (var court in readData.Courts)
            {
                TournamentCourtReadModel courtReadModel = new TournamentCourtReadModel
                {
                    CourtId = court.CourtId,
                    MatchId = court.MatchId,
                    Name = court.Name,
                    Player1Name = court.Player1Name,
                    Player2Name = court.Player2Name,
                    Score = court.Score,
                };

                tournamentModel.Courts.Add(courtReadModel);
            }

            return tournamentModel;
        }

        /// <summary>
        /// Only wraps the four ids in a request. There are no local checks, so the server decides
        /// whether the move is valid.
        /// </summary>
        public async Task MoveMatch(string tournamentId, string fromCourtId, string toCourtId, string matchId)
        {
            DTO.MoveMatchRequest data = new DTO.MoveMatchRequest()
            {
                TournamentId = tournamentId,
                FromCourtId = fromCourtId,
                ToCourtId = toCourtId,
                MatchId = matchId,
            };

            await _apiClient.MoveTournamentMatch(data);
        }
    }
}
