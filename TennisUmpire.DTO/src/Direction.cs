namespace TennisUmpire.DTO
{
    /* Anchored at the player */
    public enum Direction // Unknown needed
    {
        Unknown,
        Cross,
        DownTheLine,
        InsideOut,
        InsideIn
    }
}
