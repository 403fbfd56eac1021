// Stands in for Xamarin.Forms.Platform.Android.FormsAppCompatActivity: it keeps the loaded
// application and starts it when the activity starts, as on a device (OnCreate, then OnStart runs
// Application.SendStart, so the app's OnStart runs once OnCreate has finished).
using System;

namespace Xamarin.Forms.Platform.Android
{
    public class FormsAppCompatActivity : global::Android.App.Activity
    {
        private Application _application;
        private bool _started;

        public static int TabLayoutResource { get; set; }

        public static int ToolbarResource { get; set; }

        /// <summary>Host hook: raised when an activity loads its application, before it starts.</summary>
        public static event Action<Application> ApplicationLoaded;

        protected void LoadApplication(Application application)
        {
            _application = application ?? throw new ArgumentNullException(nameof(application));
            Application.SetCurrentApplication(application);
            ApplicationLoaded?.Invoke(application);
        }

        protected override void OnStart()
        {
            base.OnStart();
            if (_application != null && !_started)
            {
                _started = true;
                _application.SendStart();
            }
        }
    }
}
