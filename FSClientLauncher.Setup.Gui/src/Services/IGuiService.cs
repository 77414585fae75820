namespace FSClientLauncher.Setup.Gui.Services
{
    using System.Windows;

    /// <summary>
    /// Shows dialogs of the wizard; callable from the engine's threads.
    /// </summary>
    internal interface IGuiService
    {
        MessageBoxResult ShowMessageBox(string text, string caption, MessageBoxButton button, MessageBoxImage image);
    }
}
