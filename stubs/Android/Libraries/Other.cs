// Stands in for three small library calls: the Android HTTP handler (Xamarin.Android.Net; here a
// plain HttpClientHandler, so requests really go out, and a failed connection surfaces as the Java
// socket error Android's handler raises), the current-activity plugin
// (Plugin.CurrentActivity) and the popup layout renderer's start-up call.
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Android.App;
using Android.OS;

namespace Xamarin.Android.Net
{
    public class AndroidClientHandler : HttpClientHandler
    {
        protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            try
            {
                return await base.SendAsync(request, cancellationToken);
            }
            catch (HttpRequestException e) when (e.InnerException is System.Net.Sockets.SocketException)
            {
                throw new Java.Net.SocketException(e.Message);
            }
        }
    }
}

namespace Plugin.CurrentActivity
{
    public static class CrossCurrentActivity
    {
        public static ICurrentActivity Current { get; } = new CurrentActivityImplementation();
    }

    public interface ICurrentActivity
    {
        Activity Activity { get; }

        void Init(Activity activity, Bundle bundle);
    }

    internal sealed class CurrentActivityImplementation : ICurrentActivity
    {
        public Activity Activity { get; private set; }

        public void Init(Activity activity, Bundle bundle) => Activity = activity;
    }
}

namespace Syncfusion.XForms.Android.PopupLayout
{
    public static class SfPopupLayoutRenderer
    {
        /// <summary>Registers the popup renderer on a device; nothing to register here.</summary>
        public static void Init()
        {
        }
    }
}
