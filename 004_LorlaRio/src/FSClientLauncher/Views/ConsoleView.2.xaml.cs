using System;
using System.Diagnostics;
using System.Text;
using System.Windows;
using LorlaRio.FSClientLauncher.Services;
using LorlaRio.FSClientLauncher.ViewModels;

using System.Collections.Concurrent;
using System.Windows.Threading;
using System.ComponentModel;

namespace LorlaRio.FSClientLauncher.Views
{
    public partial class ConsoleView : Window
    {
        /// <summary>
        /// Chunks may arrive from other threads; the queue buffers them until the UI thread drains
        /// them.
        /// </summary>
        private readonly ConcurrentQueue<string> dataQueue = new ConcurrentQueue<string>();
        private bool alreadyShown;

        public ConsoleView()
        {
            this.DataContext = ConsoleVm.Get;
            ConsoleService.Get.DataReceived += Console_DataReceived;
            InitializeComponent();
        }

        private void EnsureVisible()
        {
            // Only the first chunk after a reset shows the window, replays the full log history
            // and hides the splash.
            if (!alreadyShown)
            {
                alreadyShown = true;

                // The snapshot is taken here, before the UI callback runs, so chunks queued in
                // between may appear twice.
                var content = ConsoleService.Get.GetContent();

                this.Dispatcher.BeginInvoke(DispatcherPriority.Background, (Action)(() =>
                {
                    SplashService.Get.HideSplash();

                    Show();

                    TextOutput.Text = content;
                    TextOutput.ScrollToEnd();
                }));
            }
        }

        private void Console_DataReceived(object sender, string e)
        {
            EnsureVisible();

            if (!string.IsNullOrEmpty(e))
            {
                dataQueue.Enqueue(e);

                // Several posted callbacks may find the queue already emptied by an earlier one;
                // the Count and Length checks skip those.
                this.Dispatcher.BeginInvoke(DispatcherPriority.Background, (Action)(() =>
                {
                    if (dataQueue.Count > 0)
                    {
                        var batch = new StringBuilder();

                        // Draining everything in one pass turns many small appends into a single
                        // TextBox update.
                        while (dataQueue.TryDequeue(out var data))
                        {
                            batch.Append(data);
                        }

                        if (batch.Length > 0)
                        {
                            TextOutput.AppendText(batch.ToString());
                            TextOutput.ScrollToEnd();
                        }
                    }
                }));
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
            // While the client runs, closing only hides the window and clears its history, and the
            // next output shows it again. Once the client has stopped, the window really closes.
            if (LaunchService.Get.IsRunning)
            {
                // Hide console but let the client running
                ConsoleService.Get.Clear();

                this.Visibility = Visibility.Hidden;
                // Resetting the flag lets the next data chunk show the window again.
                alreadyShown = false;
                e.Cancel = true;
            }
        }
    }
}
