/*
 * Point statistic facts; ForcedError is pinned to 7, so value 6 has no name.
 */
namespace TennisUmpire.DTO
{
    public enum PointStatFact
    {
        Winner,
        UnforcedError,
        Ace,
        DoubleFault,
        FirstServeFail,
        NetPlay,
        ForcedError = 7,
        PointWon,
    };
}
