// Stands in for Android.Net.Uri: a URI kept as its string.
namespace Android.Net
{
    public sealed class Uri : Java.Lang.Object
    {
        private readonly string _value;

        private Uri(string value)
        {
            _value = value;
        }

        public static Uri Parse(string uriString) => new Uri(uriString);

        /// <summary>Percent-encodes every character that is not unreserved.</summary>
        public static string Encode(string s) => s == null ? null : System.Uri.EscapeDataString(s);

        /// <summary>Appends an already encoded path segment.</summary>
        public static Uri WithAppendedPath(Uri baseUri, string pathSegment) =>
            new Uri(baseUri._value.TrimEnd('/') + "/" + pathSegment);

        public override string ToString() => _value;
    }
}
