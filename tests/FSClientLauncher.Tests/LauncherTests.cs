extern alias stub;
using ALRATO.Hosting.Broker.Model;
using LorlaRio.FSClientLauncher.Enums;
using LorlaRio.FSClientLauncher.Model;
using LorlaRio.FSClientLauncher.Services;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading.Tasks;
using Xunit;

namespace FSClientLauncher.Tests
{
	/// <summary>
	/// The launcher's services as App joins them. ApplicationData and LocalApplicationData point at
	/// temporary folders (build-and-test.sh sets XDG_CONFIG_HOME and XDG_DATA_HOME).
	/// </summary>
	[Collection("launcher")]
	public class LauncherTests
	{
		private static readonly object[] NoArgs = new object[0];

		private static object Call(string method, params object[] args)
		{
			return typeof(LaunchService).GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(LaunchService.Get, args);
		}

		private static string TempDir()
		{
			var dir = Path.Combine(Path.GetTempPath(), "fscl" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(dir);
			return dir;
		}

		private static string FreePrefix()
		{
			var l = new TcpListener(IPAddress.Loopback, 0);
			l.Start();
			var port = ((IPEndPoint)l.LocalEndpoint).Port;
			l.Stop();
			return "http://127.0.0.1:" + port + "/";
		}

		/// <summary>
		/// A javaw that writes its arguments to args.txt and prints a line, and a java beside it
		/// that reports os.arch = amd64.
		/// </summary>
		private static string FakeJdk(string javaHome)
		{
			var bin = Path.Combine(javaHome, "bin");
			Directory.CreateDirectory(bin);
			File.WriteAllText(Path.Combine(bin, "javaw.exe"), "#!/bin/sh\nprintf '%s\\n' \"$@\" > \"$(dirname \"$0\")/args.txt\"\necho client started\n");
			File.WriteAllText(Path.Combine(bin, "java.exe"), "#!/bin/sh\necho '    os.arch = x86_64' >&2\n");
			foreach (var f in new[] { "javaw.exe", "java.exe" })
			{
				System.Diagnostics.Process.Start("chmod", "+x " + Path.Combine(bin, f)).WaitForExit();
			}
			return bin;
		}

		[Fact]
		public async Task LaunchDownloadsCachesAndStartsTheClient()
		{
			var files = TempDir();
			File.WriteAllText(Path.Combine(files, "client.jar"), "main jar");
			File.WriteAllText(Path.Combine(files, "lib.jar"), "library");
			using (var zip = ZipFile.Open(Path.Combine(files, "native.zip"), ZipArchiveMode.Create))
			using (var w = new StreamWriter(zip.CreateEntry("lib/native.dll").Open()))
				w.Write("native");
			var splash = Path.Combine(TempDir(), "splash.png");
			File.WriteAllBytes(splash, new byte[] { 1, 2, 3 });
			var jdkBin = FakeJdk(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "jdk21", "jdk-21.0.1"));
			var prefix = FreePrefix();

			using (var broker = new stub::BrokerStub.BrokerStub(prefix, files) { MainJar = "client.jar", LauncherMinVersion = "4.8", JavaVersions = "21:Recommended,11:Recommended", SplashImageFile = splash })
			{
				broker.Start();
				ConfigService.Get.UseJavaVersion = UseJavaVersion.Recommended;
				LaunchService.Get.Init(new[] { "fsclientlauncher:launch?broker=" + Uri.EscapeDataString(prefix) + "&language=en" });

				// the steps of LaunchService.Launch, which then shuts the WPF application down
				var brokerInfo = await (Task<ApiJarDownload>)Call("DownloadBrokerInfo");
				var runtime = JavaRuntimeService.Get.GetRuntime(brokerInfo.JavaVersions);
				typeof(LaunchService).GetField("javaRuntime", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(LaunchService.Get, runtime);
				Call("DownloadJarFiles", brokerInfo);
				CacheService.Get.DownloadUpdateSplashImage(prefix, new Uri(new Uri(prefix), brokerInfo.SplashImage));
				Call("StartClient", brokerInfo);

				Assert.Equal(Path.Combine(jdkBin, "javaw.exe"), runtime.JavawExePath);
				Assert.Equal("amd64", runtime.Architecture);
				var main = brokerInfo.JarFiles.Single(f => f.Main);
				Assert.True(File.Exists(Path.Combine(CacheService.Get.JarPath, main.Sha1 + ".jar")));
				var native = brokerInfo.JarFiles.Single(f => f.NativeLib);
				Assert.Equal("native", File.ReadAllText(Path.Combine(CacheService.Get.JarPath, native.Sha1, "lib", "native.dll")));
				Assert.True(LaunchService.Get.TryGetSplashImage(out var img));
				Assert.Equal(new byte[] { 1, 2, 3 }, img);

				var args = File.ReadAllLines(Path.Combine(jdkBin, "args.txt"));
				Assert.Equal("-Djavax.net.ssl.trustStoreType=Windows-ROOT", args[0]);
				Assert.Contains("-Djava.net.useSystemProxies=false", args);
				Assert.Equal(main.Sha1 + ".jar", args[Array.IndexOf(args, "-jar") + 1]);
				Assert.Equal(new[] { "devBroker=False", "splashImage=images/splash.png", "broker=" + prefix, "language=en" },
					args.Skip(Array.IndexOf(args, "-jar") + 2));
				Assert.Contains("client started", ConsoleService.Get.GetContent() + File.ReadAllText(Directory.GetFiles(ConsoleService.Get.LogFolderPath).OrderBy(f => f).Last()));
			}
		}

		[Fact]
		public void InitReadsLaunchParametersFromAJsonFile()
		{
			var file = Path.Combine(TempDir(), "launch.json");
			File.WriteAllText(file, "{\"broker\":\"http://127.0.0.1:1/\",\"support\":\"true\",\"noDomainAuth\":\"1\"}");
			LaunchService.Get.Init(new[] { file });
			var info = (ApiFsClient)typeof(LaunchService).GetField("launchInfo", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(LaunchService.Get);
			Assert.Equal("http://127.0.0.1:1/", info.Broker);
			Assert.True(info.Support);
			Assert.True(info.NoDomainAuth);
			Assert.Throws<ArgumentException>(() => LaunchService.Get.Init(new[] { "http://example.invalid/x" }));
		}

		[Fact]
		public void ClientArgsArePositionalBefore48()
		{
			var info = new ApiFsClient(new Dictionary<string, string> { { "broker", "http://b/" }, { "support", "1" } });
			var args = (List<string>)Call("GetClientArgs", new ApiJarDownload { LauncherMinVersion = "4.7", DevBroker = true, SplashImage = "s.png" }, info);
			Assert.Equal(new[] { "true", "SUPPORT|True", "http://b/", "1", "de", "DefaultID", "False", "s.png" }, args);
		}

		[Fact]
		public void JarsForOtherOsOrArchitectureAreFilteredOut()
		{
			var jars = new[] { new ApiJarFile { Href = "a" }, new ApiJarFile { Href = "b", Os = "Linux" }, new ApiJarFile { Href = "c", Architecture = "x86" }, new ApiJarFile { Href = "d", Os = "windows", Architecture = "AMD64" } };
			var kept = (IEnumerable<ApiJarFile>)Call("FilterOsArchitecture", jars, "amd64");
			Assert.Equal(new[] { "a", "d" }, kept.Select(j => j.Href));
		}

		[Fact]
		public void JavaVersionChoiceFollowsUseJavaVersion()
		{
			FakeJdk(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "jdk11"));
			FakeJdk(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "jdk21"));
			var versions = new List<ApiJavaVersion> { new ApiJavaVersion { Version = 21, ReleaseState = JavaReleaseState.None }, new ApiJavaVersion { Version = 11, ReleaseState = JavaReleaseState.Recommended }, new ApiJavaVersion { Version = 17, ReleaseState = JavaReleaseState.Recommended } };
			try
			{
				ConfigService.Get.UseJavaVersion = UseJavaVersion.Recommended;
				ConfigService.Get.Java11VmArguments = new[] { "-Xmx11" };
				var runtime = JavaRuntimeService.Get.GetRuntime(versions);
				Assert.Contains("jdk11", runtime.JavawExePath);
				Assert.Equal(new[] { "-Xmx11" }, runtime.VmArguments);
				ConfigService.Get.UseJavaVersion = UseJavaVersion.Supported;
				Assert.Contains("jdk21", JavaRuntimeService.Get.GetRuntime(versions).JavawExePath);
				versions.RemoveAt(0);
				Assert.Contains("jdk11", JavaRuntimeService.Get.GetRuntime(versions).JavawExePath);
				versions.RemoveAt(0);
				Assert.Throws<Exception>(() => JavaRuntimeService.Get.GetRuntime(versions));
			}
			finally
			{
				ConfigService.Get.UseJavaVersion = UseJavaVersion.Recommended;
			}
		}

