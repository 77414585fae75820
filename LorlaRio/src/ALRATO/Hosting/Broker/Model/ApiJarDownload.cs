/*
 * Plain data object describing a jar download; its three lists start empty rather than null, and
 * DevBroker defaults to false.
 */
using System.Collections.Generic;

namespace ALRATO.Hosting.Broker.Model
{
	public class ApiJarDownload
	{
		public string FsVersion { get; set; }
		public string LauncherMinVersion { get; set; }
		public bool DevBroker { get; set; } = false;
		public string MainClass { get; set; }
		public string SplashImage { get; set; }
		public List<ApiJavaVersion> JavaVersions { get; set; } = new List<ApiJavaVersion>();
		public List<ApiJarFile> JarFiles { get; set; } = new List<ApiJarFile>();
		public List<string> JavaProperties { get; set; } = new List<string>();
	}
}
