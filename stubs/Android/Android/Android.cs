// Stands in for the Android framework's own constants: Android.Manifest permission names and the
// framework resource ids in Android.Resource.
namespace Android
{
    public static class Manifest
    {
        public static class Permission
        {
            public const string ReadContacts = "android.permission.READ_CONTACTS";
        }
    }

    public static class Resource
    {
        public static class Layout
        {
            public const int SimpleListItem1 = 17367043;
        }
    }
}
