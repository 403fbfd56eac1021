using Xamarin.Forms;

namespace TennisUmpireXamarin.Helpers
{
    public static class ThemeHelper
    {
        /// <summary>
        /// Reads a colour of the app's resources for the theme the device currently uses: the dark
        /// theme's colour is kept under the key with "Dark" appended.
        /// </summary>
        public static Color GetThemedColor(string key)
        {
            var app = Application.Current;
            var themedKey = app.RequestedTheme == OSAppTheme.Dark ? key + "Dark" : key;
            return (Color)app.Resources[themedKey];
        }
    }
}
