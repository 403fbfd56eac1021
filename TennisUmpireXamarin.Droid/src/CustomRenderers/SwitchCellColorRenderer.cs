/*
 * Hooks into cell creation for every Forms SwitchCell. The base renderer builds or reuses the
 * native view, and its main label is then recolored.
 */
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Views;
using TennisUmpireXamarin.Helpers;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: Xamarin.Forms.ExportRenderer(typeof(Xamarin.Forms.SwitchCell), typeof(TennisUmpireXamarin.Droid.CustomRenderers.SwitchCellColorRenderer))]

namespace TennisUmpireXamarin.Droid.CustomRenderers
{
    /// <summary>
    /// Themes the switch cell label the same way as entry cells.
    /// </summary>
    public class SwitchCellColorRenderer : SwitchCellRenderer
    {
        protected override Android.Views.View GetCellCore(Cell item, Android.Views.View convertView, ViewGroup parent, Context context)
        {
            var cell = base.GetCellCore(item, convertView, parent, context);
            var nativecell = cell as SwitchCellView;

            // Any other view type skips the recoloring and is returned unchanged.
            if (nativecell != null)
            {
                var textColor = ThemeHelper.GetThemedColor("textColor");
                // The entry cell renderer converts with ToAndroid, but this call passes the Forms
                // color straight to SetMainTextColor.
                nativecell.SetMainTextColor(textColor);
            }
            return cell;
        }
    }
}
