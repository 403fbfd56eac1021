/*
 * Stores named sets of match rules in the MatchRules table, each row holding an Id, a Name and the
 * MatchRules object as JSON, and converts them to and from MatchRulesData. Writes run inside
 * DataAccessHelper.RetryExecuteAsync; reads call the async connection directly. SQLite failures
 * are translated: a constraint violation on insert becomes DuplicateMatchRulesException, and a
 * missing row on read or delete becomes NotFoundException, so callers never need to catch SQLite
 * types.
 */
using Newtonsoft.Json;
using SQLite;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using TennisUmpire.Client.Shared.DataAccess.DataModel;
using TennisUmpire.DTO;

namespace TennisUmpire.Client.Shared.DataAccess
{
    /// <summary>
    /// Thrown by InsertMatchRulesAsync when the insert breaks any SQLite constraint; the message
    /// includes the rules name.
    /// </summary>
    public class DuplicateMatchRulesException : Exception
    {
        public DuplicateMatchRulesException(string name) : base($"Duplicate match rules {name}.")
        {
        }
    }
    public class MatchRulesData
    {
        public int Id { get; set; }
        public string Name { get; set; }

        public MatchRules Rules { get; set; }
    }

    public class MatchRulesDataAccess
    {
        private ISQLiteDbConnection _connection;

        public MatchRulesDataAccess(ISQLiteDbConnection connection)
        {
            this._connection = connection;
        }

        /// <summary>
        /// Returns every stored rule set in query order. A null or empty Rules column gives a
        /// MatchRulesData whose Rules stays null instead of causing a parse failure.
        /// </summary>
        public async Task<IList<MatchRulesData>> GetRulesAsync()
        {
            var conn = this._connection.GetAsyncConnection();
            var query = "select * from MatchRules";
            var entities = await conn.QueryAsync<MatchRulesEntity>(query);

            var data = new List<MatchRulesData>();
            foreach (var entity in entities)
            {
                var d = new MatchRulesData();
                d.Id = entity.Id;
                d.Name = entity.Name;
                if (!string.IsNullOrEmpty(entity.Rules))
                {
                    d.Rules = JsonConvert.DeserializeObject<MatchRules>(entity.Rules);
                }

                data.Add(d);
            }

            return data;
        }

        /// <summary>
        /// Replaces Name and Rules on the row whose primary key equals rules.Id. UpdateAsync never
        /// creates a row, and its affected-row count is not checked.
        /// </summary>
        public async Task UpdateMatchRulesAsync(MatchRulesData rules)
        {
            var rulesEntity = new MatchRulesEntity();
            rulesEntity.Id = rules.Id;
            rulesEntity.Name = rules.Name;
            rulesEntity.Rules = JsonConvert.SerializeObject(rules.Rules);

            var connection = this._connection.GetAsyncConnection();
            await DataAccessHelper.RetryExecuteAsync(async () =>
            {
                await connection.UpdateAsync(rulesEntity);
            });
        }

        /// <summary>
        /// Inserts without setting Id, then returns rulesEntity.Id as it stands after InsertAsync;
        /// SQLite-net fills that in for an auto-increment key.
        /// </summary>
        public async Task<int> InsertMatchRulesAsync(MatchRulesData rules)
        {
            try
            {
                var rulesEntity = new MatchRulesEntity();
                rulesEntity.Name = rules.Name;
                rulesEntity.Rules = JsonConvert.SerializeObject(rules.Rules);

                var connection = this._connection.GetAsyncConnection();
                await DataAccessHelper.RetryExecuteAsync(async () =>
                {
                    await connection.InsertAsync(rulesEntity);
                });
                return rulesEntity.Id;
            }
            catch(SQLiteException e)
            {
                // Any constraint failure, not only a clash on Name, becomes
                // DuplicateMatchRulesException. Other SQLite errors are rethrown unchanged.
                if (e.Result == SQLite3.Result.Constraint)
                {
                    throw new DuplicateMatchRulesException(rules.Name);
                }
                throw;
            }
        }

        /// <summary>
        /// SQLite-net GetAsync throws InvalidOperationException when the key is missing; that failure
        /// is turned into NotFoundException so callers do not depend on SQLite types.
        /// </summary>
        public async Task<MatchRulesData> ReadAsync(int ruleId)
        {
            try
            {
                MatchRulesEntity entity = await this._connection.GetAsyncConnection().GetAsync<MatchRulesEntity>(ruleId);
                var data = new MatchRulesData();
                data.Id = entity.Id;
                data.Name = entity.Name;
                if (!string.IsNullOrEmpty(entity.Rules))
                {
                    data.Rules = JsonConvert.DeserializeObject<MatchRules>(entity.Rules);
                }
                return data;
            }
            catch (InvalidOperationException)
            {
                throw new NotFoundException("Match Rules not found");
            }
            catch (SQLiteException e)
            {
                // A NotFound result code is mapped to NotFoundException, the same as the
                // missing-key case above; other SQLite errors propagate.
                if (e.Result == SQLite3.Result.NotFound)
                {
                    throw new NotFoundException("Match Rules not found");
                }
                throw;
            }
        }

        public async Task DeleteAsync(int ruleId)
        {
            try
            {
                // Delete works by primary key, so an entity carrying only the Id is enough.
                var entity = new MatchRulesEntity { Id = ruleId };
                var connection = this._connection.GetAsyncConnection();
                await DataAccessHelper.RetryExecuteAsync(async () =>
                {
                    await connection.DeleteAsync(entity);
                });
            }
            catch (SQLiteException e)
            {
                if (e.Result == SQLite3.Result.NotFound)
                {
                    throw new NotFoundException("Match Rules not found");
                }
                throw;
            }
        }
    }
}
