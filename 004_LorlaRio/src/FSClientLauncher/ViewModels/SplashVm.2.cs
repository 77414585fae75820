using LorlaRio.FSClientLauncher.Base;

namespace LorlaRio.FSClientLauncher.ViewModels
{
    public class SplashVm : BaseVm
    {
        public static SplashVm Get { get; } = new SplashVm();

        /// <summary>
        /// The version text shown on both splash windows.
        /// </summary>
        public string Version
        {
            get => FrameworkExceptions.VersionUtilities.GetAssemblyDisplayVersion();
        }
    }
}
