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

            this.DataContext = LorlaRio.FSClientLauncher.ViewModels.SplashVm.Get;

            var bitmap = new BitmapImage();
            bitmap.BeginInit();
            // The stream is never disposed here; OnLoad decodes the image during EndInit, so the
            // bytes are not needed after that.
            bitmap.StreamSource = new MemoryStream(imgBytes);
            bitmap.CacheOption = BitmapCacheOption.OnLoad;
            bitmap.EndInit();
            // Freezing makes the bitmap read-only so it can be used from any thread.
            bitmap.Freeze();

            SplashImageElement.Source = bitmap;

            // The window takes the image's size in device-independent units, so the splash is
            // exactly as large as the picture.
            this.Width = bitmap.Width;
            this.Height = bitmap.Height;

            SplashService.Get.OnHideSplash += Get_OnHideSplash;
        }

        private void Get_OnHideSplash(object sender, EventArgs e)
        {
            // Unsubscribe first so the service holds no reference to a closed window and the
            // handler runs at most once.
            SplashService.Get.OnHideSplash -= Get_OnHideSplash;
            // The event may be raised off the UI thread, so closing is marshalled to the
            // dispatcher.
            this.Dispatcher.BeginInvoke((Action)(() =>
            {
                Close();
            }));
        }
    }
}
