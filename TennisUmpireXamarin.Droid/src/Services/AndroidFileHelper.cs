/*
 * Returns the MyDocuments folder as the database location, which Xamarin.Android maps to the app's
 * private files directory.
 */
using System;
using TennisUmpireXamarin.Services;

namespace TennisUmpireXamarin.Droid.Services
{
    public class AndroidFileHelper : IFileHelper
    {
        public string GetDbPath()
        {
            return Environment.GetFolderPath (Environment.SpecialFolder.MyDocuments);
        }
    }
}
