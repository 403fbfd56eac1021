using Android.Content;
using Android.Gms.Ads;
using TennisUmpireXamarin.Controls;
using Xamarin.Forms.Platform.Android;

[assembly: Xamarin.Forms.ExportRenderer(typeof(TennisUmpireXamarin.Controls.AdMobControl), typeof(TennisUmpireXamarin.Droid.CustomRenderers.AdMobControlRenderer))]

namespace TennisUmpireXamarin.Droid.CustomRenderers
{
    /// <summary>
    /// Hosts a banner AdView for AdMobControl.
    /// </summary>
    public class AdMobControlRenderer : ViewRenderer<AdMobControl, AdView>
    {
        public AdMobControlRenderer(Context context) : base(context)
        {
            
        }

        /// <summary>
        /// Builds a new AdView for each element change and disposes the old one only after the new
        /// one is in place. A null NewElement on teardown would throw here.
        /// </summary>
        protected override void OnElementChanged(ElementChangedEventArgs<AdMobControl> e)
        {
            base.OnElementChanged(e);

            var formControl = e.NewElement;
            var oldnativeControl = Control;
            var nativeControl = new AdView(Context);

            nativeControl.AdSize = AdSize.Banner;
            nativeControl.AdUnitId = formControl.AdUnitId;
            var adRequestBuilder = new AdRequest.Builder();

            nativeControl.LoadAd(adRequestBuilder.Build());
            SetNativeControl(nativeControl);
            oldnativeControl?.Dispose();
        }

        /// <summary>
        /// Copies later AdUnitId changes to the view; an ad already loaded is not reloaded.
        /// </summary>
        protected override void OnElementPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);
            if (e.PropertyName == nameof(AdMobControl.AdUnitId))
            {
                Control.AdUnitId = Element.AdUnitId;
            }
        }
    }
}
