/*
 * Shows modal message boxes with a fixed caption through the application dispatcher, so callers
 * off the UI thread can use it and still get the clicked button back.
 */
using System.Windows;
using System.Windows.Threading;

namespace LorlaRio.FSClientLauncher.Services
{
    public class MessageBoxService
    {
        private const string MessageCaption = "FS Client Launcher";

        public static readonly MessageBoxService Get = new MessageBoxService();
         
        private MessageBoxService()
        {
        }

        public MessageBoxResult Msg(string message, MessageBoxButton buttons = MessageBoxButton.OK, MessageBoxImage icon = MessageBoxImage.None)
        {
            MessageBoxResult result = MessageBoxResult.OK;
            // Invoke is synchronous, so result holds the answer when returned.
            Application.Current.Dispatcher.Invoke(() =>
            {
                result = MessageBox.Show(message, MessageCaption, buttons, icon);
            });
            return result;
        }
    }
}
