using System;

namespace Utilities.Internal.Shared
{
    internal static class WebHelperExtensions
    {
        public static Uri WithScheme(this Uri uri, string scheme)
        {
            var builder = new UriBuilder(uri) { Scheme = scheme };
            return new Uri(builder.Uri.GetComponents(UriComponents.Scheme | UriComponents.Host, UriFormat.Unescaped));
        }

        public static Uri WithScheme(this Uri uri, string scheme, string path)
        {
            var builder = new UriBuilder(uri) { Scheme = scheme, Path = path };
            // Same as above, but the given path is kept.
            return new Uri(builder.Uri.GetComponents(UriComponents.Scheme | UriComponents.Host | UriComponents.Path, UriFormat.Unescaped));
        }
    }
}
