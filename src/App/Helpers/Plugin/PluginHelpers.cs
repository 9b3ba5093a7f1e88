/*
 * Resolves where the installed plugin and its downloaded copy live, reads their file versions, and
 * fetches a version's package zip from the server. It also checks for the plugin process and kills
 * it by the configured process name. Versions come from the file version of PluginFileName inside
 * each folder, so an absent file yields null.
 */
using System.Diagnostics;
using System.IO;
using App.Helpers.Updater;

namespace App.Helpers.Plugin
{
    public static class PluginPathHelper
    {
        /// <summary>
        /// If the configured PluginFolder is absolute, Path.Combine returns it unchanged and the
        /// service folder is ignored.
        /// </summary>
        public static string PluginFolder => Path.Combine(UpdaterPathHelper.ServiceFolderPath, AppContext.UpdaterConfig.PluginFolder);
        /// <summary>
        /// The downloaded copy sits in Temp under the installed folder's last name, e.g.
        /// PluginFolder .../Plugin gives Temp/Plugin.
        /// </summary>
        public static string PluginLoadedFolder => Path.Combine(UpdaterPathHelper.TempFolderPath, Path.GetFileName(PluginFolder));
        public static string TempPluginPackagesZipPath => Path.Combine(UpdaterPathHelper.TempFolderPath, "PluginPackages.zip");
    }

    public static class PluginVersionHelper
    {
        public static string GetLoadedVersion() => GetVersion(PluginPathHelper.PluginLoadedFolder);

        public static string GetInstalledVersion() => GetVersion(PluginPathHelper.PluginFolder);

        private static string GetVersion(string folder) => UpdaterVersionHelper.GetFileVersion(Path.Combine(folder, AppContext.UpdaterConfig.PluginFileName));
    }

    public static class PluginLoadHelper
    {
        public static void LoadPackagesZip(string version)
        {
            // The download does not create the target folder, so Temp must exist first.
            Directory.CreateDirectory(UpdaterPathHelper.TempFolderPath);
            // The relative URL is resolved against ServerUrl; version 1.2.3 requests
            // plugin/1.2.3/packages.zip.
            AppContext.PluginClient.DownloadFile($"plugin/{version}/packages.zip", PluginPathHelper.TempPluginPackagesZipPath);
        }
    }

    public static class PluginProcessHelper
    {
        public static bool PluginRun => Process.GetProcessesByName(AppContext.UpdaterConfig.PluginProcessName).Length > 0;

        public static void KillPluginProcessAndWaitExit() => UpdaterProcessHelper.KillProcessAndWaitExit(AppContext.UpdaterConfig.PluginProcessName);
    }
}
