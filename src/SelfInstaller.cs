/*
 * Registers or removes the service for the running executable through the framework installer
 * classes, and reports the outcome as a bool that Main turns into an exit code.
 */
using System.Reflection;
using System.Configuration.Install;
using System.ServiceProcess;

namespace DraroTra
{
    static class SelfInstaller
    {
        /// <summary>
        /// InstallHelper loads this assembly and runs its RunInstaller-marked ProjectInstaller.
        /// </summary>
        private static readonly string _exePath = Assembly.GetExecutingAssembly().Location;
        public static bool InstallMe()
        {
            try
            {
                ManagedInstallerClass.InstallHelper(new string[] { _exePath });

                // This name must match ServiceInstaller.ServiceName in ProjectInstaller, so the
                // service starts right after install instead of at the next boot.
                ServiceController sc = new ServiceController("IxlaNia");
                sc.Start();
            }
            catch
            {
                // Any exception from registration or from the start gives false, so the service
                // may already be registered when only the start failed.
                return false;
            }
            return true;
        }
        /// <summary>
        /// Stops the service, unless it is stopped already, before unregistering it. Any failure
        /// returns false.
        /// </summary>
        public static bool UninstallMe()
        {
            try
            {
                ServiceController sc = new ServiceController("IxlaNia");
                if (sc.Status != ServiceControllerStatus.Stopped) sc.Stop();
                
                ManagedInstallerClass.InstallHelper(new string[] { "/u", _exePath });
            }
            catch
            {
                return false;
            }
            return true;
        }
    }
}
