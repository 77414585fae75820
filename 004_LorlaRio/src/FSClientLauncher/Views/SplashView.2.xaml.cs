using LorlaRio.FSClientLauncher.Services;
using LorlaRio.FSClientLauncher.ViewModels;
using System;
using System.Windows;

namespace LorlaRio.FSClientLauncher.Views
{
    public partial class SplashView : Window
    {
        public SplashView()
        {
            InitializeComponent();

            this.DataContext = LorlaRio.FSClientLauncher.ViewModels.SplashVm.Get;
            // The window closes itself when the service raises OnHideSplash; the handler removes
            // itself on first use.
            SplashService.Get.OnHideSplash += Get_OnHideSplash;
        }

        private void Get_OnHideSplash(object sender, EventArgs e)
        {
            SplashService.Get.OnHideSplash -= Get_OnHideSplash;
            // The event may come from a worker thread, so Close runs on the dispatcher.
            this.Dispatcher.BeginInvoke((Action)(() =>
            {
                Close();
            }));
        }
    }
}
