/*
 * Kinds of missed shot; Unknown is zero, so it is the default.
 */
namespace TennisUmpire.DTO
{
    public enum MissType // Unknown needed
    {
        Unknown,
        WideLeft,
        WideRight,
        Long,
        InNet,
        Wide
    }
}
