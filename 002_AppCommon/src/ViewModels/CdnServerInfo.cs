/*
 * Holds a server's name and URL as two settable strings, both set by the constructor.
 */
using System.Net.Http;

namespace AppCommon.ViewModels
{
    public class CdnServerInfo
    {
        public CdnServerInfo(string name, string url)
        {
            Name = name;
            Url = url;
        }

        public string Name { get; set; }

        public string Url { get; set; }
    }
}
