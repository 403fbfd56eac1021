/*
 * Registers the shared client services in the Prism container: the API client, current-match
 * service and match client are singletons, so every resolver shares one instance and its state,
 * while the other five services are registered with Register and get a new instance on each
 * resolve.
 */
using Prism.Ioc;
using TennisUmpire.Client.Shared.Implementation;
using TennisUmpire.Client.Shared.Services;

namespace TennisUmpire.Client.Shared
{
    public static class ClientBootstrapper
    {
        public static void Run(IContainerRegistry containerRegistry)
        {
            containerRegistry.RegisterSingleton<IApiClient, ApiClient>();
            containerRegistry.RegisterSingleton<ICurrentMatchService, CurrentMatchService>();
            containerRegistry.Register<IMatchRulesService, MatchRulesService>();
            containerRegistry.RegisterSingleton<IMatchClient, MatchClient>();
            containerRegistry.Register<IPlayersService, PlayersService>();
            containerRegistry.Register<IMatchHistoryService, MatchHistoryService>();
            containerRegistry.Register<IPendingRequestService, PendingRequestService>();
            containerRegistry.Register<ITournamentsService, TournamentService>();
        }
    }
}
