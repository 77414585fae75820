// Stand-in for the broker server, which can't be had here: it serves a folder of client files to
// the launcher on a loopback URL, with the jar list computed from the folder.
using ALRATO.Hosting.Broker.Model;
using Newtonsoft.Json;
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Threading.Tasks;

namespace BrokerStub
{
	public class BrokerStub : IDisposable
	{
		private readonly HttpListener listener = new HttpListener();
		private readonly string folder;
		private readonly string prefix;

		public string MainJar { get; set; }
		public string MainClass { get; set; }
		public string SplashImageFile { get; set; }
		public string LauncherMinVersion { get; set; }
		public string JavaVersions { get; set; }

		/// <param name="prefix">The loopback URL to listen on, ending in '/', e.g. http://127.0.0.1:8090/.</param>
		/// <param name="folder">The client files: *.jar, and *.zip for native libraries.</param>
		public BrokerStub(string prefix, string folder)
		{
			this.prefix = prefix;
			this.folder = folder;
			listener.Prefixes.Add(prefix);
		}

		public void Start()
		{
			listener.Start();
			Task.Run(async () =>
			{
				while (listener.IsListening)
				{
					HttpListenerContext context;
					try { context = await listener.GetContextAsync(); }
					catch (Exception) { return; }
					Serve(context);
				}
			});
		}

		private void Serve(HttpListenerContext context)
		{
			using (var response = context.Response)
			{
				var path = Uri.UnescapeDataString(context.Request.Url.AbsolutePath.Substring(new Uri(prefix).AbsolutePath.Length));
				byte[] body = null;
				if (path == "api/jardownload")
				{
					response.ContentType = "application/json; charset=utf-8";
					body = System.Text.Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(BuildJarDownload()));
				}
				else if (path.StartsWith("javaclient/") && IsClientFile(path.Substring("javaclient/".Length)))
				{
					body = File.ReadAllBytes(Path.Combine(folder, path.Substring("javaclient/".Length)));
				}
				else if (SplashImageFile != null && path == SplashImagePath)
				{
					body = File.ReadAllBytes(SplashImageFile);
				}
				if (body == null)
				{
					response.StatusCode = 404;
					return;
				}
				response.ContentLength64 = body.Length;
				response.OutputStream.Write(body, 0, body.Length);
			}
		}

		private string SplashImagePath => SplashImageFile == null ? null : "images/" + Path.GetFileName(SplashImageFile);

		private bool IsClientFile(string name)
		{
			return name.IndexOfAny(new[] { '/', '\\' }) < 0 && File.Exists(Path.Combine(folder, name));
		}

		public ApiJarDownload BuildJarDownload()
		{
			var result = new ApiJarDownload
			{
				LauncherMinVersion = LauncherMinVersion,
				MainClass = MainClass,
				SplashImage = SplashImagePath
			};
			foreach (var file in new DirectoryInfo(folder).GetFiles().OrderBy(f => f.Name))
			{
				using (var sha = SHA1.Create())
				{
					result.JarFiles.Add(new ApiJarFile
					{
						Href = file.Name,
						Sha1 = BitConverter.ToString(sha.ComputeHash(File.ReadAllBytes(file.FullName))).Replace("-", ""),
						Size = file.Length,
						Main = file.Name == MainJar,
						NativeLib = file.Extension.Equals(".zip", StringComparison.OrdinalIgnoreCase)
					});
				}
			}
			// "21:Recommended,11:Supported"
			foreach (var entry in (JavaVersions ?? "").Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
			{
				var parts = entry.Split(':');
				result.JavaVersions.Add(new ApiJavaVersion
				{
					Version = int.Parse(parts[0]),
					ReleaseState = parts.Length > 1 ? (JavaReleaseState)Enum.Parse(typeof(JavaReleaseState), parts[1]) : JavaReleaseState.None
				});
			}
			return result;
		}

		public void Dispose()
		{
			listener.Close();
		}

		/// <summary>
		/// BrokerStub.exe URL FOLDER [--main JAR] [--main-class CLASS] [--splash IMAGE]
		/// [--launcher-min-version V] [--java 21:Recommended,11:Supported]
		/// </summary>
		public static void Main(string[] args)
		{
			if (args.Length < 2)
			{
				Console.Error.WriteLine("usage: BrokerStub URL FOLDER [--main JAR] [--main-class CLASS] [--splash IMAGE] [--launcher-min-version V] [--java 21:Recommended,...]");
				Environment.Exit(2);
			}
			var broker = new BrokerStub(args[0], args[1]);
			for (int i = 2; i + 1 < args.Length; i += 2)
			{
				switch (args[i])
				{
					case "--main": broker.MainJar = args[i + 1]; break;
					case "--main-class": broker.MainClass = args[i + 1]; break;
					case "--splash": broker.SplashImageFile = Path.GetFullPath(args[i + 1]); break;
					case "--launcher-min-version": broker.LauncherMinVersion = args[i + 1]; break;
					case "--java": broker.JavaVersions = args[i + 1]; break;
					default: Console.Error.WriteLine("unknown option " + args[i]); Environment.Exit(2); break;
				}
			}
			broker.Start();
			Console.WriteLine("Broker stand-in serving " + args[1] + " on " + args[0] + " (Enter stops it)");
			Console.ReadLine();
			broker.Dispose();
		}
	}
}
