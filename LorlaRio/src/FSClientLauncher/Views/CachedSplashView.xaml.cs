/*
 * Splash window that shows an image decoded from raw bytes, sizes itself to that image, and closes
 * when SplashService raises OnHideSplash.
 */
using LorlaRio.FSClientLauncher.Services;
using LorlaRio.FSClientLauncher.ViewModels;
using System;
using System.IO;
using System.Windows;
using System.Windows.Media.Imaging;

namespace LorlaRio.FSClientLauncher.Views
{
	public partial class CachedSplashView : Window
	{
		public CachedSplashView(byte[] imgBytes)
		{
			InitializeComponent();
			this.DataContext = SplashVm.Get;

			var bitmap = new BitmapImage();
			bitmap.BeginInit();
			bitmap.StreamSource = new MemoryStream(imgBytes);
			// OnLoad decodes the whole image during EndInit, so a corrupt image throws here in the
			// constructor, and the stream is not needed after that.
			bitmap.CacheOption = BitmapCacheOption.OnLoad;
			bitmap.EndInit();
			bitmap.Freeze();

			SplashImageElement.Source = bitmap;
			this.Width = bitmap.Width;
			this.Height = bitmap.Height;

			SplashService.Get.OnHideSplash += Get_OnHideSplash;
		}

		private void Get_OnHideSplash(object sender, EventArgs e)
		{
			SplashService.Get.OnHideSplash -= Get_OnHideSplash;

			this.Dispatcher.BeginInvoke(new Action(() => Close()));
		}
	}
}
