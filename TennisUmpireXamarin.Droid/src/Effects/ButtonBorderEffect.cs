/*
 * An Android platform effect that, when attached, casts its native control to an Android Button;
 * detaching does nothing.
 */
using Android.Views;
using Android.Widget;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

namespace TennisUmpireXamarin.Droid.Effects
{
    public class ButtonBorderEffect: PlatformEffect
    {
        protected override void OnAttached()
        {
            var button = Control as Android.Widget.Button;
        }

        protected override void OnDetached()
        {
        }
    }
}
