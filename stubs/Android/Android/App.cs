// Stands in for Android.App: Activity (with the host's way to drive its life cycle), Application,
// Service and the manifest attributes.
using System;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;

namespace Android.App
{
    public class Activity : Context
    {
        /// <summary>The intent that started the activity; the host sets it before PerformCreate.</summary>
        public Intent Intent { get; set; } = new Intent();

        /// <summary>True once Finish was called.</summary>
        public bool IsFinishing { get; private set; }

        /// <summary>
        /// Host hook: what the system does to start the activity, OnCreate then OnStart. As on a
        /// device, an activity that finished in OnCreate is not started.
        /// </summary>
        public void PerformCreate(Bundle savedInstanceState)
        {
            OnCreate(savedInstanceState);
            if (!IsFinishing)
                OnStart();
        }

        /// <summary>Host hook: brings the activity to the foreground (OnResume).</summary>
        public void PerformResume() => OnResume();

        protected virtual void OnCreate(Bundle savedInstanceState)
        {
        }

        protected virtual void OnStart()
        {
        }

        protected virtual void OnResume()
        {
        }

        protected virtual void OnDestroy()
        {
        }

        public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Permission[] grantResults)
        {
        }

        public void Finish() => IsFinishing = true;

        public void SetTitle(int titleId)
        {
        }

        public void SetTheme(int resid)
        {
        }
    }

    public class Application : Context
    {
        /// <summary>The application context.</summary>
        public static Context Context { get; } = new Application();
    }

    public abstract class Service : Context
    {
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public string Label { get; set; }
        public string Icon { get; set; }
        public string Theme { get; set; }
        public bool MainLauncher { get; set; }
        public bool NoHistory { get; set; }
        public bool Exported { get; set; }
        public ConfigChanges ConfigurationChanges { get; set; }
        public ScreenOrientation ScreenOrientation { get; set; }
        public LaunchMode LaunchMode { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ServiceAttribute : Attribute
    {
        public bool Exported { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class IntentFilterAttribute : Attribute
    {
        public IntentFilterAttribute(string[] actions)
        {
            Actions = actions;
        }

        public string[] Actions { get; }
        public string[] Categories { get; set; }
        public string DataScheme { get; set; }
        public string[] DataSchemes { get; set; }
        public string DataHost { get; set; }
        public string[] DataHosts { get; set; }
        public string DataPathPrefix { get; set; }
    }
}
