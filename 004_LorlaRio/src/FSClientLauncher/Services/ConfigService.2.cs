using LorlaRio.FSClientLauncher.Enums;
using Newtonsoft.Json.Linq;
using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.CompilerServices;

namespace LorlaRio.FSClientLauncher.Services
{
    /// <summary>
    /// Settings live in UserPath\launcherconfig.json. Each property is read lazily once and then
    /// cached in its nullable field; the JSON key is the property name, taken from
    /// CallerMemberName.
    /// </summary>
    public class ConfigService
    {
        public static readonly ConfigService Get = new ConfigService();

        private bool? displayConsole = null;
        private int? cacheCleanDays = null;
        private UseJavaVersion? useJavaVersion = null;
        private string[] javaVmArguments = null;
        private string[] java8VmArguments = null;
        private string[] java11VmArguments = null;
        private SourceLevels? traceLevel = null;
        private ProxyModes? proxyMode = null;

        private ConfigService()
        {
            this.UserPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "FSClientLauncher");
            this.LocalappdataPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "FSClientLauncher");
            this.ConfigPath = Path.Combine(this.UserPath, "launcherconfig.json");
        }

        public string LocalappdataPath { get; }
        public string UserPath { get; }

        private string ConfigPath { get; }

        /// <summary>
        /// A setter updates the cached value even if writing the file fails; the failure is only
        /// traced.
        /// </summary>
        public bool DisplayConsole
        {
            get
            {
                if (this.displayConsole == null)
                {
                    this.displayConsole = this.ReadConfigValue<bool>(false);
                }

                return this.displayConsole.Value;
            }
            set
            {
                this.displayConsole = value;
                this.WriteConfigValue(value);
            }
        }

        public int CacheCleanDays
        {
            get
            {
                if (this.cacheCleanDays == null)
                {
                    // Defaults to 30 days; zero or less makes CleanupCache clear everything.
                    this.cacheCleanDays = this.ReadConfigValue<int>(30);
                }

                return this.cacheCleanDays.Value;
            }
            set
            {
                this.cacheCleanDays = value;
                this.WriteConfigValue(value);
            }
        }

        public UseJavaVersion UseJavaVersion
        {
            get
            {
                if (this.useJavaVersion == null)
                {
                    this.useJavaVersion = this.ReadConfigValue<UseJavaVersion>(UseJavaVersion.Recommended);
                }

                return this.useJavaVersion.Value;
            }
            set
            {
                this.useJavaVersion = value;
                this.WriteConfigValue(value);
            }
        }

        /// <summary>
        /// The arrays are returned by reference, so changing their elements changes the cached
        /// value without saving it.
        /// </summary>
        public string[] JavaVmArguments
        {
            get
            {
                if (this.javaVmArguments == null)
                {
                    this.javaVmArguments = this.ReadConfigValue<string[]>(new string[] { });
                }

                return this.javaVmArguments;
            }
            set
            {
                this.javaVmArguments = value;
                this.WriteConfigValue(value);
            }
        }

        public string[] Java8VmArguments
        {
            get
            {
                if (this.java8VmArguments == null)
                {
                    this.java8VmArguments = this.ReadConfigValue<string[]>(new string[] { });
                }

                return this.java8VmArguments;
            }
            set
            {
                this.java8VmArguments = value;
                this.WriteConfigValue(value);
            }
        }

        public string[] Java11VmArguments
        {
            get
            {
                if (this.java11VmArguments == null)
                {
                    this.java11VmArguments = this.ReadConfigValue<string[]>(new string[] { });
                }

                return this.java11VmArguments;
            }
            set
            {
                this.java11VmArguments = value;
                this.WriteConfigValue(value);
            }
        }

        public SourceLevels TraceLevel
        {
            get
            {
                if (this.traceLevel == null)
                {
                    this.traceLevel = this.ReadConfigValue<SourceLevels>(SourceLevels.Error );
                }

                return this.traceLevel.Value;
            }
            set
            {
                this.traceLevel = value;
                this.WriteConfigValue(value);
            }
        }

        public ProxyModes ProxyMode
        {
            get
            {
                if (this.proxyMode == null)
                {
                    this.proxyMode = this.ReadConfigValue<ProxyModes>(ProxyModes.Direct);
                }

                return this.proxyMode.Value;
            }
            set
            {
                this.proxyMode = value;
                this.WriteConfigValue(value);
            }
        }

        /// <summary>
        /// A missing file, invalid JSON, a missing key or a value that cannot be converted all give
        /// defaultValue; this never throws.
        /// </summary>
        private T ReadConfigValue<T>(T defaultValue, [CallerMemberName] string key = null)
        {
            if (!File.Exists(this.ConfigPath))
                return defaultValue;

            try
            {
                var configData = File.ReadAllText(this.ConfigPath);
                var jsonConfig = JObject.Parse(configData);

                var jProperty = jsonConfig.Property(key);
                if (jProperty == null)
                    return defaultValue;

                return jProperty.Value.ToObject<T>();
            }
            catch
            {
                return defaultValue;
            }
        }

        /// <summary>
        /// Re-reads the file under a mutex so that keys written by other processes are kept; only
        /// this key is replaced.
        /// </summary>
        private void WriteConfigValue<T>(T newValue, [CallerMemberName] string key = null)
        {
            try
            {
                // Prohibitively lock
                using (FSUtils.GetMutex(ConfigPath))
                {
                    JObject jsonConfig;
                    if (File.Exists(this.ConfigPath))
                    {
                        var configData = File.ReadAllText(this.ConfigPath);
                        jsonConfig = JObject.Parse(configData);
                    }
                    else
                    {
                        jsonConfig = new JObject();
                    }

                    // remove old
                    if (jsonConfig.Property(key) != null)
                        jsonConfig.Remove(key);

                    // Add new
                    jsonConfig.Add(new JProperty(key, newValue));
                    Directory.CreateDirectory(Path.GetDirectoryName(this.ConfigPath));
                    File.WriteAllText(ConfigPath, jsonConfig.ToString());
                }
            }
            catch (Exception ex)
            {
                Trace.TraceError(ex.ToString());
            }
        }
    }
}
