/*
 * Whether a set is played as games or as a tiebreaker.
 */
namespace TennisUmpire.DTO
{
    public enum SetType
    {
        Games,
        Tiebreaker
    }
}
