namespace FSClientLauncher.Setup.Gui.ViewModel
{
    using System.Windows.Input;
    using LorlaRio.FSClientLauncher.Base;
    using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;
    using FSClientLauncher.Setup.Gui.Services;

    /// <summary>
    /// View model of the wizard. Its pages follow PageIndex.
    /// </summary>
    internal class WizardWindowVM : BaseVm
    {
        public const int PageStart = 0;
        public const int PageProgress = 1;
        public const int PageFinished = 2;
        public const int PageCancelled = 3;
        public const int PageError = 4;

        private readonly SetupApplication application;
        private readonly IUacService uacService;
        private int pageIndex = PageStart;
        private bool isRunning = false;
        private int progressValue = 0;
        private string progressStatus = null;

        public WizardWindowVM(SetupApplication application, IGuiService guiService, IUacService uacService)
        {
            this.application = application;
            this.uacService = uacService;
            this.StartCommand = new DelegateCommand(_ => this.Start());
            this.CancelCommand = new DelegateCommand(_ => this.application.RequestCancelProgress());
            this.application.CancelProgressRequestedChanged += (sender, args) => this.application.InvokeOnUiThread(() => this.FirePropertyChanged(nameof(this.CanCancel)));
        }

        public ICommand StartCommand { get; }
        public ICommand CancelCommand { get; }

        public bool IsUninstall => this.application.LaunchAction == LaunchAction.Uninstall;

        public string Title => (this.IsUninstall ? "Uninstall " : this.application.IsUpgrade ? "Upgrade " : "Install ") + this.application.ProductName + " " + this.application.ProductVersionTrimmedWithSuffix;

        public string StartText => this.IsUninstall ? "Uninstall" : this.application.IsUpgrade ? "Upgrade" : "Install";

        public string Manufacturer => this.application.Manufacturer;

        public string FeatureFSSize => this.application.FeatureFSSize;

        /// <summary>
        /// The start button carries the UAC shield when the engine will ask for elevation.
        /// </summary>
        public bool ShowUacShield => !this.uacService.IsElevated;

        public bool LicenseAccepted
        {
            get => this.application.LicenseAccepted;
            set
            {
                this.application.LicenseAccepted = value;
                this.FirePropertyChanged(nameof(this.LicenseAccepted));
                this.FirePropertyChanged(nameof(this.CanStart));
            }
        }

        public string InstallDir
        {
            get => this.application.InstallDir;
            set
            {
                this.application.InstallDir = value;
                this.FirePropertyChanged(nameof(this.InstallDir));
            }
        }

        /// <summary>
        /// The folder of a previous installation cannot be changed.
        /// </summary>
        public bool IsInstallDirReadOnly => !string.IsNullOrWhiteSpace(this.application.InstallDirPersisted);

        public bool DeleteUserData
        {
            get => this.application.DeleteUserData;
            set
            {
                this.application.DeleteUserData = value;
                this.FirePropertyChanged(nameof(this.DeleteUserData));
            }
        }

        /// <summary>
        /// An uninstall needs no license; an install or upgrade needs it accepted.
        /// </summary>
        public bool CanStart => this.IsUninstall || this.LicenseAccepted;

        public bool CanCancel => this.IsRunning && !this.application.CancelProgressRequested;

        public int PageIndex { get => this.pageIndex; private set => this.SetValue(ref this.pageIndex, value); }

        public bool IsRunning
        {
            get => this.isRunning;
            private set
            {
                if (this.SetValue(ref this.isRunning, value))
                {
                    this.FirePropertyChanged(nameof(this.CanCancel));
                }
            }
        }

        public int ProgressValue { get => this.progressValue; private set => this.SetValue(ref this.progressValue, value); }

        public string ProgressStatus { get => this.progressStatus; private set => this.SetValue(ref this.progressStatus, value); }

        /// <summary>
        /// Closing the wizard on its start page counts as a cancel by the user.
        /// </summary>
        public void CloseAtStart()
        {
            if (this.PageIndex == PageStart)
            {
                this.application.SetCancelledByUser();
            }
        }

        public void SetProgressValue(int value) => this.application.InvokeOnUiThread(() => this.ProgressValue = value);

        public void SetProgressStatus(string status) => this.application.InvokeOnUiThread(() => this.ProgressStatus = status);

        public void ShowFinishedDialog() => this.ShowPage(PageFinished);

        public void ShowUserCancelDialog() => this.ShowPage(PageCancelled);

        public void ShowErrorDialog() => this.ShowPage(PageError);

        private void Start()
        {
            this.IsRunning = true;
            this.PageIndex = PageProgress;
            // Plan runs on the engine's thread; PlanComplete then starts Apply.
            this.application.InvokePlan();
        }

        private void ShowPage(int page)
        {
            this.application.InvokeOnUiThread(() =>
            {
                this.IsRunning = false;
                this.PageIndex = page;
            });
        }
    }
}
