// Stands in for namespaces the app imports but takes nothing from (Android.Database.Sqlite,
// Android.Media, Android.Graphics.Drawables, Android.Gms.Common.Apis, Java.Interop): each only has
// to exist, so each holds one internal placeholder.
namespace Android.Database.Sqlite
{
    internal static class NamespacePlaceholder
    {
    }
}

namespace Android.Media
{
    internal static class NamespacePlaceholder
    {
    }
}

namespace Android.Graphics.Drawables
{
    internal static class NamespacePlaceholder
    {
    }
}

namespace Android.Gms.Common.Apis
{
    internal static class NamespacePlaceholder
    {
    }
}

namespace Java.Interop
{
    internal static class NamespacePlaceholder
    {
    }
}
