/*
 * Identifies one of two players; Player1 is the zero default.
 */
namespace TennisUmpire.DTO
{
    public enum Player
    {
        Player1,
        Player2
    }
}
