using System;
using System.Diagnostics;
using System.IO;
using Microsoft.Win32;

namespace GPUOC_APP
{
    public class WMIEvent
    {
        public void FileExec(string file, string args)
        {
            // Runs a helper from the app's own folder without a window and waits for it, so the
            // offset is applied before the icon is updated.
            var info = new ProcessStartInfo(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, file), args)
            {
                UseShellExecute = false,
                CreateNoWindow = true
            };
            using (Process process = Process.Start(info))
            {
                process.WaitForExit();
            }
        }

        public void UpdateGPUOCIcon(int state)
        {
            // The hotkey utility reads the OC state (1 on, 0 off) beside GPUOC_Freq to show its icon.
            Registry.SetValue("HKEY_CURRENT_USER\\Software\\hotkey\\", "GPUOC_Icon", state.ToString());
        }
    }
}
