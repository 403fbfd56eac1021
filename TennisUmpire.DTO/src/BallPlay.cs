/*
 * Marks a shot as ordinary rally play, a serve, or a return of serve.
 */
namespace TennisUmpire.DTO
{
    public enum BallPlay
    {
        Play,
        Serve,
        ReturnServe
    }
}
