/*
 * Request kinds are numbered from 1, so the default value 0 names no member.
 */
namespace TennisUmpire.Client.Shared.Implementation
{
    public enum PendingRequestType
    {
        CreateMatch = 1,
        UpdateScore = 2,
    }
}
