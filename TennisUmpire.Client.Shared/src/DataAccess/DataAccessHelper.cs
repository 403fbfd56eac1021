/*
 * Runs a database action and retries it while SQLite reports the database as locked, waiting 100
 * ms longer before each retry. Any other error passes straight to the caller.
 */
using SQLite;
using System;
using System.Threading.Tasks;

namespace TennisUmpire.Client.Shared.DataAccess
{
    public static class DataAccessHelper
    {
        public static async Task RetryExecuteAsync(Func<Task> taskAction)
        {
            int count = 0;
            int delay = 100;
            while (true)
            {
                try
                {
                    await taskAction.Invoke();
                    break;
                }
                catch (SQLiteException sqliteEx)
                {
                    // count++ allows ten retries after the first attempt, waiting 100, 200, up to
                    // 1000 ms, which is 5.5 s in all. An eleventh Locked failure is rethrown, as
                    // is any other SQLite error at once. Exceptions that are not SQLiteException
                    // are not caught here and reach the caller on the first failure.
                    if (sqliteEx.Result == SQLite3.Result.Locked && count++ < 10)
                    {
                        await Task.Delay(delay);
                        delay += 100;
                    }
                    else
                    {
                        throw;
                    }
                }
            }
        }
    }
}
