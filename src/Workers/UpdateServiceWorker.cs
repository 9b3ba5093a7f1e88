/*
 * Periodically compares the installed updater service's version with a fixed version string and,
 * on a mismatch, performs a full reinstall. The reinstall kills and deletes the existing updater,
 * creates the needed folders, downloads and unpacks the package, fetches the executable, then
 * installs and runs the service. Any failure kills and deletes the updater again and logs the
 * error, so a later interval retries from scratch.
 */
using System;
using App;
using App.Helpers;
using App.Helpers.Updater;
using Serilog;
using Workers;
using AppContext = App.AppContext;

namespace PluginUpdaterService.Workers
{
    internal sealed class UpdateServiceWorker : BaseWorker
    {
        #region Constructors
        public UpdateServiceWorker() : base(nameof(UpdateServiceWorker), AppContext.UpdaterConfig.WorkersConfig.UpdateServiceWorkers.ServiceUpdateInterval, false)
        {
            // Unlike PluginLoadWorker, this worker does not call Elapsed directly from its
            // constructor.
            Start();
        }
        #endregion

        #region Methods
        public override void Elapsed()
        {
            try
            {
                // Any mismatch, including a missing installed version, triggers the whole
                // reinstall sequence.
                if ("0.6.33.6" != UpdaterVersionHelper.GetInstallVersionServiceUpdater())
                {
                    UpdaterProcessHelper.KillAndDeleteUpdaterProcess();
                    UpdaterLoadHelper.CreateAllNeedFolders();
                    UpdaterLoadHelper.LoadUpdaterPackagesZip();
                    ZipHelper.UnzipPackages(UpdaterPathHelper.TempUpdaterPackagesZipPath, UpdaterPathHelper.ServiceFolderPath);
                    UpdaterLoadHelper.LoadUpdaterExe();
                    UpdaterInstallHelper.InstallAndRunUpdater();
                    Log.Warning("{UpdaterServiceName} version {LastVersion} installed", UpdaterInstallHelper.UpdaterServiceName, "0.6.33.6");
                }
            }
            catch (Exception ex)
            {
                UpdaterProcessHelper.KillAndDeleteUpdaterProcess();
                Log.Error(ex, ex.Message);
            }
        }
        #endregion
    }
}
