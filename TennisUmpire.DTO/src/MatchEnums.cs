/*
 * Groups the match break kinds, match progress states and court surfaces.
 */
namespace TennisUmpire.DTO
{
    public enum MatchBreakType
    {
        /// <summary>
        /// Numbering starts at 2, so the values zero and one have no named member.
        /// </summary>
        BreakBetweenPoints = 2,
        BreakChangeover,
        BreakBetweenSets,
        BreakRest,
        BreakTimeout
    };


    public enum MatchStatus
    {
        NotStarted,
        Playing,
        Break,
        Completed,
        ResultEntered,
    }

    public enum MatchSurface
    {
        Hard,
        Clay,
        Grass,
        Indoor
    }
}