		[Fact]
		public void DownloadWithWrongSha1IsNotCached()
		{
			var files = TempDir();
			File.WriteAllText(Path.Combine(files, "x.jar"), "x");
			var prefix = FreePrefix();
			using (var broker = new stub::BrokerStub.BrokerStub(prefix, files))
			{
				broker.Start();
				var jar = new ApiJarFile { Href = "x.jar", Sha1 = new string('0', 40) };
				var ex = Assert.Throws<ApplicationException>(() => CacheService.Get.DownloadJarFile(new Uri(new Uri(prefix), "javaclient/"), jar));
				Assert.Contains("sha1 does not match", ex.InnerException.Message);
				Assert.False(File.Exists(Path.Combine(CacheService.Get.JarPath, jar.Sha1 + ".jar")));
				Assert.Throws<ApplicationException>(() => CacheService.Get.DownloadJarFile(new Uri(new Uri(prefix), "javaclient/"), new ApiJarFile { Href = "missing.jar", Sha1 = "1" }));
			}
		}

		[Fact]
		public void ConfigDefaultsOnMissingOrBadJsonAndWritesThrough()
		{
			var path = Path.Combine(ConfigService.Get.AppDataPath, "launcherconfig.json");
			Directory.CreateDirectory(ConfigService.Get.AppDataPath);
			File.WriteAllText(path, "{ not json");
			var fresh = (ConfigService)Activator.CreateInstance(typeof(ConfigService), true);
			Assert.Equal(30, fresh.CacheCleanDays);
			Assert.Equal(ProxyModes.Direct, fresh.ProxyMode);
			File.Delete(path);
			fresh.ProxyMode = ProxyModes.Windows;
			fresh.CacheCleanDays = 7;
			var reread = (ConfigService)Activator.CreateInstance(typeof(ConfigService), true);
			Assert.Equal(ProxyModes.Windows, reread.ProxyMode);
			Assert.Equal(7, reread.CacheCleanDays);
			Assert.False(reread.DisplayConsole);
			File.Delete(path);
		}

