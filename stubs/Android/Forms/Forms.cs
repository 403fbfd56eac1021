// Stands in for Xamarin.Forms' Android start-up (Xamarin.Forms.Forms): Init installs the platform
// services Xamarin.Forms needs (Device.PlatformServices and an ISystemResourcesProvider), so that
// `new Application()` works, and registers the renderers the app exports.
using System;
using Android.Content;
using Android.OS;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Platform.Android;

namespace Xamarin.Forms
{
    public static class Forms
    {
        private static string[] s_flags = Array.Empty<string>();

        /// <summary>Flags for the next Init.</summary>
        public static void SetFlags(params string[] flags) => s_flags = flags ?? Array.Empty<string>();

        /// <summary>Safe to call again, as each new activity does.</summary>
        public static void Init(Context activity, Bundle bundle)
        {
            Device.SetFlags(s_flags);
            Device.SetIdiom(TargetIdiom.Phone);
            Device.PlatformServices = new AndroidPlatformServices();
            DependencyService.RegisterSingleton<ISystemResourcesProvider>(new AndroidSystemResourcesProvider());
            Registrar.RegisterAll(new[] { typeof(ExportRendererAttribute) });
        }
    }
}
