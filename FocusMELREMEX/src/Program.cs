/*
 * Reads a process id from BelveDorID.log beside the executable and brings the main window of the
 * running MELREMEX process with that id to the foreground. If that log is missing, it writes "ID
 * is Empty!" to FocusMELREMEX.log, and the scan still runs with pid 0, which matches nothing.
 */
namespace FocusMELREMEX
{
    using System;
    using System.Diagnostics;
    using System.IO;
    using System.Runtime.InteropServices;

    internal class Program
    {
        private const int SW_HIDE = 0;
        private const int SW_NORMAL = 1;
        private const int SW_MAXIMIZE = 3;
        private const int SW_SHOWNOACTIVATE = 4;
        private const int SW_SHOW = 5;
        private const int SW_MINIMIZE = 6;
        private const int SW_RESTORE = 9;
        private const int SW_SHOWDEFAULT = 10;

        [DllImport("user32.dll")]
        private static extern bool SetForegroundWindow(IntPtr hWnd);

        private static void Main(string[] args)
        {
            // BaseDirectory is the executable's folder, so both logs are found there whatever the
            // working directory is.
            string curDir = AppDomain.CurrentDomain.BaseDirectory;
            int pid = 0;

            string pidpath = curDir + "/BelveDorID.log";

            if (File.Exists(pidpath))
            {
                // If the text is not a whole number, TryParse sets pid to 0. No process named MELREMEX
                // has Id 0, so nothing is focused.
                int.TryParse(File.ReadAllText(pidpath), out pid);
            }
            else
            {
                // WriteAllText replaces any earlier FocusMELREMEX.log on each run.
                File.WriteAllText(curDir + "/FocusMELREMEX.log", "ID is Empty!");
            }

            Process[] processes = Process.GetProcesses();
            foreach (Process instance in processes)
            {
                // ProcessName has no ".exe" extension, so this matches MELREMEX.exe.
                if (instance.ProcessName == "MELREMEX")
                {
                    // Name and id must both match, so other MELREMEX instances are left alone.
                    if(instance.Id == pid)
                    {
                        HandleRunningInstance(instance);
                        return;
                    }
                }
            }
        }

        public static void HandleRunningInstance(Process instance)
        {
            // The returned bool is ignored, so a refused focus change goes unreported.
            SetForegroundWindow(instance.MainWindowHandle);
        }
    }
}
