/*
 * Kinds of score event: a point, a game, or a retirement.
 */
namespace TennisUmpire.DTO
{
    public enum ScoreType
    {
        Point,
        Game,
        Retire
    }
}
