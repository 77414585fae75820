/*
 * Picks the Java runtime the client runs on and reports that runtime's CPU architecture.
 * GetRuntime narrows the broker's Java versions by the configured UseJavaVersion mode and by the
 * launcher's own version list, then takes the highest match. It builds a JavaRuntime from a
 * bundled jdkN or jre8 folder under the application directory, or from an FSCL_ environment
 * variable that replaces that folder. GetArchitecture runs the runtime's java.exe, reads its
 * os.arch property and maps it to x86 or amd64.
 */
using LorlaRio.FSClientLauncher.Enums;
using LorlaRio.FSClientLauncher.Model;
using ALRATO.Hosting.Broker.Model;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;

namespace LorlaRio.FSClientLauncher.Services
{
	public class JavaRuntimeService
	{
		public static readonly JavaRuntimeService Get = new JavaRuntimeService();

		private JavaRuntimeService() { }


		public JavaRuntime GetRuntime(IEnumerable<ApiJavaVersion> javaVersions)
		{
			// Only these major versions have a branch in the final switch, so a broker version
			// outside this list can never be chosen, even in Experimental mode.
			int[] supportedJavaVersions = new int[] { 8, 11, 21 };
			int javaVersionNumber;
			// An empty broker list skips the config filter and falls back to Java 8, so
			// UseJavaVersion only matters when the broker reports versions.
			if (javaVersions.Count() == 0)
			{
				Trace.TraceInformation("Supported Java-Versions: No Information from Broker-Application. Java 8 is used.");
				javaVersionNumber = 8;
			}
			else
			{
				Trace.TraceInformation("Java Versions supported by Broker Application: " + String.Join(", ", javaVersions));

				IEnumerable<ApiJavaVersion> versions;
				switch (ConfigService.Get.UseJavaVersion)
				{
					case UseJavaVersion.Recommended:
						versions = javaVersions.Where(v => v.ReleaseState == JavaReleaseState.Recommended);
						break;
					case UseJavaVersion.Supported:
						// Accepts None, Supported and Recommended, so only entries with some other
						// release state are dropped.
						versions = javaVersions.Where(v => v.ReleaseState == JavaReleaseState.None || v.ReleaseState == JavaReleaseState.Supported || v.ReleaseState == JavaReleaseState.Recommended);
						break;
					case UseJavaVersion.Experimental:
						versions = javaVersions;
						break;
					default:
						Trace.TraceWarning("Unsupported config value UseJavaVersion = '" + ConfigService.Get.UseJavaVersion.ToString() + "' (" + ((int)ConfigService.Get.UseJavaVersion) + ") 'Recommended' is used.");
						// Unknown config values get the Recommended filter after the warning.
						goto case UseJavaVersion.Recommended;
				}

				// Example: in Supported mode with broker entries 8 (Supported), 11 (Recommended)
				// and 17 (Supported), all three pass the state filter, 17 is dropped as not in the
				// launcher's list and 11 is picked as the highest left.
				var chosenVersion = versions
					.Where(v => supportedJavaVersions.Contains(v.Version))
					.OrderByDescending(v => v.Version)
					.FirstOrDefault();

				// Reached when the mode filter or the launcher's list removes every entry, for
				// example Recommended mode with no Recommended entry.
				if (chosenVersion == null)
				{
					throw new Exception(
							"No supported Java Version found." + "\r\n"
							+ " - Java Versions supported by Broker Application: " + String.Join(", ", javaVersions) + " " + "\r\n"
							+ " - Java Versions supported by Client Launcher: " + String.Join(", ", supportedJavaVersions) + " " + "\r\n"
							+ string.Format(" - Configured Use Java Version: {0}", ConfigService.Get.UseJavaVersion)
							);
				}

				javaVersionNumber = chosenVersion.Version;
				Trace.TraceInformation(string.Format("Used Java Version: {0}", javaVersionNumber));
			}

			switch (javaVersionNumber)
			{
				case 8:
					return GetJava8Runtime();
				case 11:
				case 21:
					return GetJDKRuntime(javaVersionNumber);
				default:
					throw new Exception("Unsupported Java Version " + javaVersionNumber);
			}
		}

		private static JavaRuntime GetJDKRuntime(int javaVersionNumber)
		{
			string javaHome = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "jdk" + javaVersionNumber);

			// The bundled folder may hold a jdk* subfolder, and the first one with bin\javaw.exe
			// becomes the home. This enumeration runs before the override check, so the bundled
			// jdkN folder must exist even when an environment variable is set.
			var subDir = Directory.EnumerateDirectories(javaHome, "jdk*").FirstOrDefault(dir => File.Exists(Path.Combine(javaHome, dir, "bin", "javaw.exe")));
			if (!String.IsNullOrEmpty(subDir))
			{
				javaHome = Path.Combine(javaHome, subDir);
			}

			// optionally replace with external JDK if environment variable is set to a valid path
			// FSCL_JDK11 for Java 11, FSCL_JDK21 for Java 21
			var versionJavaHome = GetJavaRuntimeFromEnvironmentVariables("FSCL_JDK" + javaVersionNumber);
			// A valid override replaces the bundled home completely.
			if (!String.IsNullOrEmpty(versionJavaHome))
				javaHome = versionJavaHome;

