/*
 * Two match kinds numbered from 1, so default(MatchType), which is 0, names neither.
 */
namespace TennisUmpire.Client.Shared.Services
{
    public enum MatchType
    {
        Individual = 1,
        Tournament = 2
    }
}
