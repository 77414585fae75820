/*
 * Default splash window bound to SplashVm that closes on the UI thread when SplashService raises
 * OnHideSplash, unsubscribing first so it reacts only once.
 */
using LorlaRio.FSClientLauncher.ViewModels;
using LorlaRio.FSClientLauncher.Services;
using System;
using System.Windows;

namespace LorlaRio.FSClientLauncher.Views
{
	/// <summary>
	/// Interaktionslogik für SplashView.xaml
	/// </summary>
	public partial class SplashView : Window
    {
        public SplashView()
        {
            InitializeComponent();
            this.DataContext = SplashVm.Get;

			SplashService.Get.OnHideSplash += Get_OnHideSplash;
        }

		private void Get_OnHideSplash(object sender, EventArgs e)
		{
			SplashService.Get.OnHideSplash -= Get_OnHideSplash;

			this.Dispatcher.BeginInvoke(new Action(() => this.Close()));
		}
	}
}
