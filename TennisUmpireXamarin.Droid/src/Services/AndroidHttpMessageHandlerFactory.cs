/*
 * Builds a fresh ExtendedAndroidClientHandler on each call, so no two callers share an HTTP
 * message handler.
 */
using System.Net.Http;
using TennisUmpire.Client.Shared.Services;
using TennisUmpireXamarin.Droid.Connection;

namespace TennisUmpireXamarin.Droid.Services
{
    public class AndroidHttpMessageHandlerFactory : IHttpMessageHandlerFactory
    {
        public HttpMessageHandler CreateHttpMessageHandler()
        {
            return new ExtendedAndroidClientHandler();
        }
    }
}
