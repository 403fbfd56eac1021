// Stands in for the device's contacts provider: Android.Provider.ContactsContract.Contacts (its URIs
// and the display names the host puts on the device) and the Android.Database.ICursor its queries
// return.
using System.Collections.Generic;

namespace Android.Provider
{
    public static class ContactsContract
    {
        public static class Contacts
        {
            public static Android.Net.Uri ContentUri { get; } = Android.Net.Uri.Parse("content://com.android.contacts/contacts");

            /// <summary>Append the encoded filter text as one more path segment.</summary>
            public static Android.Net.Uri ContentFilterUri { get; } = Android.Net.Uri.Parse("content://com.android.contacts/contacts/filter");

            /// <summary>Host hook: the display names of the contacts on the device, in provider order.</summary>
            public static List<string> DisplayNames { get; } = new List<string>();

            public static class InterfaceConsts
            {
                public const string DisplayName = "display_name";
            }
        }
    }
}

namespace Android.Database
{
    public interface ICursor
    {
        bool MoveToFirst();
        bool MoveToNext();
        int GetColumnIndex(string columnName);
        string GetString(int columnIndex);
        void Close();
    }
}
