/*
 * Builds a throwaway database in a temporary file, runs the schema setup on it and reads back the
 * full rules list, presets included, without launching the app; one connection serves both the
 * schema and the rules service.
 */
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using SQLite;
using TennisUmpire.Client.Shared.DataAccess;
using TennisUmpire.Client.Shared.Implementation;
using TennisUmpire.Client.Shared.Services;

namespace TennisUmpire.Tests
{
    static class Presets
    {
        class TempDb : ISQLiteDbConnection
        {
            readonly SQLiteAsyncConnection _connection = new(Path.GetTempFileName());
            public SQLiteAsyncConnection GetAsyncConnection() => _connection;
        }

        public static async Task<IList<MatchRulesModel>> AllAsync()
        {
            var db = new TempDb();
            // Initialization has to run before the read so that the rules table and its presets
            // exist.
            await new DataSchema(db).InitDatabaseAsync();
            return await new MatchRulesService(new MatchRulesDataAccess(db)).GetMatchRulesAsync(false);
        }
    }
}
