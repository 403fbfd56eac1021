/*
 * Maps every inherited column to a separate SQLite table, "LastMatchHistory2".
 */
using SQLite;

namespace TennisUmpire.Client.Shared.DataAccess.DataModel
{
    [Table("LastMatchHistory2")]
    public class LastMatchHistoryEntity2 : BaseLastMatchHistoryEntity
    {
    }
}
