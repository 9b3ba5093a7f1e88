/*
 * Runs as a Windows service that keeps a plugin and a separate updater service current by hosting
 * two workers. On start it sets up logging and legacy TLS, then creates the plugin load worker and
 * the updater-service worker, which start their own schedules in their constructors. On stop it
 * disposes both workers. A failure during start is logged and not rethrown, so the service stays
 * running even if a worker was never created.
 */
using System;
using App;
using App.Helpers;
using App.Helpers.Updater;
using PluginUpdaterService.Workers;
using PluginUpdaterService.Workers.Plugin;
using Serilog;
using AppContext = App.AppContext;

namespace PluginUpdaterService
{
    public class PluginUpdaterService : System.ServiceProcess.ServiceBase
    {
        private PluginLoadWorker _pluginLoadWorker;
        private UpdateServiceWorker _updateServiceWorker;
        private System.ComponentModel.IContainer components;

        public PluginUpdaterService()
        {
            InitializeComponent();
        }

        protected override void OnStart(string[] args)
        {
            // Logging is set up before the try block so that the catch below can always write the
            // start failure to the log.
            AppContext.InitializeLogger();
            try
            {
                OldTlsHelper.SetOldTls();
                Log.Information("Starting...");
                _pluginLoadWorker = new PluginLoadWorker();
                _updateServiceWorker = new UpdateServiceWorker();
            }
            catch (Exception ex)
            {
                Log.Error(ex, ex.Message);
            }
        }

        protected override void OnStop()
        {
            Log.Information("Stoping...");
            // Null-conditional calls are needed because OnStart may have failed before one or both
            // workers were assigned.
            _pluginLoadWorker?.Dispose();
            _updateServiceWorker?.Dispose();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            CanHandlePowerEvent = true;
            CanHandleSessionChangeEvent = true;
            CanShutdown = true;
            ServiceName = UpdaterInstallHelper.PluginServiceName;
        }
    }
}
