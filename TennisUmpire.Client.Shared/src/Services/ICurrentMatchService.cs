/*
 * Drives the single match being scored. It starts, resumes or reloads a match, records points,
 * games and retirement, supports undo and runs the match timer. HasMatch, MatchId and the player
 * names describe the current match, CanUndo pairs with Undo, and GetRules and ChangeRules read and
 * replace its rules.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using TennisUmpire.DTO;
using System;
using TennisUmpire.Client.Shared.DataAccess;

namespace TennisUmpire.Client.Shared.Services
{
    public interface ICurrentMatchService
    {
        string Player1Name { get; }
        string Player2Name { get; }
        DateTimeOffset? StartTime { get; }

        Task StartNewMatchAsync(string player1Id, string player1Name, string player2Id, string player2Name, MatchRules matchRule, string tournamentId, string courtId, bool isUltimate, DoublesInfo doublesInfo);
        Task ResumeMatchAsync(string matchId, string tournamentId, bool isUltimate);
        Task<bool> LoadLastMatchAsync();

        MatchScore GetCurrentScore();
        /// <summary>
        /// Because of params, callers can pass any number of point stat records, including none,
        /// and rallyLength is nullable for points recorded without a count.
        /// </summary>
        Task PointWon(Player player, int? rallyLength, params PointStatRecord[] pointStatsRecords);
        IList<StateMatchHistoryRecord> GetHistory();

        void SetServingPlayer(Player player);
        void SwitchPlayers();

        Task GameWon(Player player);

        Task Retire(Player player, string reason);

        bool HasMatch { get; }

        bool IsUltimate { get; }

        Task Undo();

        bool CanUndo { get; }

        string MatchId { get; }

        Task StartOrResumePlayingAsync(bool pointStarted);
        Task PausePlayingAsync();

        MatchTimerData GetCurrentTimerData();

        MatchRules GetRules();

        bool ChangeRules(MatchRules rules);

        Task<bool> ChangeChallenges(int delta, Player player);
    }
}
