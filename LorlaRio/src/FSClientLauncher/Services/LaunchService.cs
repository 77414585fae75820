/*
 * Drives one client launch, from a launch link or JSON file to a running Java process. Init parses
 * the start argument into launchInfo. Launch then fetches the broker's jar manifest and checks the
 * launcher version, picks the Java runtime and downloads jars in parallel. It also starts a
 * background splash image refresh, builds the JVM command line and blocks until the client exits.
 * launchInfo and javaRuntime are the shared state: Init must run before Launch, and the runtime
 * must be set before jars are downloaded or the client is started, because both steps throw
 * without it.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using System.Windows;
using LorlaRio.FSClientLauncher.Common;
using LorlaRio.FSClientLauncher.Model;
using ALRATO.Hosting.Broker.Model;
using ALRATO.Shared;
using Newtonsoft.Json;
using System.Collections.Specialized;
using System.Web;

namespace LorlaRio.FSClientLauncher.Services
{
	public class LaunchService
	{
		public static readonly LaunchService Get = new LaunchService();

		/// <summary>
		/// Put first on the JVM command line, this makes Java use the Windows root certificate
		/// store for TLS.
		/// </summary>
		private readonly static string[] JavaVmDefaultArguments = new string[]
		{
			"-Djavax.net.ssl.trustStoreType=Windows-ROOT"
		};

		/// <summary>
		/// Gets a value indicating whether this <see cref="LaunchService"/> instance is running.
		/// </summary>
		public bool IsRunning { get; private set; }


		/// <summary>
		/// Launch parameters as key/value pairs, null until Init succeeds, which Launch checks.
		/// </summary>
		private ApiFsClient launchInfo;

		/// <summary>
		/// Set by Launch, and DownloadJarFiles and StartClient throw while it is null.
		/// </summary>
		private JavaRuntime javaRuntime;

		private LaunchService() { }

		/// <summary> 
		/// Initializes the LaunchService 
		/// </summary>
		/// <param name="args"></param>
		public void Init(string[] args)
		{
			IsRunning = true;

			if (args == null || args.Length == 0)
			{
				throw new ArgumentException("No Arg specified");
			}

			// A plain Windows path such as C:\launch\client.json also parses as an absolute URI
			// with the file scheme, which routes it to the JSON branch below.
			bool isValidUri = Uri.TryCreate(args[0], UriKind.Absolute, out Uri uriResult);

			if (!isValidUri)
			{
				throw new ArgumentException("The argument is not a valid URI");
			}
			
			// For fsclientlauncher:launch?broker=X&language=en the local path is "launch" and the
			// query becomes a dictionary with keys broker and language. A repeated key arrives
			// with its values comma-joined by the NameValueCollection indexer.
			if (uriResult.Scheme == "fsclientlauncher" && uriResult.LocalPath == "launch")
			{
				NameValueCollection parameters = HttpUtility.ParseQueryString(uriResult.Query);
				launchInfo = new ApiFsClient(parameters.AllKeys.ToDictionary(k => k, k => parameters[k]));
			}
			else if (uriResult.Scheme == "file")
			{
				// Reads the raw argument as the path, and the file must hold a flat JSON object of
				// string values.
				var json = File.ReadAllText(args[0]);
				launchInfo = new ApiFsClient(JsonConvert.DeserializeObject<Dictionary<string, string>>(json));
			}
			else
			{
				throw new ArgumentException("The uri is invalid. Specify a filepath or an uri like fsclientlauncher:launch?...");
			}

			// init console redirection like ">log.txt". Must be called before any data from broker is processed.
			ConsoleService.Get.InitLogFile(launchInfo.Broker);
		}

		public async Task Launch()
		{
			try
			{
				// Calling Launch before a successful Init ends here, and the exception is only
				// traced like any other failure.
				if (launchInfo == null)
				{
					throw new ApplicationException("Launcher not initialized");
				}

				var brokerInfo = await DownloadBrokerInfo();

				// A failed version check skips the launch but still shuts the launcher down.
				if (ValidateBrokerInfo(brokerInfo))
				{
					// broker info should be valid
					javaRuntime = JavaRuntimeService.Get.GetRuntime(brokerInfo.JavaVersions);

					DownloadJarFiles(brokerInfo);

					DownloadUpdateSplashImage(brokerInfo);

					StartClient(brokerInfo);
				}
				// exit in launcher app
				Application.Current.Dispatcher.Invoke(() =>
				{
					Application.Current.Shutdown();
				});
			}
			catch (Exception ex)
			{
				Trace.TraceError(ex.ToString());
			}
			finally
			{
				// Runs on success and on failure, so IsRunning is false once Launch completes.
				IsRunning = false;
			}
		}

		private async Task<ApiJarDownload> DownloadBrokerInfo()
		{
			WebResponse response;
			try
			{
				// Use ApiController
				var request = WebFactory.CreateRequest(new Uri(new Uri(launchInfo.Broker), "api/jardownload"));
				request.ContentType = "application/json; charset=utf-8";
				response = await request.GetResponseAsync();
			}
			catch (WebException wex) when ((wex.Response as HttpWebResponse)?.StatusCode == HttpStatusCode.NotFound)
			{
				// Use ASHX Workaround for IIS <= 7.0
				var request = WebFactory.CreateRequest(new Uri(new Uri(launchInfo.Broker), "JarDownload.ashx"));
				request.ContentType = "application/json; charset=utf-8";
				response = await request.GetResponseAsync();
			}
			string content;
			using (StreamReader sr = new StreamReader(response.GetResponseStream()))
			{
				content = await sr.ReadToEndAsync();
			}

			// save cache in case broker was not reachable 
			CacheService.Get.SaveBrokerJson(launchInfo.Broker, content);

			// The raw JSON is cached before parsing, so a response that then fails to deserialize
			// is still stored.
			return JsonConvert.DeserializeObject<ApiJarDownload>(content);
		}

		/// <summary>
		/// Returns true when no minimum version is given or it cannot be parsed. Example: launcher
		/// 4.7.5 against minimum 4.8 compares 4.7 &lt; 4.8 and refuses. Launcher 4.8.1 against
		/// 4.8.3 passes the major/minor check and reaches the Yes/No warning below.
		/// </summary>
		private bool ValidateBrokerInfo(ApiJarDownload brokerInfo)
		{
			// try to parse LauncherMinVersion
			if (!String.IsNullOrWhiteSpace(brokerInfo.LauncherMinVersion) && Version.TryParse(brokerInfo.LauncherMinVersion, out Version minimumVersion))
			{
				Version launcherVersion = VersionUtilities.GetAssemblyFileVersion();

				// smaller-Check per Major/Minor-Version
				if (new Version(launcherVersion.Major, launcherVersion.Minor) < new Version(minimumVersion.Major, minimumVersion.Minor))
				{
					MessageBoxService.Get.Msg(
						"Cannot start the application. Update of FS Client Launcher is required." + Environment.NewLine + Environment.NewLine
							+ "The application requires a higher version of FS Client Launcher." + Environment.NewLine
							+ "    Required Version: " + minimumVersion.ToString() + Environment.NewLine
							+ "    Installed Version: " + launcherVersion.ToString(),
						MessageBoxButton.OK, MessageBoxImage.Hand);

					return false;
				}
				// equals Major/Minor but smaller with build-numbers?  >> just warn
				if (VersionUtilities.Pad(launcherVersion) < VersionUtilities.Pad(minimumVersion))
				{
					// Only an explicit No cancels the launch.
					if (MessageBoxService.Get.Msg(
							"Please update FS Client Launcher." + Environment.NewLine + Environment.NewLine
							+ "The application requires a higher version of FS Client Launcher." + Environment.NewLine
							+ "    Required Version: " + minimumVersion.ToString() + Environment.NewLine
							+ "    Installed Version: " + launcherVersion.ToString() + Environment.NewLine
							+ Environment.NewLine 
							+ "Continue and try start application with old version?",
						MessageBoxButton.YesNo, MessageBoxImage.Exclamation) == MessageBoxResult.No)
					{
						return false;
					}
				}
			}

			return true;
		}

		private void DownloadJarFiles(ApiJarDownload brokerInfo)
		{
			if (javaRuntime == null)
				throw new ApplicationException("JavaRuntime not initialized");

			// Jar URIs resolve against <Broker>/javaclient/, and the trailing slash keeps jar
			// names inside that folder.
			Uri baseJarUri = new Uri(new Uri(this.launchInfo.Broker), "javaclient/");

			// Failures are collected so every download is attempted, then all errors are thrown
			// together once the loop has finished.
			ConcurrentQueue<Exception> exceptions = new ConcurrentQueue<Exception>();
			// Uses the same Windows and architecture filter that StartClient applies to the
			// classpath.
			Parallel.ForEach(FilterOsArchitecture(brokerInfo.JarFiles, javaRuntime.Architecture), jarFile => {
				try
				{
					CacheService.Get.DownloadJarFile(baseJarUri, jarFile);
				}
				catch (Exception e)
				{
					exceptions.Enqueue(e);
				}
			});

			if (exceptions.Count > 0)
				throw new AggregateException(exceptions);
		}

		private IEnumerable<ApiJarFile> FilterOsArchitecture(IEnumerable<ApiJarFile> jarFiles, string arch)
		{
			// Example with arch "amd64": a jar with Os "windows" and Architecture "AMD64" stays,
			// one with Architecture "x86" or Os "Linux" is dropped, and one with both fields empty
			// stays. An empty arch skips the architecture filter.
			IEnumerable<ApiJarFile> set = jarFiles.Where(f => string.IsNullOrEmpty(f.Os) || String.Equals("Windows", f.Os, StringComparison.OrdinalIgnoreCase));
			if (!String.IsNullOrEmpty(arch))
			{
				set = set.Where(f => string.IsNullOrEmpty(f.Architecture) || String.Equals(arch, f.Architecture, StringComparison.OrdinalIgnoreCase));
			}
			return set;
		}

		private void StartClient(ApiJarDownload brokerInfo)
		{
			if (javaRuntime == null)
				throw new ApplicationException("JavaRuntime not initialized");

			// Order matters. JVM options come first, then -cp, then the main class or -jar, and
			// only then client arguments, because java hands everything after the main class or
			// jar to the application.
			var arguments = new List<string>();

			arguments.AddRange(JavaVmDefaultArguments);

			arguments.AddRange(brokerInfo.JavaProperties);

			switch (ConfigService.Get.ProxyMode)
			{
				case Enums.ProxyModes.Direct:
					arguments.Add("-Djava.net.useSystemProxies=false");
					break;
				case Enums.ProxyModes.Windows:
					arguments.Add("-Djava.net.useSystemProxies=true");
					break;
				// Any other proxy mode adds no flag and leaves Java's default proxy handling.
				default:
					// do nothing
					break;
			}

			arguments.AddRange(ConfigService.Get.JavaVmArguments);

			arguments.AddRange(javaRuntime.VmArguments);

			IEnumerable<ApiJarFile> filteredJars = brokerInfo.JarFiles;

			// Without a main class, only jars flagged Main go on the classpath and into the PATH
			// collection below.
			if (string.IsNullOrEmpty(brokerInfo.MainClass))
			{
				filteredJars = filteredJars.Where(f => f.Main);
			}

			filteredJars = FilterOsArchitecture(filteredJars, javaRuntime.Architecture);

			arguments.Add("-cp");
			// Entries are <Sha1>.jar names relative to the working directory set below, followed
			// by the runtime's libraries. The ';' is the Windows path separator.
			arguments.Add(String.Join(";",
				filteredJars.Select(f => f.Sha1 + ".jar").Concat(javaRuntime.Libraries)));

			if (string.IsNullOrEmpty(brokerInfo.MainClass))
			{
				// The first jar flagged Main, taken from the unfiltered list, is started with
				// -jar.
				var mainFile = brokerInfo.JarFiles.FirstOrDefault(f => f.Main);
				if (mainFile == null)
					throw new Exception("no main class and no main jar specified.");

				arguments.Add("-jar");
				arguments.Add(mainFile.Sha1 + ".jar");
			}
			else
			{
				arguments.Add(brokerInfo.MainClass);
			}

			arguments.AddRange(GetClientArgs(brokerInfo, launchInfo));


			// NativeLib = Path must be set at the begin of the path environment param: PATH="lib1;lib2;OldPaths"
			string pathEnv = String.Empty;

			// Example: native jars abc and def give "<JarPath>\abc;<JarPath>\def;", which is
			// prepended to the existing PATH so these folders are searched first.
			foreach (var jarFile in from jar in filteredJars where jar.NativeLib select jar)
			{
				// just collect the libs to the  PATH env param.. 
				pathEnv += Path.Combine(CacheService.Get.JarPath, jarFile.Sha1) + ";";
			}

			Process javaProcess = new Process();
			javaProcess.StartInfo.FileName = javaRuntime.JavawExePath;
			javaProcess.StartInfo.WorkingDirectory = CacheService.Get.JarPath;
			javaProcess.StartInfo.Arguments = FSUtils.EscapeCommandLineArgs(arguments);

			Trace.TraceInformation("Java-Process");
			Trace.TraceInformation("  FileName: " + javaProcess.StartInfo.FileName);
			Trace.TraceInformation("  WorkingDirectory: " + javaProcess.StartInfo.WorkingDirectory);
			Trace.TraceInformation("  Arguments: " + javaProcess.StartInfo.Arguments);

			if (!String.IsNullOrEmpty(pathEnv))
			{
				// merge Path Variable
				var pathKey = javaProcess.StartInfo.EnvironmentVariables.Keys.Cast<string>().FirstOrDefault(k => k.Equals("PATH", StringComparison.OrdinalIgnoreCase)) ?? "PATH";
				// The existing key is found case-insensitively, so a variable stored as "Path" is
				// extended rather than a second PATH entry being added.
				javaProcess.StartInfo.EnvironmentVariables[pathKey] = pathEnv + javaProcess.StartInfo.EnvironmentVariables[pathKey];
				Trace.TraceInformation("  PATH: " + pathEnv);
			}

			// enable redirection
			javaProcess.StartInfo.RedirectStandardOutput = true;
			javaProcess.StartInfo.RedirectStandardError = true;
			// UseShellExecute must be false for stream redirection and for the
			// EnvironmentVariables change above to take effect.
			javaProcess.StartInfo.UseShellExecute = false;

			// Each line from either stream goes to the Java console log, including the null that
			// marks end of stream.
			javaProcess.OutputDataReceived += new DataReceivedEventHandler((sender, e) =>
			{
				ConsoleService.Get.WriteLineJavaConsole(e.Data);
			});
			javaProcess.ErrorDataReceived += new DataReceivedEventHandler((sender, e) =>
			{
				ConsoleService.Get.WriteLineJavaConsole(e.Data);
			});

			// Hide Splash if Java PlatformService prints data to the console...
			void javaConsoleDataIOHandler(object sender, DataReceivedEventArgs e)
			{
				// Unsubscribes itself on the first stdout line, so HideSplash fires once. Output
				// on stderr alone never hides the splash.
				javaProcess.OutputDataReceived -= javaConsoleDataIOHandler;
				SplashService.Get.HideSplash();
			}

			javaProcess.OutputDataReceived += javaConsoleDataIOHandler;

			javaProcess.Start();

			// The handlers fire only after these calls, which must follow Start.
			javaProcess.BeginOutputReadLine();
			javaProcess.BeginErrorReadLine();

			// Cache cleanup runs in the background once the client has started, while this thread
			// waits below.
			Task.Run(() =>
			{
				CacheService.Get.CleanupCache();
			});

			// Blocks the launch until the client exits.
			javaProcess.WaitForExit();

			IsRunning = false;

			// A non-zero exit code propagates to Launch, which traces it and skips the shutdown
			// call.
			if (javaProcess.ExitCode != 0)
			{
				throw new Exception("Client terminated. ExitCode=" + javaProcess.ExitCode);
			}
		}

		/// <summary>
		/// The argument format depends on the broker's LauncherMinVersion, and an absent or
		/// unparsable value gives an empty list. Example: minimum 4.7 gives eight positional values
		/// in fixed order, while 4.8 or higher gives key=value pairs.
		/// </summary>
		private List<string> GetClientArgs(ApiJarDownload brokerInfo, ApiFsClient launchInfo)
		{
			var args = new List<string>();

			if (Version.TryParse(brokerInfo.LauncherMinVersion, out Version launcherMinVersion))
			{
				if (launcherMinVersion < new Version(4, 8))
				{
					args.Add("true"); // StartupViaFsClientLauncher

					// Example: with Support set and DevBroker "x" this adds "SUPPORT|x".
					args.Add((launchInfo.Support ? "SUPPORT|" : "") + brokerInfo.DevBroker); // BrokerFlags

					args.Add(launchInfo.Broker); // Server

					// DesignUIMode // use 1 = SystemLook
					args.Add(String.IsNullOrWhiteSpace(launchInfo.LookAndFeel) ? "1" : launchInfo.LookAndFeel);

					args.Add(String.IsNullOrWhiteSpace(launchInfo.Language) ? "de" : launchInfo.Language); // language

					args.Add(String.IsNullOrWhiteSpace(launchInfo.Theme) ? "DefaultID" : launchInfo.Theme); // Style

					args.Add(launchInfo.NoDomainAuth.ToString()); // NoDomainAuth

					args.Add(brokerInfo.SplashImage); // SplashImage
				}
				else // V 4.8 or newer
				{
					// add Missing Settings
					if (!launchInfo.Args.ContainsKey(ApiFsClientKeys.DevBroker))
						args.Add(ApiFsClientKeys.DevBroker + "=" + brokerInfo.DevBroker);

					// Launch-link values win. The broker's DevBroker and SplashImage are added
					// only when the link lacks those keys, SplashImage only when the broker sends
					// one, and the copied link pairs follow.
					if (!launchInfo.Args.ContainsKey(ApiFsClientKeys.SplashImage) && brokerInfo.SplashImage != null)
						args.Add(ApiFsClientKeys.SplashImage + "=" + brokerInfo.SplashImage);

					// copy parameters from BrokerCall
					args.AddRange(launchInfo.Args.Select(kvp => kvp.Key + "=" + kvp.Value));
				}
			}
			return args;
		}

		private void DownloadUpdateSplashImage(ApiJarDownload brokerInfo)
		{
			if (string.IsNullOrEmpty(brokerInfo.SplashImage))
				return;

			// The launch does not wait for this task, and a failure is only logged.
			Task.Run(() =>
			{
				try
				{
					// The image path resolves against the broker URI, so the same trailing-slash
					// rule as DownloadBrokerInfo applies.
					CacheService.Get.DownloadUpdateSplashImage(launchInfo.Broker, new Uri(new Uri(launchInfo.Broker), brokerInfo.SplashImage));
				}
				catch (Exception e)
				{
					// ignore
					Trace.TraceWarning("Error downloading splash image" + Environment.NewLine + e.ToString());
				}
			});
		}

		public bool TryGetSplashImage(out byte[] imgBytes)
		{
			// Before Init, launchInfo is null, so a null broker is passed to the cache service.
			return CacheService.Get.TryLoadCachedSplashImage(launchInfo?.Broker, out imgBytes);
		}

		public void DeleteSplashImage()
		{
			CacheService.Get.DeleteCachedSplashImage(launchInfo?.Broker);
		}
	}
}
