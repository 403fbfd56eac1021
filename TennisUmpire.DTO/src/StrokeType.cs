/*
 * Stroke categories for a shot, including serve and return, with Unknown as the default.
 */
namespace TennisUmpire.DTO
{
    public enum StrokeType
    {
        Unknown,
        Groundstroke,
        Volley,
        Approach,
        Passing,
        Lob,
        Overhead,
        Drop,
        Serve,
        Return
    }
}
