/*
 * Brings the local SQLite database up to schema version CurrentVersion. InitDatabaseAsync reads
 * the single VersionEntity row with Id 1. When that row is missing or holds 0, InitSchemaAsync
 * builds every table from scratch. A stored number from 1 to 11 instead runs the
 * UpgradeFromXToYAsync steps in order up to 12. The steps and the final stamp all write that same
 * row through InsertOrReplaceAsync, so it always holds the last version reached. A failure leaves
 * Initialized false, so the next call checks again from whatever version was last stored.
 */
using SQLite;
using System;
using System.Threading.Tasks;
using TennisUmpire.Client.Shared.DataAccess.DataModel;

namespace TennisUmpire.Client.Shared.DataAccess
{
    public class DataSchema
    {
        /// <summary>
        /// Set only after a full pass without an exception. It is per instance, so each new
        /// DataSchema checks the version row again.
        /// </summary>
        public bool Initialized { get; private set; }

        /// <summary>
        /// Number stamped on a new database and reached after the last upgrade step. A new step
        /// needs a new if block in InitDatabaseAsync, and this value must be raised to match it.
        /// </summary>
        public const int CurrentVersion = 12;

        private readonly ISQLiteDbConnection _dbConnection;

        public DataSchema(ISQLiteDbConnection dbConnection)
        {
            _dbConnection = dbConnection;
        }