		[Fact]
		public void CleanupKeepsJarsOfRecentBrokersAndZeroClearsAll()
		{
			var cache = CacheService.Get;
			Directory.CreateDirectory(cache.JarPath);
			cache.SaveBrokerJson("http://recent/", "{\"JarFiles\":[{\"Href\":\"a.jar\",\"Sha1\":\"AAA\"}]}");
			cache.SaveBrokerJson("http://old/", "{\"JarFiles\":[{\"Href\":\"b.jar\",\"Sha1\":\"BBB\"}]}");
			File.SetLastAccessTime(Path.Combine(cache.CacheFolderPath, "broker", "http...old.json"), DateTime.Now.AddDays(-40));
			File.WriteAllText(Path.Combine(cache.JarPath, "AAA.jar"), "a");
			File.WriteAllText(Path.Combine(cache.JarPath, "BBB.jar"), "b");
			Directory.CreateDirectory(ConsoleService.Get.LogFolderPath);
			var oldLog = Path.Combine(ConsoleService.Get.LogFolderPath, "old.log");
			File.WriteAllText(oldLog, "");
			File.SetLastWriteTime(oldLog, DateTime.Now.AddDays(-40));
			File.SetCreationTime(oldLog, DateTime.Now.AddDays(-40));

			cache.CleanupCache(30);
			Assert.True(File.Exists(Path.Combine(cache.JarPath, "AAA.jar")));
			Assert.False(File.Exists(Path.Combine(cache.JarPath, "BBB.jar")));
			Assert.False(File.Exists(oldLog));

			cache.CleanupCache(0);
			Assert.Empty(Directory.GetFiles(cache.JarPath));
			Assert.Empty(Directory.GetFiles(Path.Combine(cache.CacheFolderPath, "broker")));
		}

		[Fact]
		public void LegacyCacheFolderIsMovedOnce()
		{
			var legacy = TempDir();
			File.WriteAllText(Path.Combine(legacy, "marker"), "");
			if (Directory.Exists(CacheService.Get.CacheFolderPath))
			{
				Directory.Delete(CacheService.Get.CacheFolderPath, true);
			}
			CacheService.Get.MoveCacheFolder(legacy);
			Assert.True(File.Exists(Path.Combine(CacheService.Get.CacheFolderPath, "marker")));
			Assert.False(Directory.Exists(legacy));
		}
	}
}
