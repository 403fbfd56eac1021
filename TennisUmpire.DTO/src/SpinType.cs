/*
 * Spin put on a shot, with Unknown as the zero default.
 */
namespace TennisUmpire.DTO
{
    public enum SpinType
    {
        Unknown,
        Top,
        Slice,
        Flat
    }
}
