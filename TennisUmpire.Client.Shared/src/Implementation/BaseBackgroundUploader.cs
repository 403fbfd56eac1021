/*
 * Runs a background loop that drains pending requests through the pending-request service when
 * signalled, when the subclass reports internet access, and when the data schema is initialized.
 * Start and Resume launch the loop on a thread-pool task with a fresh cancellation source, but
 * only if it is not already marked running. Suspend cancels that source and sets the event so a
 * waiting loop wakes up and exits. Subclasses supply IsInternetAvailable and call SetEvent or
 * InternetRestored to trigger a drain. An exception ends the loop and is reported to the logger.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Prism.Logging;
using TennisUmpire.Client.Shared.DataAccess;
using TennisUmpire.Client.Shared.Services;

namespace TennisUmpire.Client.Shared.Implementation
{
    public abstract class BaseBackgroundUploader : IBackgroundUploader
    {
        /// <summary>
        /// Auto-reset: one Set releases a single WaitOne and then resets, so several Sets before
        /// the loop waits again collapse into one drain.
        /// </summary>
        private AutoResetEvent _processRequestsEvent = new AutoResetEvent(false);
        private CancellationTokenSource _cancellationTokenSource;
        private IPendingRequestService _pendingRequestService;
        private ILogger _logger;
        private bool _isRunning;
        private DataSchema _dataSchema;
        protected abstract bool IsInternetAvailable();

        public BaseBackgroundUploader(IPendingRequestService pendingRequestService, ILogger logger, DataSchema dataSchema)
        {
            _pendingRequestService = pendingRequestService;
            _logger = logger;
            _dataSchema = dataSchema;
        }

        private void StartThread()
        {
            // The local copy goes to Execute so its finally block can tell whether its source is
            // still the current one.
            var cancellationTokenSource = _cancellationTokenSource = new CancellationTokenSource();
            _isRunning = true;
            Task.Run(() => Execute(cancellationTokenSource));
        }

        protected void SetEvent()
        {
            _processRequestsEvent.Set();
        }

        public void Resume()
        {
            if (!_isRunning)
            {
                StartThread();
            }
        }

        public void Start()
        {
            if (!_isRunning)
            {
                StartThread();
            }
        }

        public void Suspend()
        {
            _isRunning = false;

            if (_cancellationTokenSource != null)
            {
                _cancellationTokenSource.Cancel();
            }

            // Wakes a loop blocked in WaitOne so it sees the cancellation at once instead of after
            // up to 10 seconds.
            SetEvent();
        }

        public void ProcessNextRequest()
        {
            SetEvent();
        }

        protected virtual void InternetRestored()
        {
            SetEvent();
        }

        private async Task Execute(CancellationTokenSource cancellationTokenSource)
        {
            var cancellationToken = cancellationTokenSource.Token;
            try
            {
                _isRunning = true;
                // MinValue means that, if the first drain is skipped for lack of internet, the
                // first 10-second timeout already exceeds 30 minutes and triggers a catch-up
                // drain.
                DateTime dateFromLastServerDataProcessing = DateTime.MinValue;
               
                if (IsInternetAvailable())
                {
                    await ProcessNextRequests(cancellationToken);
                    dateFromLastServerDataProcessing = DateTime.UtcNow;

                }

                while (!cancellationToken.IsCancellationRequested)
                {
                    // The 10-second timeout lets the loop recheck cancellation and the 30-minute
                    // rule without signals; with the last drain 31 minutes ago, the next timeout
                    // drains.
                    if (_processRequestsEvent.WaitOne(TimeSpan.FromSeconds(10)))
                    {
                        if (IsInternetAvailable())
                        {
                            await ProcessNextRequests(cancellationToken);
                            dateFromLastServerDataProcessing = DateTime.UtcNow;
                        }
                    }
                    else
                    {
                        if ((DateTime.UtcNow - dateFromLastServerDataProcessing) > TimeSpan.FromMinutes(30) && IsInternetAvailable())
                        {
                            await ProcessNextRequests(cancellationToken);
                            dateFromLastServerDataProcessing = DateTime.UtcNow;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.Report(ex);
            }
            finally
            {
                // Only the loop whose source is still the current one clears the flag and the
                // source; a loop that a Suspend and a new Start replaced leaves the new loop's
                // alone. The source is cleared before disposal so Suspend will not cancel a
                // disposed source afterwards.
                if (_cancellationTokenSource == cancellationTokenSource)
                {
                    _isRunning = false;
                    _cancellationTokenSource = null;
                }
                cancellationTokenSource.Dispose();
            }
        }

        private async Task ProcessNextRequests(CancellationToken cancellationToken)
        {
            // Until the schema reports Initialized nothing is sent, yet the caller still updates
            // the last-drain time.
            if (_dataSchema.Initialized)
            {
                // The token is checked only between requests and is not passed into the call; a
                // false result ends the drain.
                while (!cancellationToken.IsCancellationRequested)
                {
                    if (!await _pendingRequestService.ProcessNextRequestAsync())
                    {
                        break;
                    }
                }
            }
        }
    }
}
