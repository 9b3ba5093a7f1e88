/*
 * Keeps a plugin's files matched to the version reported by the plugin client, using three timed
 * workers. PluginLoadWorker asks for the current version and, on a mismatch, downloads and unpacks
 * the package into the loaded folder, then starts PluginInstallWorker. PluginInstallWorker moves
 * the loaded folder over the plugin folder and then stops itself. PluginFixWorker periodically
 * compares the loaded and installed versions and restarts the install worker when they differ.
 * PluginLoadWorker creates the other two workers, passes the same install worker to both, and
 * disposes them.
 */
using System;
using System.IO;
using App;
using App.Helpers;
using App.Helpers.Plugin;
using App.Helpers.Updater;
using Serilog;
using Workers;
using AppContext = App.AppContext;

namespace PluginUpdaterService.Workers.Plugin
{
    internal sealed class PluginFixWorker : BaseWorker
    {
        #region Fields
        private readonly PluginInstallWorker _pluginInstallWorker;
        #endregion

        #region Constructors
        public PluginFixWorker(PluginInstallWorker pluginInstallWorker) : base(nameof(PluginFixWorker), AppContext.UpdaterConfig.WorkersConfig.UpdatePluginWorkers.PluginFixInterval, false)
        {
            _pluginInstallWorker = pluginInstallWorker;
            // This worker starts its own schedule, while the install worker it receives stays idle
            // until another worker starts it.
            Start();
        }
        #endregion

        #region Methods
        public override void Elapsed()
        {
            string loadedVersion = PluginVersionHelper.GetLoadedVersion();
            string installVersion = PluginVersionHelper.GetInstalledVersion();

            // Any difference triggers a reinstall, including an installed version that is missing;
            // for example, loaded "2.1" against installed null restarts the install worker.
            if (loadedVersion != installVersion)
            {
                Log.Information("{PluginProjectName} has unexpected version {InstalledVersion} should be {LoadedVersion}", "iiko-payme", installVersion, loadedVersion);
                _pluginInstallWorker.Start();
            }
        }
        #endregion
    }

    internal sealed class PluginLoadWorker : BaseWorker
    {
        #region Fields
        private readonly PluginInstallWorker _pluginInstallWorker;
        private readonly PluginFixWorker _pluginFixWorker;
        #endregion

        #region Constructors
        public PluginLoadWorker() : base(nameof(PluginLoadWorker), AppContext.UpdaterConfig.WorkersConfig.UpdatePluginWorkers.PluginLoadInterval, false)
        {
            _pluginInstallWorker = new PluginInstallWorker();
            _pluginFixWorker = new PluginFixWorker(_pluginInstallWorker);
            try
            {
                // This first check runs immediately instead of waiting a full interval, and its
                // errors are logged so the constructor still reaches Start.
                Elapsed();
            }
            catch (Exception ex)
            {
                Log.Error(ex, ex.Message);
            }
            Start();
        }
        #endregion
        #region Methods
        public override void Elapsed()
        {
            string loadedVersion = PluginVersionHelper.GetLoadedVersion();

            string actualVersion = AppContext.PluginClient.GetVersion(null, null);
            // If no version is available, this round is skipped and the files already present are
            // left alone.
            if (string.IsNullOrWhiteSpace(actualVersion))
                return;
            if (string.IsNullOrWhiteSpace(loadedVersion) || loadedVersion != actualVersion)
            {
                // The install worker is stopped first so it cannot move the loaded folder while
                // that folder is being replaced.
                _pluginInstallWorker.Stop();
                PluginLoadHelper.LoadPackagesZip(actualVersion);
                try
                {
                    // The previous loaded folder is removed before unpacking, and a folder that is
                    // already absent is ignored.
                    Directory.Delete(PluginPathHelper.PluginLoadedFolder, true);
                }
                catch (DirectoryNotFoundException)
                { }
                ZipHelper.UnzipPackages(PluginPathHelper.TempPluginPackagesZipPath, UpdaterPathHelper.TempFolderPath);
                Log.Warning("{PluginProjectName} version {ActualVersion} loaded", "iiko-payme", actualVersion);
                _pluginInstallWorker.Start();
            }
        }

        protected override void Dispose(bool disposing)
        {
            try
            {
                // Child workers are disposed before the base worker, and any failure is logged
                // instead of being rethrown.
                _pluginInstallWorker.Dispose();
                _pluginFixWorker.Dispose();
                base.Dispose(disposing);
            }
            catch (Exception ex)
            {
                Log.Error(ex, ex.Message);
            }
        }
        #endregion
    }

    internal sealed class PluginInstallWorker : BaseWorker
    {
        #region Constructors
        public PluginInstallWorker() : base(nameof(PluginInstallWorker), AppContext.UpdaterConfig.WorkersConfig.UpdatePluginWorkers.PluginInstallInterval, false)
        {
        }
        #endregion
        #region Methods
        public override void Elapsed()
        {
            string loadedVersion = PluginVersionHelper.GetLoadedVersion();
            string installVersion = PluginVersionHelper.GetInstalledVersion();

            // If nothing has been loaded, there is nothing to install, so the worker stops until
            // the load or fix worker starts it again.
            if (string.IsNullOrWhiteSpace(loadedVersion))
            {
                Stop();
                return;
            }

            if (loadedVersion != installVersion)
            {
                // If the plugin is running and hot update is off, the method returns without
                // stopping, so the next interval tries again. With hot update on, the process is
                // killed first so its folder can be deleted.
                if (PluginProcessHelper.PluginRun)
                {
                    if (AppContext.UpdaterConfig.HotUpdatePlugin)
                    {
                        PluginProcessHelper.KillPluginProcessAndWaitExit();
                        Log.Information("When installing {PluginProjectName}, hot update function was activated.", "iiko-payme");

                    }
                    else
                        return;
                }
                try
                {
                    Directory.Delete(PluginPathHelper.PluginFolder, true);
                }
                catch (DirectoryNotFoundException) { }


                // The loaded folder is moved into place as the plugin folder, which is why the old
                // plugin folder had to be deleted first.
                Directory.Move(PluginPathHelper.PluginLoadedFolder, PluginPathHelper.PluginFolder);
                Log.Warning("{PluginProjectName} version {LoadedVersion} installed", "iiko-payme", loadedVersion);
                Stop();
            }
            else
            {
                // Versions already match, so no work is needed and the worker stops.
                Stop();
            }
        }
        #endregion
    }
}