        /// <summary>
        /// Does nothing once Initialized is set. Otherwise the Version table has to exist before
        /// FindAsync can read it, so it is created first.
        /// </summary>
        public async Task InitDatabaseAsync()
        {
            if (Initialized)
            {
                return;
            }

            try
            {
                var connection = _dbConnection.GetAsyncConnection();
                await connection.CreateTableAsync<VersionEntity>();

                int version = 0;

                VersionEntity versionEntity;
                // Primary key 1 is the only version row that any method here writes. A null result
                // means the database has never been stamped.
                versionEntity = await connection.FindAsync<VersionEntity>(1);

                if (versionEntity != null)
                {
                    version = versionEntity.VersionNumber;
                }

                if (version == 0)
                {
                    // InitSchemaAsync stamps CurrentVersion, but the local version stays 0. None
                    // of the later checks match 0, so no upgrade step runs on a new database.
                    await InitSchemaAsync(connection);
                }

                if (version == 1)
                {
                    // Each block tests the value the block before it set, so one call runs the
                    // whole remaining chain. For example, a stored 5 runs 5→6, 6→7 and so on
                    // through 11→12. A stored 12 runs nothing, and neither does a number above 12.
                    await UpgradeFrom1To2Async(connection);
                    version = 2;
                }

                if (version == 2)
                {
                    await UpgradeFrom2To3Async(connection);
                    version = 3;
                }

                if (version == 3)
                {
                    await UpgradeFrom3To4Async(connection);
                    version = 4;
                }

                if (version == 4)
                {
                    await UpgradeFrom4To5Async(connection);
                    version = 5;
                }

                if (version == 5)
                {
                    await UpgradeFrom5To6Async(connection);
                    version = 6;
                }

                if (version == 6)
                {
                    await UpgradeFrom6To7Async(connection);
                    version = 7;
                }

                if (version == 7)
                {
                    await UpgradeFrom7To8Async(connection);
                    version = 8;
                }

                if (version == 8)
                {
                    await UpgradeFrom8To9Async(connection);
                    version = 9;
                }

                if (version == 9)
                {
                    await UpgradeFrom9To10Async(connection);
                    version = 10;
                }

                if (version == 10)
                {
                    await UpgradeFrom10To11Async(connection);
                    version = 11;
                }
                if (version == 11)
                {
                    await UpgradeFrom11To12Async(connection);
                    // Ends the chain at CurrentVersion, which equals 12.
                    version = CurrentVersion;
                }

                // A step that adds columns swallows its error, as the column may already be there,
                // so an upgraded database is stamped with CurrentVersion once every step has run.
                if (versionEntity != null && versionEntity.VersionNumber < CurrentVersion)
                {
                    // This check uses the number read at the start, not the local version. A new
                    // database has a null versionEntity and already holds CurrentVersion from
                    // InitSchemaAsync, so it is skipped here.
                    await connection.InsertOrReplaceAsync(new VersionEntity { Id = 1, VersionNumber = CurrentVersion });
                }

                // Reached only when every step and stamp has completed or swallowed its own error.
                Initialized = true;
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Drops the six data tables but keeps the Version table and its row.
        /// </summary>
        private static async Task DropTablesAsync(SQLiteAsyncConnection connection)
        {
            await connection.DropTableAsync<MatchEntity>();
            await connection.DropTableAsync<LastMatchEntity>();
            await connection.DropTableAsync<LastMatchHistoryEntity>();
            await connection.DropTableAsync<PlayersEntity>();
            await connection.DropTableAsync<MatchRulesEntity>();
            await connection.DropTableAsync<PendingRequestEntity>();
        }

        /// <summary>
        /// Builds all six tables from the current entity classes and stamps CurrentVersion
        /// directly, so a new database never goes through the upgrade steps.
        /// </summary>
        private static async Task InitSchemaAsync(SQLiteAsyncConnection connection)
        {
            await connection.CreateTableAsync<MatchEntity>();
            await connection.CreateTableAsync<LastMatchEntity>();
            await connection.CreateTableAsync<LastMatchHistoryEntity>();
            await connection.CreateTableAsync<PlayersEntity>();
            await connection.CreateTableAsync<MatchRulesEntity>();
            await connection.CreateTableAsync<PendingRequestEntity>();

            VersionEntity versionEntity = new VersionEntity()
            {
                Id = 1,
                VersionNumber = CurrentVersion,
            };

            await connection.InsertOrReplaceAsync(versionEntity);
        }

        /// <summary>
        /// Writes only the version row, stamping CurrentVersion rather than 1.
        /// </summary>
        private static async Task UpgradeFrom0To1Async(SQLiteAsyncConnection connection)
        {
            VersionEntity versionEntity = new VersionEntity()
            {
                Id = 1,
                VersionNumber = CurrentVersion,
            };

            await connection.InsertOrReplaceAsync(versionEntity);
        }

        /// <summary>
        /// Each step stamps its own target version once its work is done. A step that creates or
        /// drops tables passes its error on, so the steps after it do not run and the next
        /// InitDatabaseAsync call retries it; a step that adds columns swallows its error.
        /// </summary>
        private static async Task UpgradeFrom1To2Async(SQLiteAsyncConnection connection)
        {
            try
            {
                // These three tables come first, so a database at version 1 holds none of them.
                await connection.CreateTableAsync<MatchEntity>();
                await connection.CreateTableAsync<LastMatchEntity>();
                await connection.CreateTableAsync<LastMatchHistoryEntity>();

                VersionEntity versionEntity = new VersionEntity()
                {
                    Id = 1,
                    VersionNumber = 2,
                };

                // Once version 2 is stored, a failure in a later step makes the next
                // InitDatabaseAsync call resume from 2→3, not from here.
                await connection.InsertOrReplaceAsync(versionEntity);
            }
            catch (Exception ex)
            {
                throw;
            }
        }

        private static async Task UpgradeFrom2To3Async(SQLiteAsyncConnection connection)
        {
            try
            {
                await connection.CreateTableAsync<PlayersEntity>();

                VersionEntity versionEntity = new VersionEntity()
                {
                    Id = 1,
                    VersionNumber = 3,
                };

                await connection.InsertOrReplaceAsync(versionEntity);
            }
            catch (Exception ex)
            {
                throw;
            }
        }

        private static async Task UpgradeFrom3To4Async(SQLiteAsyncConnection connection)
        {
            try
            {
                await connection.CreateTableAsync<MatchRulesEntity>();

                VersionEntity versionEntity = new VersionEntity()
                {
                    Id = 1,
                    VersionNumber = 4,
                };

                await connection.InsertOrReplaceAsync(versionEntity);
            }
            catch (Exception ex)
            {
                throw;
            }
        }

        private static async Task UpgradeFrom4To5Async(SQLiteAsyncConnection connection)
        {
            try
            {
                // Dropping and recreating empties the table, so history rows stored before version
                // 5 are discarded.
                await connection.DropTableAsync<LastMatchHistoryEntity>();
                await connection.CreateTableAsync<LastMatchHistoryEntity>();

                VersionEntity versionEntity = new VersionEntity()
                {
                    Id = 1,
                    VersionNumber = 5,
                };

                await connection.InsertOrReplaceAsync(versionEntity);
            }
            catch (Exception ex)
            {
                throw;
            }
        }

        private static async Task UpgradeFrom5To6Async(SQLiteAsyncConnection connection)
        {
            try
            {
                // The table first appears here and is rebuilt in 6→7.
                await connection.CreateTableAsync<PendingRequestEntity>();

                VersionEntity versionEntity = new VersionEntity()
                {
                    Id = 1,
                    VersionNumber = 6,
                };

                await connection.InsertOrReplaceAsync(versionEntity);
            }
            catch (Exception ex)
            {
                throw;
            }
        }

        private static async Task UpgradeFrom6To7Async(SQLiteAsyncConnection connection)
        {
            try
            {
                // Rebuilding empties the table, so requests that were pending before version 7 are
                // lost.
                await connection.DropTableAsync<PendingRequestEntity>();
                await connection.CreateTableAsync<PendingRequestEntity>();

                VersionEntity versionEntity = new VersionEntity()
                {
                    Id = 1,
                    VersionNumber = 7,
                };

                await connection.InsertOrReplaceAsync(versionEntity);
            }
            catch (Exception ex)
            {
                throw;
            }
        }

        private static async Task UpgradeFrom7To8Async(SQLiteAsyncConnection connection)
        {
            try
            {
                // LastMatch is rebuilt empty from the current entity class, and the ALTER TABLE
                // steps after this one then add columns to it.
                await connection.DropTableAsync<LastMatchEntity>();
                await connection.CreateTableAsync<LastMatchEntity>();

                VersionEntity versionEntity = new VersionEntity()
                {
                    Id = 1,
                    VersionNumber = 8,
                };

                await connection.InsertOrReplaceAsync(versionEntity);
            }
            catch (Exception ex)
            {
                throw;
            }
        }

        private static async Task UpgradeFrom8To9Async(SQLiteAsyncConnection connection)
        {
            try
            {
                // The table name is written into the SQL text, so it must match the table that
                // CreateTableAsync makes for LastMatchEntity. Rows that already exist get NULL in
                // the new column.
                await connection.ExecuteAsync("ALTER TABLE LastMatch ADD COLUMN SportzcastBot INTEGER");

                VersionEntity versionEntity = new VersionEntity()
                {
                    Id = 1,
                    VersionNumber = 9,
                };

                await connection.InsertOrReplaceAsync(versionEntity);
            }
            catch (Exception ex)
            {
            }
        }

        private static async Task UpgradeFrom9To10Async(SQLiteAsyncConnection connection)
        {
            try
            {
                // If this ALTER fails, the stamp to 10 is skipped, but the local version in
                // InitDatabaseAsync still moves on to 10→11.
                await connection.ExecuteAsync("ALTER TABLE LastMatch ADD COLUMN TournamentId INTEGER");

                VersionEntity versionEntity = new VersionEntity()
                {
                    Id = 1,
                    VersionNumber = 10,
                };

                await connection.InsertOrReplaceAsync(versionEntity);
            }
            catch (Exception ex)
            {
            }
        }

        private static async Task UpgradeFrom10To11Async(SQLiteAsyncConnection connection)
        {
            try
            {
                // A failure here is swallowed like the two steps before it, so the stored version
                // can stay at 10 until the final stamp in InitDatabaseAsync.
                await connection.ExecuteAsync("ALTER TABLE LastMatch ADD COLUMN IsUltimate INTEGER");

                VersionEntity versionEntity = new VersionEntity()
                {
                    Id = 1,
                    VersionNumber = 11,
                };

                await connection.InsertOrReplaceAsync(versionEntity);
            }
            catch (Exception ex)
            {
            }
        }

        private static async Task UpgradeFrom11To12Async(SQLiteAsyncConnection connection)
        {
            try
            {
                // All eleven ALTERs share one try, so the first one that fails, for example on a
                // column that already exists, skips the rest of them and the stamp.
                await connection.ExecuteAsync("ALTER TABLE LastMatch ADD COLUMN Player1Id TEXT");
                await connection.ExecuteAsync("ALTER TABLE LastMatch ADD COLUMN Player2Id TEXT");

                await connection.ExecuteAsync("ALTER TABLE LastMatch ADD COLUMN Player1AId TEXT");
                await connection.ExecuteAsync("ALTER TABLE LastMatch ADD COLUMN Player1AName TEXT");
                await connection.ExecuteAsync("ALTER TABLE LastMatch ADD COLUMN Player1BId TEXT");
                await connection.ExecuteAsync("ALTER TABLE LastMatch ADD COLUMN Player1BName TEXT");

                await connection.ExecuteAsync("ALTER TABLE LastMatch ADD COLUMN Player2AId TEXT");
                await connection.ExecuteAsync("ALTER TABLE LastMatch ADD COLUMN Player2AName TEXT");
                await connection.ExecuteAsync("ALTER TABLE LastMatch ADD COLUMN Player2BId TEXT");
                await connection.ExecuteAsync("ALTER TABLE LastMatch ADD COLUMN Player2BName TEXT");

                await connection.ExecuteAsync("ALTER TABLE LastMatch ADD COLUMN IsDoubles INTEGER");

                // Stamps CurrentVersion rather than a literal 12.
                VersionEntity versionEntity = new VersionEntity()
                {
                    Id = 1,
                    VersionNumber = CurrentVersion,
                };

                await connection.InsertOrReplaceAsync(versionEntity);
            }
            catch (Exception ex)
            {
            }
        }
    }
}
