/*
 * Holds the process-wide configuration and server client as static properties, and sets up a
 * Serilog file logger; every path is rooted at the service's base folder.
 */
using System.IO;
using App.Helpers.Updater;
using Newtonsoft.Json;
using Serilog;

namespace App
{
    public static class AppContext
    {
        /// <summary>
        /// Parsed once, on the first access to this class; a missing or malformed
        /// UpdaterConfig.json makes that first access throw.
        /// </summary>
        public static UpdaterConfig UpdaterConfig { get; } = JsonConvert.DeserializeObject<UpdaterConfig>(File.ReadAllText(Path.Combine(UpdaterPathHelper.ServiceFolderPath, "UpdaterConfig.json")));

        public static PluginClient PluginClient { get; } = new PluginClient();

        public static void InitializeLogger()
        {
            Log.Logger = new LoggerConfiguration()
                .WriteTo.File(Path.Combine(UpdaterPathHelper.ServiceFolderPath, "Logs", "log-.txt"), rollingInterval: RollingInterval.Day)
                .CreateLogger();
        }
    }
}
