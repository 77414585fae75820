/*
 * Reads and writes launcher settings kept as one JSON object in launcherconfig.json under the
 * roaming app data folder, and provides the app data paths other services build on. Each property
 * caches its value in a nullable field: the first read loads it from the file or falls back to a
 * default, and a setter updates the field and rewrites the file. The JSON key is the property
 * name, supplied through CallerMemberName. UpdateAppDataDirectories moves a legacy folder only
 * while the new one is absent.
 */
using LorlaRio.FSClientLauncher.Enums;
using Newtonsoft.Json.Linq;
using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.CompilerServices;
using ALRATO.Shared;

namespace LorlaRio.FSClientLauncher.Services
{
    public class ConfigService
    {
        /// <summary>
        /// Null means not loaded yet; after a getter fills a field, later reads do not touch the
        /// file.
        /// </summary>
        private bool? displayConsole;
        private int? cacheCleanDays;
        private UseJavaVersion? useJavaVersion;
        private string[] javaVmArguments;
        private string[] java8VmArguments;
        private string[] java11VmArguments;
        private string[] java21VmArguments;
        private SourceLevels? traceLevel;
        private ProxyModes? proxyMode;

        public static readonly ConfigService Get = new ConfigService();

        private ConfigService()
        {
            // The roaming path holds the config file and the log folder; the local path holds the
            // jar cache.
            AppDataPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "solnomex Group", "FS Client Launcher");
            LocalAppDataPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "solnomex Group", "FS Client Launcher");
            ConfigPath = Path.Combine(AppDataPath, "launcherconfig.json");
        }

        public string AppDataPath { get;  }
        public string LocalAppDataPath { get;  }
        string ConfigPath { get;  }

        public bool DisplayConsole
        {
            get
            {
                if (displayConsole == null)
                    displayConsole = ReadConfigValue<bool>(false);
                return displayConsole.Value;
            }
            set
            {
                displayConsole = value;
                WriteConfigValue(value);
            }
        }

        /// <summary>
        /// Defaults to 30; CleanupCache treats zero or less as removing the whole cache.
        /// </summary>
        public int CacheCleanDays
        {
            get
            {
                if (cacheCleanDays == null)
                    cacheCleanDays = ReadConfigValue<int>(30);
                return cacheCleanDays.Value;
            }
            set
            {
                cacheCleanDays = value;
                WriteConfigValue(value);
            }
        }

        public UseJavaVersion UseJavaVersion
        {
            get
            {
                if (useJavaVersion == null)
                    useJavaVersion = ReadConfigValue(UseJavaVersion.Recommended);
                return useJavaVersion.Value;
            }
            set
            {
                useJavaVersion = value;
                WriteConfigValue(value);
            }
        }

        public string[] JavaVmArguments
        {
            get
            {
                if (javaVmArguments == null)
                    javaVmArguments = ReadConfigValue(new string[0]);
                return javaVmArguments;
            }
            set
            {
                javaVmArguments = value;
                WriteConfigValue(value);
            }
        }

        public string[] Java8VmArguments
        {
            get
            {
                if (java8VmArguments == null)
                    java8VmArguments = ReadConfigValue(new string[0]);
                return java8VmArguments;
            }
            set
            {
                java8VmArguments = value;
                WriteConfigValue(value);
            }
        }

        public string[] Java11VmArguments
        {
            get
            {
                if (java11VmArguments == null)
                    java11VmArguments = ReadConfigValue(new string[0]);
                return java11VmArguments;
            }
            set
            {
                java11VmArguments = value;
                WriteConfigValue(value);
            }
        }

        public string[] Java21VmArguments
        {
            get
            {
                if (java21VmArguments == null)
                    java21VmArguments = ReadConfigValue(new string[0]);
                return java21VmArguments;
            }
            set
            {
                java21VmArguments = value;
                WriteConfigValue(value);
            }
        }

        public SourceLevels TraceLevel
        {
            get
            {
                if (traceLevel == null)
                    traceLevel = ReadConfigValue(SourceLevels.Error);
                return traceLevel.Value;
            }
            set
            {
                traceLevel = value;
                WriteConfigValue(value);
            }
        }

        public ProxyModes ProxyMode
        {
            get
            {
                if (proxyMode == null)
                    proxyMode = ReadConfigValue(ProxyModes.Direct);
                return proxyMode.Value;
            }
            set
            {
                proxyMode = value;
                WriteConfigValue(value);
            }
        }



        /// <summary>
        /// The key defaults to the calling member's name, so the CacheCleanDays getter reads
        /// property "CacheCleanDays". Returns the default when the file or property is missing, or
        /// when parsing or converting to T fails. The file is read again on each call, without
        /// taking the lock.
        /// </summary>
        T ReadConfigValue<T>(T defaultValue, [CallerMemberName] string key = null)
        {
            if (!File.Exists(ConfigPath))
                return defaultValue;

            try
            {
                var root = JObject.Parse(File.ReadAllText(ConfigPath));
                var prop = root.Property(key);
                if (prop == null)
                    return defaultValue;
                else
                    return prop.Value.ToObject<T>();
            }
            catch
            {
                return defaultValue;
            }
        }

        /// <summary>
        /// Does read-modify-write under a lock named by the config path, so processes writing
        /// different keys keep each other's values. Removing before adding replaces the value and
        /// moves the key to the end. Failures, including an unreadable existing file, are only
        /// traced, while the setter's cached field already holds the new value.
        /// </summary>
        void WriteConfigValue<T>(T newValue, [CallerMemberName] string key = null)
        {
            try
            {
                using (FSUtils.GetMutex(ConfigPath))
                {
                    JObject root;
                    if (File.Exists(ConfigPath))
                    {
                        root = JObject.Parse(File.ReadAllText(ConfigPath));
                    }
                    else
                    {
                        root = new JObject();
                    }

                    if (root.Property(key) != null)
                    {
                        root.Remove(key);
                    }

                    root.Add(new JProperty(key, newValue));

                    Directory.CreateDirectory(Path.GetDirectoryName(ConfigPath));
                    File.WriteAllText(ConfigPath, root.ToString());
                }
            }
            catch (Exception ex)
            {
                Trace.TraceError(ex.ToString());
            }
        }


        /// <summary>
        /// Moves FSClientLauncher folders from the user profile and from local app data into the
        /// current roaming and local paths.
        /// </summary>
        public void UpdateAppDataDirectories()
        {
            UpdateDir(AppDataPath, () => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "FSClientLauncher"));
            UpdateDir(LocalAppDataPath, () => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "FSClientLauncher"));
        }

        private void UpdateDir(string currentDir, Func<string> getLegacyDir)
        {
            // Acts only while the new folder is missing, so a migration happens at most once, and
            // the legacy path is computed only in that case. The parent is created because the
            // move needs it. Move errors are ignored and leave the legacy folder in place.
            if (!Directory.Exists(currentDir))
            {
                // First start: we check if a legacy dir exists and rename it
                var legacydir = getLegacyDir();
                if (Directory.Exists(legacydir))
                {
                    try
                    {
                        Directory.CreateDirectory(Path.GetDirectoryName(currentDir));
                        Directory.Move(legacydir, currentDir);
                    }
                    catch { }
                }
            }
        }

    }
}
