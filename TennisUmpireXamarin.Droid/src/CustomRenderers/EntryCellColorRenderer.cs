/*
 * Hooks into cell creation for every Forms EntryCell. The base renderer builds or reuses the
 * native view, and its edit text is then recolored from the theme.
 */
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Views;
using TennisUmpireXamarin.Helpers;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using AndroidColor = Android.Graphics.Color;

[assembly: Xamarin.Forms.ExportRenderer(typeof(Xamarin.Forms.EntryCell), typeof(TennisUmpireXamarin.Droid.CustomRenderers.EntryCellColorRenderer))]

namespace TennisUmpireXamarin.Droid.CustomRenderers
{
    /// <summary>
    /// Applies the themed text color each time a cell is created or reused.
    /// </summary>
    public class EntryCellColorRenderer : EntryCellRenderer
    {
        protected override Android.Views.View GetCellCore(Cell item, Android.Views.View convertView, ViewGroup parent, Context context)
        {
            var cell = base.GetCellCore(item, convertView, parent, context);
            // The as-cast gives null when the base returns another view type, so the recoloring is
            // skipped and the cell is returned as is.
            var nativecell = cell as EntryCellView;

            if (nativecell != null)
            {
                // The color is looked up again on every call rather than cached, so a reused
                // convertView is recolored as well.
                var textColor = ThemeHelper.GetThemedColor("textColor");
                nativecell.EditText.SetTextColor(textColor.ToAndroid());
            }
            return cell;
        }
    }
}
