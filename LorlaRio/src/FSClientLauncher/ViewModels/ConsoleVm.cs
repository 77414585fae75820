/*
 * View model for the console window, one shared static instance exposing the launcher's display
 * version and a command that opens the console help topic.
 */
using LorlaRio.FSClientLauncher.Base;
using ALRATO.Shared;
using ALRATO.Shared.Util;
using System.Windows.Input;

namespace LorlaRio.FSClientLauncher.ViewModels
{
	public class ConsoleVm : BaseVm
	{
		public static ConsoleVm Get { get; } = new ConsoleVm();

		public string Version
		{
			get => VersionUtilities.GetAssemblyDisplayVersion();
		}

		public ICommand ShowHelpCommand { get; } = new DelegateCommand(obj => FSDocsUtil.OpenOnlineHelp(new HelpTopic("fsclientlauncher/fsclientlauncher-common")));
	}
}
