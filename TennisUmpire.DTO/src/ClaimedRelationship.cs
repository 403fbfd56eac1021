/*
 * Lists the claimed relationship kinds, with None as the zero default value.
 */
namespace TennisUmpire.DTO
{
    public enum ClaimedRelationship
    {
        None,
        Self,
        Parent,
        Coach,
        Other,
        Shared
    }
}
