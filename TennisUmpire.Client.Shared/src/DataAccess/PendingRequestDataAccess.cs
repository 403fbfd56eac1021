/*
 * Holds outgoing requests in the PendingRequests table so they can be sent later.
 * AddPendingRequestAsync stores a serialized model with the retry fields reset.
 * GetNextPendingRequestAsync returns the row with the smallest Id, UpdateRetryCountAsync records
 * failed attempts, and DeletePendingRequestAsync removes a row by Id. PendingRequest is the
 * caller-facing copy of a row, without its creation time.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using TennisUmpire.Client.Shared.DataAccess.DataModel;

namespace TennisUmpire.Client.Shared.DataAccess
{
    public class PendingRequest
    {
        public int Id { get; set; }
        public byte Request { get; set; }
        public int ModelVersion { get; set; }
        public string SerializedModel { get; set; }
        public DateTime FirstRetryUtc { get; set; }
        public int RetryCount { get; set; }
    }

    public class PendingRequestDataAccess
    {
        private ISQLiteDbConnection _connection;

        public PendingRequestDataAccess(ISQLiteDbConnection connection)
        {
            this._connection = connection;
        }

        public async Task AddPendingRequestAsync(PendingRequest pendingRequest)
        {
            // A new row starts with RetryCount 0 and FirstRetryUtc at DateTime.MinValue rather
            // than a real time. CreatedUtc comes from the clock, and pendingRequest.Id is ignored.
            var entity = new PendingRequestEntity {
                CreatedUtc = DateTime.UtcNow,
                ModelVersion = pendingRequest.ModelVersion,
                Request = pendingRequest.Request,
                Model = pendingRequest.SerializedModel,
                FirstRetryUtc = DateTime.MinValue,
                RetryCount = 0,
            };

            var connection = this._connection.GetAsyncConnection();
            await DataAccessHelper.RetryExecuteAsync(async () =>
            {
                await connection.InsertAsync(entity);
            });
        }

        /// <summary>
        /// Reads at most one row, ordered by Id, so repeated calls return the same row until it is
        /// deleted. Returns null when the table is empty.
        /// </summary>
        public async Task<PendingRequest> GetNextPendingRequestAsync()
        {
            var connection = this._connection.GetAsyncConnection();
            var pendingRequests = await connection.QueryAsync<PendingRequestEntity>(
                "select * from PendingRequests order by Id limit 1");

            if (pendingRequests.Count > 0)
            {
                var entity = pendingRequests[0];
                return new PendingRequest {
                    Id = entity.Id,
                    Request = entity.Request,
                    ModelVersion = entity.ModelVersion,
                    SerializedModel = entity.Model,
                    RetryCount = entity.RetryCount,
                    FirstRetryUtc = entity.FirstRetryUtc,
                };
            }

            return null;
        }

        /// <summary>
        /// When firstRetryUtc is null, only RetryCount changes and the stored FirstRetryUtc keeps
        /// its earlier value. Arguments bind to the ? placeholders by position.
        /// </summary>
        public async Task UpdateRetryCountAsync(int id, int retryCount, DateTime? firstRetryUtc)
        {
            var connection = this._connection.GetAsyncConnection();
            await DataAccessHelper.RetryExecuteAsync(async () =>
            {
                if (firstRetryUtc.HasValue)
                {
                    await connection.ExecuteAsync(
                    $"update PendingRequests set {nameof(PendingRequestEntity.RetryCount)} = ?, {nameof(PendingRequestEntity.FirstRetryUtc)} = ? where {nameof(PendingRequestEntity.Id)} = ?",
                    retryCount, firstRetryUtc.Value, id);
                }
                else
                {
                    await connection.ExecuteAsync(
                    $"update PendingRequests set {nameof(PendingRequestEntity.RetryCount)} = ? where {nameof(PendingRequestEntity.Id)} = ?",
                    retryCount, id);
                }
            });
        }

        public async Task DeletePendingRequestAsync(int id)
        {
            var connection = this._connection.GetAsyncConnection();
            await DataAccessHelper.RetryExecuteAsync(async () =>
            {
                // Deletes by primary key; an Id with no row deletes nothing.
                await connection.DeleteAsync<PendingRequestEntity>(id);
            });
        }
    }
}
