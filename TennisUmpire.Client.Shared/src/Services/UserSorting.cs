/*
 * Player list sort keys and filters, with Name and All as the zero defaults.
 */
namespace TennisUmpire.Client.Shared.Services
{
    public enum PlayerSorting
    {
        Name = 0,
        LastMatchPlayed = 1,
    }

    public enum PlayerFilter
    {
        All = 0,
        Favorites = 1,
        Claimed = 2,
    }
}
