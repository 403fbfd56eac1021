/*
 * Two stroke sides; RallyValue.AddPoint counts Forehand and treats any other value as Backhand.
 */
namespace TennisUmpire.DTO
{
    public enum Hand
    {
        Forehand,
        Backhand
    }
}
