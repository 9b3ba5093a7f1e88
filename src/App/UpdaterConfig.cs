/*
 * Gives the shape of UpdaterConfig.json as Json.NET reads it: server address, plugin folder, file
 * and process names, a hot-update flag, and the timer intervals for the plugin and service-update
 * workers.
 */
using System;

namespace App
{
    public class UpdaterConfig
    {
        public string ServerUrl { get; set; }
        public string PluginFolder { get; set; }
        public string PluginFileName { get; set; }
        public string PluginProcessName { get; set; }
        /// <summary>
        /// In the tests, true lets the install step kill a running plugin and replace it; false
        /// leaves it running.
        /// </summary>
        public bool HotUpdatePlugin { get; set; }
        public WorkersConfig WorkersConfig { get; set; }
    }

    public class WorkersConfig
    {
        public UpdatePluginWorkers UpdatePluginWorkers { get; set; }
        public UpdateServiceWorkers UpdateServiceWorkers { get; set; }
    }

    public class UpdatePluginWorkers
    {
        /// <summary>
        /// Json.NET reads TimeSpan values from strings such as "00:05:00".
        /// </summary>
        public TimeSpan PluginLoadInterval { get; set; }
        public TimeSpan PluginInstallInterval { get; set; }
        public TimeSpan PluginFixInterval { get; set; }
    }

    public class UpdateServiceWorkers
    {
        public TimeSpan ServiceUpdateInterval { get; set; }
    }
}
