/*
 * Create, read, update and delete for MatchRulesModel by integer id. InsertMatchRulesAsync returns
 * an int, and GetMatchRulesAsync has a list overload and a by-id overload.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace TennisUmpire.Client.Shared.Services
{
    public interface IMatchRulesService
    {
        Task<IList<MatchRulesModel>> GetMatchRulesAsync(bool customOnly);
        Task UpdateMatchRulesAsync(MatchRulesModel rules);
        Task<int> InsertMatchRulesAsync(MatchRulesModel rules);
        Task<MatchRulesModel> GetMatchRulesAsync(int ruleId);
        Task DeleteMatchRulesAsync(int ruleId);
    }
}
