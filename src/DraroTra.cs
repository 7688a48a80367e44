/*
 * Windows service that, on start, reads a tracked PDF path and a destination folder from the
 * 32-bit registry view and hands them to an IOMonitorHelper. The helper then moves each new PDF
 * into the destination folder until the service stops.
 */
using System;

using System.ServiceProcess;
using System.Printing;
using Microsoft.Win32;

namespace DraroTra
{
    public partial class DraroTra : ServiceBase
    {
        private IOMonitorHelper iomh;

        private const string regSubKey = @"SOFTWARE\DalnoTix\VirtualPrinter";
        private const string destDirVal = "DestDir";
        private const string trackedFileVal = "TrackedFile";

        public DraroTra()
        {
            InitializeComponent();
        }

        protected override void OnStart(string[] args)
        {
            // The 32-bit view is forced, so a 64-bit process reads the same key a 32-bit installer
            // wrote.
            RegistryKey BaseKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32);

            RegistryKey SubKey = BaseKey.OpenSubKey(regSubKey, false);

            String destDir = (String)SubKey.GetValue(destDirVal);
           
            String trackedFile = (String)SubKey.GetValue(trackedFileVal);

            SubKey.Close();
            BaseKey.Close();

            iomh = new IOMonitorHelper();

            // StartMonitor splits trackedFile into folder and base name, and empties destDir of
            // files first.
            iomh.StartMonitor(trackedFile, destDir);
        }

        protected override void OnStop()
        {
            // OnStart must have run, or iomh is null.
            iomh.StopMonitor();
        }

    }
}
