namespace FSClientLauncher.Setup.Gui.Views
{
    using System.Windows;

    internal partial class FilesInUseWindow : Window
    {
        public FilesInUseWindow()
        {
            this.InitializeComponent();
        }

        private void Retry_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }
    }
}
