/*
 * xUnit tests that drive the service and its workers against a server made of a temporary folder
 * reached through a file: URL, so WebClient downloads read local files. Each test's constructor
 * rewrites the shared static config: server URL, a fresh plugin folder, hot update off and a short
 * install interval. Parallel runs are disabled because that config and the base-folder files are
 * process-wide. The class derives from the service so it can call OnStart and OnStop directly.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Threading;
using App.Helpers.Plugin;
using App.Helpers.Updater;
using PluginUpdaterService.Workers;
using PluginUpdaterService.Workers.Plugin;
using Xunit;
using static App.AppContext;
using static App.Helpers.Updater.UpdaterPathHelper;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace PluginUpdaterService.Tests
{
    public class WorkerTests : PluginUpdaterService
    {
        private readonly string _server = Folder();
        /// <summary>
        /// This file is copied as both the plugin file and the updater exe; its FileVersion is what
        /// the version helpers read.
        /// </summary>
        private readonly string _plugin = typeof(FactAttribute).Assembly.Location;
        private readonly string _installed;

        public WorkerTests()
        {
            UpdaterConfig.ServerUrl = new Uri(_server + "/").AbsoluteUri;
            // Absolute, so PluginPathHelper uses it as is.
            UpdaterConfig.PluginFolder = Path.Combine(Folder(), "Plugin");
            UpdaterConfig.HotUpdatePlugin = false;
            UpdaterConfig.WorkersConfig.UpdatePluginWorkers.PluginInstallInterval = TimeSpan.FromMilliseconds(100);
            _installed = Path.Combine(UpdaterConfig.PluginFolder, UpdaterConfig.PluginFileName);
            // The plugin folder must exist before a version file can be written into it.
            Directory.CreateDirectory(Path.Combine(_server, "plugin"));
        }

        [Fact]
        public void ServiceStartsAndStops()
        {
            string logs = Path.Combine(ServiceFolderPath, "Logs");
            // Old logs are removed so the only file read later comes from this run.
            if (Directory.Exists(logs))
                Directory.Delete(logs, true);
            // The server reports an empty version for this run.
            File.WriteAllText(Path.Combine(_server, "plugin", "version"), "");
            OnStart(null);
            OnStop();
            // Flushing and closing releases the log file so it can be read.
            Serilog.Log.CloseAndFlush();
            // The daily rolling sink names the file log-<date>.txt, so the first file found is
            // this run's.
            string log = File.ReadAllText(Directory.GetFiles(logs)[0]);
            Assert.Contains("Starting...", log);
            Assert.Contains("Stoping...", log);
            Assert.DoesNotContain("[ERR]", log);
        }

        [Fact]
        public void LoadWorkerLoadsAndInstallsServedVersion()
        {
            string version = FileVersionInfo.GetVersionInfo(_plugin).FileVersion;
            // The served zip sits at plugin/<version>/packages.zip and holds
            // Plugin/<PluginFileName>, which matches the download URL LoadPackagesZip builds.
            using (ZipArchive archive = ZipFile.Open(Path.Combine(Directory.CreateDirectory(Path.Combine(_server, "plugin", version)).FullName, "packages.zip"), ZipArchiveMode.Create))
                archive.CreateEntryFromFile(_plugin, "Plugin/" + UpdaterConfig.PluginFileName);
            // The trailing newline is removed by Trim in PluginClient.GetVersion.
            File.WriteAllText(Path.Combine(_server, "plugin", "version"), version + "\n");
            using (new PluginLoadWorker())
                Assert.True(SpinWait.SpinUntil(() => File.Exists(_installed), 5000));
        }

        [Fact]
        public void InstallWorkerWaitsForRunningPluginUnlessHotUpdate()
        {
            string host = Path.Combine(Folder(), UpdaterConfig.PluginProcessName);
            // Copying sleep under the plugin's process name lets a lookup by name find the started
            // process.
            File.Copy("/bin/sleep", host);
            Load();
            using (Process process = Process.Start(host, "30"))
            using (PluginInstallWorker worker = new PluginInstallWorker())
            {
                // Elapsed is called directly, so no timer is involved and the results can be
                // checked right away.
                worker.Elapsed();
                // With hot update off, the running plugin must be neither killed nor overwritten.
                Assert.False(process.HasExited || File.Exists(_installed));
                UpdaterConfig.HotUpdatePlugin = true;
                worker.Elapsed();
                Assert.True(process.HasExited && File.Exists(_installed));
            }
        }

        [Fact]
        public void FixWorkerReinstallsDeletedPlugin()
        {
            Load();
            using (PluginInstallWorker installWorker = new PluginInstallWorker())
            using (PluginFixWorker fixWorker = new PluginFixWorker(installWorker))
            {
                // Nothing is installed yet; polling allows the reinstall to finish on the install
                // worker's 100 ms timer.
                fixWorker.Elapsed();
                Assert.True(SpinWait.SpinUntil(() => File.Exists(_installed), 5000));
            }
        }

        [Fact]
        public void UpdateServiceWorkerInstallsServedUpdater()
        {
            string sc = Folder();
            string part = Path.Combine(ServiceFolderPath, "UpdaterPart.txt");
            // The last assertion expects a file named after the service, holding the exe path,
            // under SC_HOME.
            Environment.SetEnvironmentVariable("SC_HOME", sc);
            // Prepending the stubs folder (the colon is the Unix PATH separator) makes "sc"
            // resolve there first.
            Environment.SetEnvironmentVariable("PATH", Path.GetFullPath(Path.Combine(ServiceFolderPath, "../../../../stubs:")) + Environment.GetEnvironmentVariable("PATH"));
            string updater = Directory.CreateDirectory(Path.Combine(_server, "updater")).FullName;
            using (ZipArchive archive = ZipFile.Open(Path.Combine(updater, "packages.zip"), ZipArchiveMode.Create))
                archive.CreateEntry(Path.GetFileName(part));
            File.Copy(_plugin, Path.Combine(updater, Path.GetFileName(UpdaterExePath)));
            using (UpdateServiceWorker worker = new UpdateServiceWorker())
                worker.Elapsed();
            Assert.True(File.Exists(part) && File.Exists(UpdaterExePath));
            Assert.Equal(UpdaterExePath + "\n", File.ReadAllText(Path.Combine(sc, UpdaterInstallHelper.UpdaterServiceName)));
        }

        /// <summary>
        /// Puts the plugin into the Temp copy folder, overwriting any earlier copy, so install
        /// steps have something to install.
        /// </summary>
        private void Load() => File.Copy(_plugin, Path.Combine(Directory.CreateDirectory(PluginPathHelper.PluginLoadedFolder).FullName, UpdaterConfig.PluginFileName), true);

        /// <summary>
        /// Each call creates a new, uniquely named folder under the system temp path.
        /// </summary>
        private static string Folder() => Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;
    }
}
