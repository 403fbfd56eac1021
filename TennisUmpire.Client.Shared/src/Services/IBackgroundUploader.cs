/*
 * Controls background uploading: start, suspend, resume, or process the next request on demand.
 */
namespace TennisUmpire.Client.Shared.Services
{
    public interface IBackgroundUploader
    {
        void Start();
        void Suspend();
        void Resume();

        void ProcessNextRequest();
    }
}
