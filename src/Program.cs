/*
 * Entry point: a single switch argument installs or uninstalls the service and then exits;
 * anything else runs the service under the Service Control Manager.
 */
using System;


namespace DraroTra
{
      
    static class Program
    {
        public static void Main(string[] args)
        {
            // если программа запущена с ключом /i или -i
            // устанавливает службу 
            if (args != null && args.Length == 1 && args[0].Length > 1)
            {
                // Both prefixes work, and case is ignored: "/I" becomes "i" after
                // Substring(1).ToLower() and installs, while "-uninstall" uninstalls.
                if (args[0][0] == '-' || args[0][0] == '/')
                {
                    switch (args[0].Substring(1).ToLower())
                    {
                        case "install":
                        case "i":
                            Environment.ExitCode = SelfInstaller.InstallMe() ? 0 : 1; return;
                        case "uninstall":
                        case "u":
                            Environment.ExitCode = SelfInstaller.UninstallMe() ? 0 : 1; return;
                        // An unknown switch exits with the default code 0 and does not start the
                        // service.
                        default:
                            return;
                    }
                }
            }
            // иначе обычный запуск службы
            System.ServiceProcess.ServiceBase[] ServicesToRun;
            ServicesToRun = new System.ServiceProcess.ServiceBase[] { new DraroTra() };
            System.ServiceProcess.ServiceBase.Run(ServicesToRun);

        }
    }
}
