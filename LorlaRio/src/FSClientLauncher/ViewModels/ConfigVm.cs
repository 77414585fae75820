/*
 * View model for the configuration dialog, shared as one static instance. Each setting property
 * reads its value from ConfigService on the first get, caches it in a nullable field, and writes
 * changes back to ConfigService on set. Enum settings held as text ignore values that do not
 * parse. JVM argument text is shown one argument per line and split back into trimmed lines on
 * change. The two proxy booleans act as a pair of exclusive choices over one ProxyMode value.
 */
using LorlaRio.FSClientLauncher.Base;
using LorlaRio.FSClientLauncher.Enums;
using LorlaRio.FSClientLauncher.Services;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Windows.Input;
using ALRATO.Shared;
using ALRATO.Shared.Util;

namespace LorlaRio.FSClientLauncher.ViewModels
{
	public class ConfigVm : BaseVm
	{
		public static ConfigVm Get { get; } = new ConfigVm();

		private bool? displayConsole;
		public bool DisplayConsole
		{
			get
			{
				// Null means not yet loaded; the first get copies the stored setting into the
				// field.
				displayConsole ??= ConfigService.Get.DisplayConsole;
				return displayConsole.Value;
			}
			set
			{
				// ConfigService is written on every set, whether or not the value changed.
				SetValue(ref displayConsole, value);
				ConfigService.Get.DisplayConsole = value;
			}
		}

		private int? cacheCleanDays;
		public int CacheCleanDays
		{
			get
			{
				cacheCleanDays ??= ConfigService.Get.CacheCleanDays;
				return cacheCleanDays.Value;
			}
			set
			{
				SetValue(ref cacheCleanDays, value);
				ConfigService.Get.CacheCleanDays = value;
			}
		}
		private string traceLevel;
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
				// Text that is not a SourceLevels name is dropped silently, leaving both the
				// stored level and the field unchanged; numeric strings also parse, since
				// Enum.TryParse accepts them.
				if (Enum.TryParse<SourceLevels>(value, out var lvl))
				{
					ConfigService.Get.TraceLevel = lvl;
					SetValue(ref traceLevel, value);
				}
			}
		}


		private string useJavaVersion;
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
				// Same rule as TraceLevel: text that does not parse leaves the setting untouched.
				if (Enum.TryParse<Enums.UseJavaVersion>(value, out var lvl))
				{
					ConfigService.Get.UseJavaVersion = lvl;
					SetValue(ref useJavaVersion, value);
				}
			}
		}

		private string javaVmArguments;
		public string JavaVmArguments
		{
			get
			{
				// Stored arguments are joined one per line for display, e.g. ["-Xmx2g", "-Dx=1"]
				// becomes two lines.
				javaVmArguments ??= string.Join(Environment.NewLine, ConfigService.Get.JavaVmArguments);
				return javaVmArguments;
			}
			set
			{
				// ConfigService is written only when SetValue returns true.
				if (SetValue(ref javaVmArguments, value))
				{
					ConfigService.Get.JavaVmArguments = SplitVmArguments(value);
				}
			}
		}

		private string java8VmArguments;

		public string Java8VmArguments
		{
			get
			{
				java8VmArguments ??= string.Join(Environment.NewLine, ConfigService.Get.Java8VmArguments);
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

		private string java11VmArguments;
		public string Java11VmArguments
		{
			get
			{
				java11VmArguments ??= string.Join(Environment.NewLine, ConfigService.Get.Java11VmArguments);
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

		private string java21VmArguments;
		public string Java21VmArguments
		{
			get
			{
				java21VmArguments ??= string.Join(Environment.NewLine, ConfigService.Get.Java21VmArguments);
				return java21VmArguments;
			}
			set
			{
				if (SetValue(ref java21VmArguments, value))
				{
					ConfigService.Get.Java21VmArguments = SplitVmArguments(value);
				}
			}
		}

		/// <summary>
		/// Splits on CR and LF separately, so a CRLF pair yields an empty piece that is dropped
		/// along with other blank lines, and each kept line is trimmed. E.g. " -Xmx2g\r\n\r\n-Dx=1
		/// " gives ["-Xmx2g", "-Dx=1"]. Null or empty input gives an empty array.
		/// </summary>
		private static string[] SplitVmArguments(string value)
		{
			var jvmArgs = new string[] { };
			if (!string.IsNullOrEmpty(value))
			{
				jvmArgs = value
								.Split(new char[] { '\r', '\n' })
								.Where(arg => !string.IsNullOrWhiteSpace(arg))
								.Select(arg => arg.Trim())
								.ToArray();
			}
			return jvmArgs;
		}

		private ProxyModes? proxyMode;
		/// <summary>
		/// Protected, so outside code reaches it through ProxyModeDirect and ProxyModeWindows.
		/// </summary>
		protected ProxyModes ProxyMode
		{
			get
			{
				proxyMode ??= ConfigService.Get.ProxyMode;
				return proxyMode.Value;
			}
			set
			{
				if (SetValue(ref proxyMode, value))
				{
					ConfigService.Get.ProxyMode = value;
					// Both flags are raised because switching the mode turns one on and the other
					// off.
					FirePropertyChanged(nameof(ProxyModeDirect));
					FirePropertyChanged(nameof(ProxyModeWindows));
				}
			}
		}
		public bool ProxyModeDirect
		{
			get => ProxyMode == ProxyModes.Direct;
			// Setting false is ignored, so clearing one flag never changes the mode; only setting
			// the other flag to true does.
			set { if (value) { ProxyMode = ProxyModes.Direct; } }
		}
		public bool ProxyModeWindows
		{
			get => ProxyMode == ProxyModes.Windows;
			set { if (value) { ProxyMode = ProxyModes.Windows; } }
		}

		public string Version
		{
			get => VersionUtilities.GetAssemblyDisplayVersion();
		}
		public string CacheFolderPath => CacheService.Get.CacheFolderPath;

		public string LogFolderPath => ConsoleService.Get.LogFolderPath;
		public IEnumerable<string> TraceLevels
		{
			// Only these four levels are offered, although the setter accepts any SourceLevels
			// name.
			get => new[] { SourceLevels.Error.ToString(), SourceLevels.Warning.ToString(), SourceLevels.Information.ToString(), SourceLevels.Verbose.ToString() };
		}
		public IEnumerable<string> UseJavaVersions
		{
			get => new[]
			{
				Enums.UseJavaVersion.Recommended.ToString(),
				Enums.UseJavaVersion.Supported.ToString(),
				Enums.UseJavaVersion.Experimental.ToString()
			};
		}

		/// <summary>
		/// Passes 0 to CleanupCache rather than the configured CacheCleanDays.
		/// </summary>
		public ICommand CleanCacheCommand { get; } = new DelegateCommand(obj => CacheService.Get.CleanupCache(0));

		public ICommand ShowHelpCommand { get; } = new DelegateCommand(obj => FSDocsUtil.OpenOnlineHelp(new HelpTopic("fsclientlauncher/fsclientlauncher-configuration")));
	}
}
