/*
 * Shared static view model giving the splash windows the launcher's display version.
 */
using ALRATO.Shared;
using LorlaRio.FSClientLauncher.Base;

namespace LorlaRio.FSClientLauncher.ViewModels
{
	public class SplashVm : BaseVm
	{
		public static SplashVm Get { get; } = new SplashVm();

		public string Version
		{
			get => VersionUtilities.GetAssemblyDisplayVersion();
		}
	}
}
