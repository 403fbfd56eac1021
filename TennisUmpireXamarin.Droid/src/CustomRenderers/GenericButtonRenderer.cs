/*
 * Replaces the renderer for every Forms Button. Once the base has set up the native control, it
 * turns off all-caps text.
 */
using Android.Widget;
using Android.Content;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using TennisUmpireXamarin.Controls;
using Android.Graphics.Drawables;

[assembly: Xamarin.Forms.ExportRenderer(typeof(Xamarin.Forms.Button), typeof(TennisUmpireXamarin.Droid.CustomRenderers.GenericButtonRenderer))]

namespace TennisUmpireXamarin.Droid.CustomRenderers
{
    /// <summary>
    /// Turns off Android's default all-caps button text so labels show as written.
    /// </summary>
    public class GenericButtonRenderer : ButtonRenderer
    {
        public GenericButtonRenderer(Context context) : base(context)
        {

        }

        protected override void OnElementChanged(ElementChangedEventArgs<Xamarin.Forms.Button> e)
        {
            base.OnElementChanged(e);

            // Control can still be null after the base call when no native view exists, and the
            // check avoids calling into it then.
            if (Control != null)
            {
                Control.SetAllCaps(false);
            }
        }
    }
}
