using LorlaRio.FSClientLauncher.Enums;
using LorlaRio.FSClientLauncher.Services;
using System;
using System.Net;

namespace LorlaRio.FSClientLauncher.Common
{
	/// <summary>
	/// Web requests and clients that honour the configured proxy mode.
	/// </summary>
	public static class WebFactory
	{
		public static WebRequest CreateRequest(Uri uri)
		{
			var request = WebRequest.Create(uri);
			request.Proxy = GetProxy();
			return request;
		}

		public static WebClient CreateClient()
		{
			return new WebClient { Proxy = GetProxy() };
		}

		private static IWebProxy GetProxy()
		{
			if (ConfigService.Get.ProxyMode != ProxyModes.Windows)
			{
				return null;
			}
			var proxy = WebRequest.GetSystemWebProxy();
			proxy.Credentials = CredentialCache.DefaultCredentials;
			return proxy;
		}
	}
}
