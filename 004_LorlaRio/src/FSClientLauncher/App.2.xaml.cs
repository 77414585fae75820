using System;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using LorlaRio.FSClientLauncher.Services;
using LorlaRio.FSClientLauncher.Views;

namespace LorlaRio.FSClientLauncher
{
    public class App : Application
    {
        private ConsoleView consoleView;

        protected override void OnStartup(StartupEventArgs e)
        {
            bool argsProvided = (e.Args != null && e.Args.Any());

            base.OnStartup(e);

            consoleView = new ConsoleView();
            ConsoleService.Get.InitTrace();

            try
            {
                CacheService.Get.MoveCacheFolder(System.IO.Path.Combine(ConfigService.Get.UserPath, ".jarcache"));

                if (argsProvided)
                {
                    LaunchService.Get.Init(e.Args);

                    bool showSplash = true;

                    // Show cached image
                    if (LaunchService.Get.TryGetSplashImage(out var value))
                    {
                        try
                        {
                            new CachedSplashView(value).Show();
                            showSplash = false;
                        }
                        catch (Exception ex)
                        {
                            Trace.TraceWarning("Could not show cached start image. Fallback to default image.\r\nDetails: " + ex.ToString());
                            LaunchService.Get.DeleteSplashImage();
                        }
                    }

                    // Fallback: show default image
                    if (showSplash)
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

                    Task.Run(LaunchService.Get.Launch);
                }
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

        [STAThread]
        [System.Diagnostics.DebuggerNonUserCode()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "11.0.0.0")]
        public static void Main()
        {
            App app = new App();
            app.Run();
        }
    }
}