			// Any version other than 11 gets the Java 21 VM arguments, and GetRuntime only sends
			// 11 or 21 here.
			return new JavaRuntime(Path.Combine(javaHome, "bin", "javaw.exe"), javaVersionNumber == 11 ? ConfigService.Get.Java11VmArguments : ConfigService.Get.Java21VmArguments);
		}

		private static JavaRuntime GetJava8Runtime()
		{
			string javaHome = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "jre8");

			// Same lookup as for the JDKs, but under jre8 and for update* subfolders.
			var subDir = Directory.EnumerateDirectories(javaHome, "update*").FirstOrDefault(dir => File.Exists(Path.Combine(javaHome, dir, "bin", "javaw.exe")));
			if (!String.IsNullOrEmpty(subDir))
			{
				javaHome = Path.Combine(javaHome, subDir);
			}

			// optionally replace with external JRE if environment variable is set to a valid path
			// FSCL_JRE8 for Java 8
			var versionJavaHome = GetJavaRuntimeFromEnvironmentVariables("FSCL_JRE8");
			if (!String.IsNullOrEmpty(versionJavaHome))
				javaHome = versionJavaHome;

			return new JavaRuntime(Path.Combine(javaHome, "bin", "javaw.exe"), ConfigService.Get.Java8VmArguments);
		}

		/// <summary>
		/// Returns null when the variable is unset or empty, so callers keep the bundled runtime. A
		/// set variable whose folder lacks bin\javaw.exe throws instead of falling back.
		/// </summary>
		private static string GetJavaRuntimeFromEnvironmentVariables(string variableName)
		{
			var path = Environment.GetEnvironmentVariable(variableName);
			if (!string.IsNullOrEmpty(path))
			{
				if (!File.Exists(Path.Combine(path, "bin", "javaw.exe")))
				{
					throw new Exception("Java runtime path from environment variable '" + variableName + "=" + path + "' does not contain the JVM Launcher 'bin/javaw.exe'.");
				}

				return path;
			}

			return null;
		}

		const string ARCH_x86 = "x86"; // Intel x86 32Bit
		const string ARCH_i386 = "i386"; // Intel x86 32Bit
		const string ARCH_x64 = "amd64"; // Intel x86 64Bit
		const string ARCH_x86_64 = "x86_64"; // Intel x86 64Bit
		/// <summary>
		/// Maps aliases so callers see only two names: i386 becomes x86 and x86_64 becomes amd64. A
		/// missing java.exe, a failed run or any other value gives an empty string rather than
		/// null.
		/// </summary>
		public static string GetArchitecture(JavaRuntime runtime)
		{
			// Lowercased first, so a reported "AMD64" still matches.
			var arch = ReadArchitecture(runtime)?.ToLowerInvariant();
			switch (arch)
			{
				case ARCH_x86:
				case ARCH_x64:
					return arch;
				case ARCH_i386:
					return ARCH_x86;
				case ARCH_x86_64:
					return ARCH_x64;
				default:
					return String.Empty;
			}
		}

		private static string ReadArchitecture(JavaRuntime runtime)
		{
			const string ARCH_PROPERTY_PREFIX = "os.arch = ";

			// Looks for java.exe in the same bin folder as javaw.exe, and without it no
			// architecture is reported.
			var javaExecutable = Path.Combine(Path.GetDirectoryName(runtime.JavawExePath), "java.exe");
			if (!File.Exists(javaExecutable))
				return null;

			ProcessStartInfo startInfo = new ProcessStartInfo
			{
				FileName = javaExecutable,
				Arguments = "-XshowSettings:properties -version",
				UseShellExecute = false,
				WindowStyle = ProcessWindowStyle.Hidden,
				CreateNoWindow = true,
				RedirectStandardOutput = true,
				RedirectStandardError = true,
			};

			StringBuilder sb = new StringBuilder();
			// Both streams feed one buffer, so the prefix is found whichever stream carries the
			// settings. Blank lines are dropped.
			DataReceivedEventHandler outputHandler = (s, e) =>
			{
				var data = e.Data;
				if (!String.IsNullOrWhiteSpace(data))
					sb.AppendLine(data);
			};

			using (Process process = new Process())
			{
				process.StartInfo = startInfo;
				process.OutputDataReceived += outputHandler;
				process.ErrorDataReceived += outputHandler;
				process.Start();
				process.BeginOutputReadLine();
				process.BeginErrorReadLine();
				// The parameterless WaitForExit also waits for the asynchronous readers to reach
				// end of stream, so sb is complete before it is parsed below.
				process.WaitForExit();
				if (process.ExitCode != 0)
					return null;
			}

			using (StringReader reader = new StringReader(sb.ToString()))
			{
				string line;
				while ((line = reader.ReadLine()) != null)
				{
					var trimmedRow = line.Trim();
					// Example: the line "    os.arch = amd64" is trimmed and yields "amd64".
					if (trimmedRow.StartsWith(ARCH_PROPERTY_PREFIX))
					{
						return trimmedRow.Substring(ARCH_PROPERTY_PREFIX.Length);
					}
				}
			}
			return null;
		}
	}
}
