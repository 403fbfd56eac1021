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
        /// one is in place. A null NewElement on teardown builds nothing.
        /// </summary>
        protected override void OnElementChanged(ElementChangedEventArgs<AdMobControl> e)
        {
            base.OnElementChanged(e);

            var formControl = e.NewElement;
            if (formControl == null)
                return;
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
        /// An AdView takes its AdUnitId only once, so a later AdUnitId change gets a new view in
        /// place of the old one.
        /// </summary>
        protected override void OnElementPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);
            if (e.PropertyName == nameof(AdMobControl.AdUnitId))
            {
                var oldnativeControl = Control;
                var nativeControl = new AdView(Context) { AdSize = AdSize.Banner, AdUnitId = Element.AdUnitId };
                nativeControl.LoadAd(new AdRequest.Builder().Build());
                SetNativeControl(nativeControl);
                oldnativeControl?.Dispose();
            }
        }
    }
}
