namespace TennisUmpire.Client.Shared.Services
{
    /// <summary>
    /// Upgrade level.
    /// Needs to be in order as we use this for comparisons.
    /// </summary>
    public enum UpgradeLevel
    {
        None = 0,
        Individual = 1,
        ChairUmpire = 2,
        TournamentAdmin = 3,
        TournamentAdminUltimate = 4,
    }
}
