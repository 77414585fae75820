using System;
using System.Diagnostics;
using System.IO;
using System.Windows;
using LorlaRio.FSClientLauncher.ViewModels;

namespace LorlaRio.FSClientLauncher.Views
{
    public partial class ConfigView : Window
    {
        public ConfigView()
        {
            // The DataContext is set before InitializeComponent, so bindings resolve against
            // ConfigVm as soon as they are created.
            this.DataContext = ConfigVm.Get;
            InitializeComponent();
        }

        private void CacheFolderPath_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Creating the folder first lets Explorer open it even when nothing has been
                // written yet; this does nothing if it already exists.
                Directory.CreateDirectory(ConfigVm.Get.CacheFolderPath);
                Process.Start(ConfigVm.Get.CacheFolderPath);
            }
            catch (Exception ex)
            {
                // Failures only go to the trace log; the dialog stays open and shows no error.
                Trace.TraceError(ex.ToString());
            }
        }

        private void LogFolderPath_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Directory.CreateDirectory(ConfigVm.Get.LogFolderPath);
                Process.Start(ConfigVm.Get.LogFolderPath);
            }
            catch (Exception ex)
            {
                Trace.TraceError(ex.ToString());
            }
        }
    }
}
