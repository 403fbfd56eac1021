/*
 * Creates an HttpMessageHandler, the pipeline that an HttpClient sends its requests through.
 */
using System.Net.Http;

namespace TennisUmpire.Client.Shared.Services
{
    public interface IHttpMessageHandlerFactory
    {
        HttpMessageHandler CreateHttpMessageHandler();
    }
}
