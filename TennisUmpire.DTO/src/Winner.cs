/*
 * Match winner, with None as the zero default.
 */
namespace TennisUmpire.DTO
{
    public enum Winner
    {
        None,
        Player1,
        Player2
    }
}
