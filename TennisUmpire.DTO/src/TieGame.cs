/*
 * Options for a tie game: None, Tiebreaker, Game or GameByTwo.
 */
namespace TennisUmpire.DTO
{
    public enum TieGame
    {
        None,
        Tiebreaker,
        Game,
        GameByTwo
    }
}
