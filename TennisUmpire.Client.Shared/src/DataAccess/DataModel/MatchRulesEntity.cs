/*
 * Stores named match rules as text in the MatchRules table.
 */
using SQLite;

namespace TennisUmpire.Client.Shared.DataAccess.DataModel
{
    [Table("MatchRules")]
    public class MatchRulesEntity
    {
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }

        /// <summary>
        /// Unique rejects a second row with an existing Name.
        /// </summary>
        [Unique]
        public string Name { get; set; }

        public string Rules { get; set; }
    }
}
