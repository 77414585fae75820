using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using Microsoft.Win32;

namespace LorlaRio.FrameworkExceptions.Util
{
    /// <summary>
    /// Gives some process DPI utilities.
    /// </summary>
    public static class DpiProcessUtils
    {
        /// <summary>
        /// Values that represent process DPI awareness.
        /// </summary>
        internal enum PROCESS_DPI_AWARENESS
        {
            PROCESS_DPI_UNAWARE = 0,
            PROCESS_SYSTEM_DPI_AWARE = 1,
            PROCESS_PER_MONITOR_DPI_AWARE = 2
        }

        private static Version? _OSVersion;
        private static Version OSVersion
        {
            get
            {
                // Read once and cached; any failure, including a missing key or value, which makes
                // ToString throw, falls back to Environment.OSVersion.
                if(_OSVersion is null)
                {
                    try
                    {
                        // Diese Funktion gibt es erst ab Windows 10
                        // In dem Registry-Key gibt es die Werte "CurrentMajorVersionNumber/CurrentMinorVersionNumber", die sind aber immer 0
                        // Erst CurrentBuild enthält den richtigen Wert, z.B. 22000 für Windows 11.
                        // Wow6432Node macht in diesem Zusammenhang daher auch keinen Unterschied
                        using(RegistryKey key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Wow6432Node\Microsoft\Windows NT\CurrentVersion"))
                        {
                            string major = key.GetValue("CurrentMajorVersionNumber").ToString();
                            string minor = key.GetValue("CurrentMinorVersionNumber").ToString();
                            string build = key.GetValue("CurrentBuild").ToString();
                            string revision = key.GetValue("UBR").ToString();
                            // The parse can fail, for example when a value is empty, and then
                            // Environment.OSVersion is used instead.
                            if(Version.TryParse(major + "." + minor + "." + build + "." + revision, out Version? osVersion))
                            {
                                // Beispielhaft für Windows 11 OS-Version 10.0.22621.1992
                                _OSVersion = osVersion;
                            }
                            else
                            {
                                // Fallback
                                _OSVersion = Environment.OSVersion.Version;
                            }
                        }
                    }
                    catch 
                    {
                        // Fallback: Entspricht dem bekannten (und kryptisch überschriebenen) Verhalten von GetVersionEx
                        _OSVersion = Environment.OSVersion.Version;
                    }
                }

                return _OSVersion;
            }
        }

        /// <summary>
        /// Shcore.dll only exists from Windows 8.1 (6.3) on, so this is only called after the
        /// version check below.
        /// </summary>
        [DllImport("Shcore.dll")]
        private static extern uint SetProcessDpiAwareness(PROCESS_DPI_AWARENESS awareness);

        /// <summary>
        /// Sets the process as DPI aware (called from major version 6 on).
        /// Otherwise the icons are blurry due to upscale.
        /// </summary>
        /// <returns>True, on success, otherwise false.</returns>
        #pragma warning disable SYSLIB1054
        [DllImport("user32.dll")]
        private static extern bool SetProcessDPIAware();
        #pragma warning restore SYSLIB1054

        /// <summary>
        /// Init Process DPI. Switch off if special command or file exists.
        /// </summary>
        public static void InitProcessDPI()
        {
            // The scaling is switched off on request by a command line switch or a marker file.
            if((OSVersion >= new Version(6, 3)) && (Environment.GetCommandLineArgs().Any(arg => @"\nodpi".Equals(arg,StringComparison.OrdinalIgnoreCase) || "--nodpi".Equals(arg, StringComparison.OrdinalIgnoreCase) ) || File.Exists(@"no-dpi-scaling"))) {
                // The OS version condition covers the switch and the 'no-dpi-scaling' file, since
                // Shcore.dll is missing before Windows 8.1.
                SetProcessDpiAwareness(PROCESS_DPI_AWARENESS.PROCESS_DPI_UNAWARE);
            } 
            else if(OSVersion.Major >= 6)
            {
                // Below this branch the process is marked system DPI aware, so Windows does not
                // stretch the bitmap and blur the icons.
                SetProcessDPIAware();
            }
        }
    }
}
