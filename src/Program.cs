using System;
using System.ServiceProcess;

namespace PluginUpdaterService
{
    internal static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        private static void Main()
        {
            // Hands the single service to the service control manager and blocks until it stops.
            ServiceBase.Run(new ServiceBase[]
            {
                new PluginUpdaterService()
            });
        }
    }
}
