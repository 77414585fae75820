using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Security.Policy;
using System.Windows.Input;
using LorlaRio.FSClientLauncher.Base;
using LorlaRio.FSClientLauncher.Enums;
using LorlaRio.FSClientLauncher.Services;

namespace LorlaRio.FSClientLauncher.ViewModels
{
    /// <summary>
    /// Bindable settings for the dialog. Each value is read from ConfigService on first access,
    /// then cached; each set writes straight through to ConfigService.
    /// </summary>
    public class ConfigVm : BaseVm
    {
        /// <summary>
        /// There is one shared instance, so cached values last for the whole process.
        /// </summary>
        public static ConfigVm Get { get; } = new ConfigVm();

        /// <summary>
        /// Null means the value has not been loaded from ConfigService yet.
        /// </summary>
        private bool? displayConsole = null;
        private int? cacheCleanDays = null;
        private string traceLevel = null;
        private string useJavaVersion = null;
        private string javaVmArguments = null;
        private string java8VmArguments = null;
        private string java11VmArguments = null;
        private ProxyModes? proxyMode = null;

        public bool DisplayConsole
        {
            get
            {
                if (!displayConsole.HasValue)
                {
                    displayConsole = ConfigService.Get.DisplayConsole;
                }

                return displayConsole.Value;
            }
            set
            {
                // The value is written even when SetValue reports no change, unlike the VM
                // argument setters.
                SetValue(ref displayConsole, value);

                ConfigService.Get.DisplayConsole = value;
            }
        }

        public int CacheCleanDays
        {
            get
            {
                if (!cacheCleanDays.HasValue)
                {
                    cacheCleanDays = ConfigService.Get.CacheCleanDays;
                }

                return cacheCleanDays.Value;
            }
            set
            {
                SetValue(ref cacheCleanDays, value);

                ConfigService.Get.CacheCleanDays = value;
            }
        }

        public string TraceLevel
        {
            get
            {
                if (traceLevel == null)
                {
                    traceLevel = ConfigService.Get.TraceLevel.ToString();
                }

                return traceLevel;
            }
            set
            {
                // Text that does not parse as a SourceLevels name is ignored, and the stored value
                // and cache stay as they were.
                if (Enum.TryParse<SourceLevels>(value, out var level))
                {
                    ConfigService.Get.TraceLevel = level;
                    SetValue(ref traceLevel, value);
                }
            }
        }

        public string UseJavaVersion
        {
            get
            {
                if (useJavaVersion == null)
                {
                    useJavaVersion = ConfigService.Get.UseJavaVersion.ToString();
                }

                return useJavaVersion;
            }
            set
            {
                // Text that does not parse as a UseJavaVersion name is ignored; nothing is stored.
                if (Enum.TryParse<Enums.UseJavaVersion>(value, out var level))
                {
                    ConfigService.Get.UseJavaVersion = level;
                    SetValue(ref useJavaVersion, value);
                }
            }
        }

        public string JavaVmArguments
        {
            get
            {
                if (javaVmArguments == null)
                {
                    // Stored arguments are shown one per line; the setter splits them back apart.
                    javaVmArguments = string.Join(Environment.NewLine, ConfigService.Get.JavaVmArguments);
                }

                return javaVmArguments;
            }
            set
            {
                // ConfigService is written only when the text actually changed.
                if (SetValue(ref javaVmArguments, value))
                {
                    ConfigService.Get.JavaVmArguments = SplitVmArguments(value);
                }
            }
        }

        public string Java8VmArguments
        {
            get
            {
                if (java8VmArguments == null)
                {
                    java8VmArguments = string.Join(Environment.NewLine, ConfigService.Get.Java8VmArguments);
                }

                return java8VmArguments;
            }
            set
            {
                if (SetValue(ref java8VmArguments, value))
                {
                    ConfigService.Get.Java8VmArguments = SplitVmArguments(value);
                }
            }
        }

        public string Java11VmArguments
        {
            get
            {
                if (java11VmArguments == null)
                {
                    java11VmArguments = string.Join(Environment.NewLine, ConfigService.Get.Java11VmArguments);
                }

                return java11VmArguments;
            }
            set
            {
                if (SetValue(ref java11VmArguments, value))
                {
                    ConfigService.Get.Java11VmArguments = SplitVmArguments(value);
                }
            }
        }

        /// <summary>
        /// Splits the text on CR and LF, drops blank lines and trims each entry. Example:
        /// "-Xmx1g\r\n\r\n  -Dx=1 " gives ["-Xmx1g", "-Dx=1"]. Null or empty text gives an empty
        /// array.
        /// </summary>
        private static string[] SplitVmArguments(string value)
        {
            var output = new string[0];

            if (!string.IsNullOrEmpty(value))
            {
                // Splitting on each character leaves empty entries between CR and LF; the Where
                // clause removes them.
                output = value.Split(new[] { '\r', '\n' })
                    .Where(arg => !string.IsNullOrWhiteSpace(arg))
                    .Select(arg => arg.Trim())
                    .ToArray();
            }

            return output;
        }

        protected ProxyModes ProxyMode
        {
            get
            {
                if (!proxyMode.HasValue)
                {
                    proxyMode = ConfigService.Get.ProxyMode;
                }

                return proxyMode.Value;
            }
            set
            {
                // Both radio button properties depend on ProxyMode, so a change must raise a
                // notification for each of them.
                if (SetValue(ref proxyMode, value))
                {
                    ConfigService.Get.ProxyMode = value;
                    FirePropertyChanged(nameof(ProxyModeDirect));
                    FirePropertyChanged(nameof(ProxyModeWindows));
                }
            }
        }

        public bool ProxyModeDirect
        {
            get => ProxyMode == ProxyModes.Direct;
            // Setting false is ignored, because the radio button being checked is what chooses the
            // mode.
            set { if (value) { this.ProxyMode = ProxyModes.Direct; } }
        }

        public bool ProxyModeWindows
        {
            get => ProxyMode == ProxyModes.Windows;
            set { if (value) { this.ProxyMode = ProxyModes.Windows; } }
        }

        public string Version
        {
            get => FrameworkExceptions.VersionUtilities.GetAssemblyDisplayVersion();
        }

        public string CacheFolderPath => CacheService.Get.CacheFolderPath;

        public string LogFolderPath => ConsoleService.Get.LogFolderPath;

        /// <summary>
        /// Only these four levels are offered, though the setter accepts any SourceLevels name.
        /// </summary>
        public IEnumerable<string> TraceLevels => new[] { SourceLevels.Error, SourceLevels.Warning, SourceLevels.Information, SourceLevels.Verbose }.Select(arg => arg.ToString());

        public IEnumerable<string> UseJavaVersions => new[] { Enums.UseJavaVersion.Recommended, Enums.UseJavaVersion.Supported, Enums.UseJavaVersion.Experimental }.Select(arg => arg.ToString());

        /// <summary>
        /// Passing 0 asks CleanupCache to clean using zero days instead of the configured
        /// CacheCleanDays.
        /// </summary>
        public ICommand CleanCacheCommand { get; } = new DelegateCommand(obj => CacheService.Get.CleanupCache(0));

        public ICommand ShowHelpCommand { get; } = new DelegateCommand(obj => FrameworkExceptions.Util.FSDocsUtil.OpenOnlineHelp(new FrameworkExceptions.HelpTopic("fsclientlauncher/fsclientlauncher-configuration")));
    }
}
