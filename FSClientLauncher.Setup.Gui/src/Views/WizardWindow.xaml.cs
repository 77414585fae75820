namespace FSClientLauncher.Setup.Gui.Views
{
    using System.ComponentModel;
    using System.Windows;
    using FSClientLauncher.Setup.Gui.ViewModel;

    internal partial class WizardWindow : Window
    {
        public WizardWindow()
        {
            this.InitializeComponent();
            this.DataContextChanged += (sender, args) =>
                this.installOptions.Visibility = this.Vm.IsUninstall ? Visibility.Collapsed : Visibility.Visible;
        }

        private WizardWindowVM Vm => (WizardWindowVM)this.DataContext;

        private void Close_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// While the setup runs, closing asks to cancel instead; on the start page it is a cancel by the user.
        /// </summary>
        private void Window_Closing(object sender, CancelEventArgs e)
        {
            if (this.Vm.IsRunning)
            {
                e.Cancel = true;
                this.Vm.CancelCommand.Execute(null);
            }
            else
            {
                this.Vm.CloseAtStart();
            }
        }
    }
}
