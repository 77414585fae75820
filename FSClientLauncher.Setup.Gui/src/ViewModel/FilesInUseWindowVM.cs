namespace FSClientLauncher.Setup.Gui.ViewModel
{
    using System.Collections.Generic;
    using LorlaRio.FSClientLauncher.Base;

    /// <summary>
    /// View model of the dialog that lists the files in use.
    /// </summary>
    internal class FilesInUseWindowVM : BaseVm
    {
        public FilesInUseWindowVM(IList<string> files)
        {
            this.Files = files;
        }

        public IList<string> Files { get; }
    }
}
