/*
 * Application startup sets up tracing and data directories, then branches on the command line.
 * With arguments it initializes the launch, shows the cached splash image if it loads or else the
 * default splash, and runs the launch on a background task. Without arguments it shows the
 * configuration dialog modally and exits. The application shuts down once the console window
 * becomes hidden while no launch is running, and any startup exception is only traced.
 */
using LorlaRio.FSClientLauncher.Services;
using LorlaRio.FSClientLauncher.Views;
using System;
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;
using System.Windows;

namespace LorlaRio.FSClientLauncher
{
	public partial class App : Application
	{
		ConsoleView consoleView;

		protected override void OnStartup(StartupEventArgs e)
		{
			var hasArgs = e.Args != null && e.Args.Length != 0;

			base.OnStartup(e);

			// Created before InitTrace so that its DataReceived handler is already attached when
			// tracing starts.
			consoleView = new ConsoleView();
			ConsoleService.Get.InitTrace();

			try
			{
#pragma warning disable CS0618
				ConfigService.Get.UpdateAppDataDirectories();
#pragma warning restore CS0618

				CacheService.Get.MoveCacheFolder(Path.Combine(ConfigService.Get.AppDataPath, ".jarcache"));

				if (hasArgs)
				{
					LaunchService.Get.Init(e.Args);

					bool useDefaultSplashImage = true;
					byte[] splashImgBytes;
					if (LaunchService.Get.TryGetSplashImage(out splashImgBytes))
					{
						try
						{
							new CachedSplashView(splashImgBytes).Show();
							useDefaultSplashImage = false;
						}
						catch (Exception ex)
						{
							Trace.TraceWarning("Could not show cached start image. Fallback to default image.\r\nDetails: " + ex);

							// image seems to be corrupt, delete - will be updated next time
							LaunchService.Get.DeleteSplashImage();
						}
					}

					if (useDefaultSplashImage)
					{
						new SplashView().Show();
					}

					consoleView.IsVisibleChanged += (sender, args) =>
					{
						if (!consoleView.IsVisible && !LaunchService.Get.IsRunning)
						{
							Current.Shutdown();
						}
					};

					// start fs-client
					Task.Run(LaunchService.Get.Launch);
				}
				// no arguments passed, show config dialog
				else
				{
					new ConfigView().ShowDialog();
					Shutdown();
				}
			}
			catch (Exception ex)
			{
				Trace.TraceError(ex.ToString());
			}
		}
	}
}
