/*
 * Depth zone of a shot, from net back to baseline, with Unknown as default.
 */
namespace TennisUmpire.DTO
{
    public enum ShotZone
    {
        Unknown,    // Needed
        Net,        // 1
        Middle,     // 2
        Baseline    // 3
    }
}
