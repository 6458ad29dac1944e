using System;

namespace QUALETRO.Types.Decoder
{
    /// <summary>
    /// Builds the addresses of streams.
    /// </summary>
    internal static class StreamUri
    {
        /// <summary>
        /// <paramref name="uri"/> without user information, or null for null.
        /// </summary>
        public static Uri ToPrettyUri(Uri uri)
        {
            if (uri == null || !uri.IsAbsoluteUri || string.IsNullOrEmpty(uri.UserInfo))
            {
                return uri;
            }

            var builder = new UriBuilder(uri) { UserName = string.Empty, Password = string.Empty };
            return builder.Uri;
        }

        /// <summary>
        /// The address of the file at <paramref name="filePath"/> on the storage named by
        /// <paramref name="scheme"/>, or null when there is no path.
        /// </summary>
        public static Uri FromFilePath(string scheme, string filePath)
        {
            if (string.IsNullOrEmpty(filePath))
            {
                return null;
            }

            string path = filePath.Replace('\\', '/');
            if (!path.StartsWith("/", StringComparison.Ordinal))
            {
                path = "/" + path;
            }
            return new Uri(scheme + "://" + Uri.EscapeUriString(path));
        }
    }
}
