/*
 * Sends each request through AndroidClientHandler unchanged and only alters how a failure looks:
 * any Java exception raised during the send is rethrown as NetworkConnectionException built from
 * it. Successful responses and exceptions that are not Java types pass through untouched.
 */
using System;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Java.IO;
using Java.Net;
using TennisUmpire.Client.Shared.Services;
using Xamarin.Android.Net;

namespace TennisUmpireXamarin.Droid.Connection
{
    /// <summary>
    /// Wraps Java socket and I/O failures in NetworkConnectionException so shared code catches a
    /// single .NET type.
    /// </summary>
    public class ExtendedAndroidClientHandler: AndroidClientHandler
    {
        protected async override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            try
            {
                return await base.SendAsync(request, cancellationToken);
            }
            catch(Java.Net.SocketException socketExc)
            {
                // SocketException comes before the IOException clause because it is a subclass of
                // IOException and would otherwise be caught there.
                throw new NetworkConnectionException(socketExc);
            }
            catch(IOException IOExc)
            {
                throw new NetworkConnectionException(IOExc);
            }
            catch(Java.Lang.Exception exc)
            {
                // Catches any remaining Java exception; .NET exceptions are not caught by this
                // handler.
                throw new NetworkConnectionException(exc);
            }
        }
    }
}
