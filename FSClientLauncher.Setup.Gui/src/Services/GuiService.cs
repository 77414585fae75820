namespace FSClientLauncher.Setup.Gui.Services
{
    using System.Windows;
    using System.Windows.Threading;

    /// <summary>
    /// Shows message boxes on the wizard's UI thread.
    /// </summary>
    internal class GuiService : IGuiService
    {
        private readonly Dispatcher dispatcher;

        public GuiService(SetupApplication application, Dispatcher dispatcher)
        {
            this.dispatcher = dispatcher;
        }

        public MessageBoxResult ShowMessageBox(string text, string caption, MessageBoxButton button, MessageBoxImage image)
        {
            return this.dispatcher.Invoke(() => MessageBox.Show(text, caption, button, image));
        }
    }
}
