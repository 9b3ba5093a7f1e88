/*
 * Wraps WebClient to ask the server for a plugin version and to download files, resolving relative
 * paths against ServerUrl, which is read from the config on each call.
 */
using System.Net;

namespace App
{
    public class PluginClient
    {
        public string GetVersion(string name, string version)
        {
            // A new client for each call keeps the query strings added here out of later requests.
            using (WebClient client = new WebClient { BaseAddress = AppContext.UpdaterConfig.ServerUrl })
            {
                client.QueryString.Add(nameof(name), name);
                client.QueryString.Add(nameof(version), version);
                // Requests plugin/version?name=..&version=..; Trim drops surrounding whitespace,
                // e.g. "1.2.3\n" becomes "1.2.3".
                return client.DownloadString("plugin/version").Trim();
            }
        }

        public void DownloadFile(string url, string path)
        {
            using (WebClient client = new WebClient { BaseAddress = AppContext.UpdaterConfig.ServerUrl })
            {
                client.DownloadFile(url, path);
            }
        }
    }
}
