/*
 * Manages the ServiceUpdater Windows service: its paths under the base folder, its exe file
 * version, downloading its package zip and exe, and installing or removing it through sc. Removal
 * stops the service, kills any remaining process, deletes the service registration and then the
 * exe. Installation registers it with automatic start and then starts it. Each sc call blocks
 * until sc exits, so these steps run strictly in order.
 */
using System;
using System.Diagnostics;
using System.IO;

namespace App.Helpers.Updater
{
    public static class UpdaterPathHelper
    {
        /// <summary>
        /// The folder holding the running assembly, not the current working directory.
        /// </summary>
        public static string ServiceFolderPath => AppDomain.CurrentDomain.BaseDirectory;
        public static string TempFolderPath => Path.Combine(ServiceFolderPath, "Temp");
        public static string TempUpdaterPackagesZipPath => Path.Combine(TempFolderPath, "UpdaterPackages.zip");
        /// <summary>
        /// Gives ServiceUpdater.exe in the service folder; LoadUpdaterExe reuses its file name to
        /// build the download URL.
        /// </summary>
        public static string UpdaterExePath => Path.Combine(ServiceFolderPath, UpdaterInstallHelper.UpdaterServiceName + ".exe");
    }

    public static class UpdaterVersionHelper
    {
        public static string GetInstallVersionServiceUpdater() => GetFileVersion(UpdaterPathHelper.UpdaterExePath);

        /// <summary>
        /// Returns null for a missing file; FileVersion can also be null when the file has no
        /// version resource.
        /// </summary>
        internal static string GetFileVersion(string path) => File.Exists(path) ? FileVersionInfo.GetVersionInfo(path).FileVersion : null;
    }

    public static class UpdaterLoadHelper
    {
        public static void CreateAllNeedFolders()
        {
            Directory.CreateDirectory(UpdaterPathHelper.ServiceFolderPath);
            Directory.CreateDirectory(UpdaterPathHelper.TempFolderPath);
        }

        /// <summary>
        /// Assumes Temp exists; CreateAllNeedFolders creates it.
        /// </summary>
        public static void LoadUpdaterPackagesZip() => AppContext.PluginClient.DownloadFile("updater/packages.zip", UpdaterPathHelper.TempUpdaterPackagesZipPath);

        public static void LoadUpdaterExe() => AppContext.PluginClient.DownloadFile("updater/" + Path.GetFileName(UpdaterPathHelper.UpdaterExePath), UpdaterPathHelper.UpdaterExePath);
    }

    public static class UpdaterProcessHelper
    {
        public static void KillAndDeleteUpdaterProcess()
        {
            // The exe can be deleted only once nothing holds it open, so the service is stopped
            // and leftover processes are killed before the delete.
            UpdaterInstallHelper.RunSc("stop");
            KillProcessAndWaitExit(UpdaterInstallHelper.UpdaterServiceName);
            UpdaterInstallHelper.RunSc("delete");
            File.Delete(UpdaterPathHelper.UpdaterExePath);
        }

        internal static void KillProcessAndWaitExit(string processName)
        {
            foreach (Process process in Process.GetProcessesByName(processName))
            {
                // Waiting after Kill ensures the process has released its files before the caller
                // moves on.
                process.Kill();
                process.WaitForExit();
            }
        }
    }

    public static class UpdaterInstallHelper
    {
        public const string PluginServiceName = "PluginUpdaterService";
        public const string UpdaterServiceName = "ServiceUpdater";

        public static void InstallAndRunUpdater()
        {
            // sc needs the space after "binPath=" and "start="; the quotes keep an exe path that
            // contains spaces together.
            RunSc("create", $"binPath= \"{UpdaterPathHelper.UpdaterExePath}\" start= auto");
            RunSc("start");
        }

        internal static void RunSc(string command, string arguments = "")
        {
            // Runs "sc <command> ServiceUpdater <arguments>" with no window and waits for it to
            // exit.
            using (Process process = Process.Start(new ProcessStartInfo("sc", $"{command} {UpdaterServiceName} {arguments}") { UseShellExecute = false, CreateNoWindow = true }))
            {
                process.WaitForExit();
            }
        }
    }
}
