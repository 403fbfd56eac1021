using Xamarin.Forms;

namespace TennisUmpireXamarin.Controls
{
    /// <summary>
    /// A banner ad; each platform renders it with its own ad view.
    /// </summary>
    public class AdMobControl : View
    {
        public static readonly BindableProperty AdUnitIdProperty = BindableProperty.Create(nameof(AdUnitId), typeof(string), typeof(AdMobControl), string.Empty);

        public string AdUnitId
        {
            get => (string)GetValue(AdUnitIdProperty);
            set => SetValue(AdUnitIdProperty, value);
        }
    }
}
