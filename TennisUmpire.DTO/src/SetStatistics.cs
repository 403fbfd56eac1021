/*
 * Pairs per-player statistics for one set, each starting as a new instance.
 */
namespace TennisUmpire.DTO
{
    public class SetStatistics
    {
        public PlayerStatistics Player1Statistics = new PlayerStatistics();

        public PlayerStatistics Player2Statistics = new PlayerStatistics();
    }
}
