using LorlaRio.FSClientLauncher.Base;
using System.Windows.Input;

namespace LorlaRio.FSClientLauncher.ViewModels
{
    /// <summary>
    /// The console window's view model, shared as one instance.
    /// </summary>
    public class ConsoleVm : BaseVm
    {
        public static ConsoleVm Get { get; } = new ConsoleVm();

        public string Version
        {
            get => FrameworkExceptions.VersionUtilities.GetAssemblyDisplayVersion();
        }

        /// <summary>
        /// Opens the general launcher help topic, not the configuration topic.
        /// </summary>
        public ICommand ShowHelpCommand { get; } = new DelegateCommand(obj => FrameworkExceptions.Util.FSDocsUtil.OpenOnlineHelp(new FrameworkExceptions.HelpTopic("fsclientlauncher/fsclientlauncher-common")));
    }
}
