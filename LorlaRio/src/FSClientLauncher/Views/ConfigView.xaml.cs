/*
 * Configuration dialog bound to the shared ConfigVm, with click handlers that open the cache
 * folder and the log folder.
 */
using LorlaRio.FSClientLauncher.ViewModels;
using System;
using System.Diagnostics;
using System.IO;
using System.Windows;

namespace LorlaRio.FSClientLauncher.Views
{
	/// <summary>
	/// Interaktionslogik für ConfigView.xaml
	/// </summary>
	public partial class ConfigView : Window
	{
		public ConfigView()
		{
			this.DataContext = ConfigVm.Get;

			InitializeComponent();
		}

		private void CacheFolderPath_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				var cacheFolderPath = ConfigVm.Get.CacheFolderPath;

				// The folder is created first so that opening it works even before anything has
				// been written there; any failure is only traced.
				Directory.CreateDirectory(cacheFolderPath);
				Process.Start(cacheFolderPath);
			}
			catch (Exception ex)
			{
				Trace.TraceError(ex.ToString());
			}
		}


		private void LogFolderPath_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				var logFolderPath = ConfigVm.Get.LogFolderPath;

				// Same pattern as the cache folder: create, then open, and trace any failure.
				Directory.CreateDirectory(logFolderPath);
				Process.Start(logFolderPath);
			}
			catch (Exception ex)
			{
				Trace.TraceError(ex.ToString());
			}
		}
	}
}
