/*
 * Console window that mirrors ConsoleService output. The first data received shows the window,
 * hides the splash and fills the text box with the service's buffered content. Later chunks are
 * queued from any thread and appended in batches on the UI thread. Closing while a launch is
 * running only hides the window and clears the buffer, and it resets the shown flag so the next
 * output shows the window again.
 */
using LorlaRio.FSClientLauncher.Services;
using LorlaRio.FSClientLauncher.ViewModels;
using System;
using System.Collections.Concurrent;
using System.ComponentModel;
using System.Diagnostics;
using System.Text;
using System.Windows;
using System.Windows.Threading;

namespace LorlaRio.FSClientLauncher.Views
{
	/// <summary>
	/// Interaktionslogik für ConsoleView.xaml
	/// </summary>
	public partial class ConsoleView : Window
	{
		private bool alreadyShown;
		/// <summary>
		/// Filled on the thread that raises DataReceived and drained on the UI thread, so several
		/// chunks can be appended in one dispatcher pass.
		/// </summary>
		private readonly ConcurrentQueue<string> dataQueue = new ConcurrentQueue<string>();

		public ConsoleView()
		{
			this.DataContext = ConsoleVm.Get;

			ConsoleService.Get.DataReceived += Console_DataReceived;
			InitializeComponent();
		}

		private void EnsureVisible()
		{
			if (!alreadyShown)
			{
				alreadyShown = true;

				var buffer = ConsoleService.Get.GetContent();

				this.Dispatcher.BeginInvoke(new Action(() =>
				{
					SplashService.Get.HideSplash();

					this.Show();
					this.TextOutput.Text = buffer;
					this.TextOutput.ScrollToEnd();

				}), DispatcherPriority.Background);
			}
		}

		private void Console_DataReceived(object sender, string e)
		{
			EnsureVisible();

			if (!string.IsNullOrEmpty(e))
			{
				dataQueue.Enqueue(e);

				this.Dispatcher.BeginInvoke(new Action(() =>
				{
					// An earlier dispatched callback may already have drained the queue, which
					// leaves this one nothing to append.
					if (dataQueue.Count > 0)
					{
						var sb = new StringBuilder();

						while (dataQueue.TryDequeue(out var dataLine))
						{
							sb.Append(dataLine);
						}

						if (sb.Length > 0)
						{
							TextOutput.AppendText(sb.ToString());
							TextOutput.ScrollToEnd();
						}
					}
				}), DispatcherPriority.Background);
			}
		}

		private void ButtonClose_Click(object sender, RoutedEventArgs e)
		{
			Close();
		}

		private void ButtonClear_Click(object sender, RoutedEventArgs e)
		{
			TextOutput.Clear();
			ConsoleService.Get.Clear();
		}

		private void ButtonCopy_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				Clipboard.SetText(TextOutput.Text);
			}
			catch (Exception ex)
			{
				Trace.TraceError(ex.ToString());
			}
		}

		private void Window_Closing(object sender, CancelEventArgs e)
		{
			if (LaunchService.Get.IsRunning)
			{
				ConsoleService.Get.Clear();
				this.Visibility = Visibility.Hidden;
				alreadyShown = false;
				e.Cancel = true;
			}
		}
	}
}
