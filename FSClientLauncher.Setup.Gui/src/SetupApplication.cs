namespace FSClientLauncher.Setup.Gui
{
    using Microsoft.Deployment.WindowsInstaller;
    using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;
    using InstallMessage = Microsoft.Tools.WindowsInstallerXml.Bootstrapper.InstallMessage;
    using Microsoft.Win32;
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Reflection;
    using System.Text;
    using System.Threading;
    using System.Windows;
    using System.Windows.Interop;
    using System.Windows.Threading;
    using System.Xml.Linq;
    using FSClientLauncher.Setup.Gui.Services;
    using FSClientLauncher.Setup.Gui.ViewModel;
    using FSClientLauncher.Setup.Gui.Views;

    /// <summary>
    /// This is WiX Burn's BootstrapperApplication it will be loaded into the Burn
    /// engine immediately after the BA is created.
    ///
    /// This class is derived from BootstrapperApplication to provide a base class
    /// for your own BA. The only requirement is that type of your BA on the
    /// BootstrapeApplication element of the Bootstrapper Application Manifest
    /// (BAM) XML must inherit from BootstrapperApplication.
    /// </summary>
    internal class SetupApplication : BootstrapperApplication, IDisposable
    {
        #region Variables

        private const string BA_XML = "BootstrapperApplicationData.xml";
        private const string CMD_INSTALLDIR = "-installdir";
        public const string FSCL_PACKAGE_ID = "FSCL";

        private WizardWindow wizardWindow = null;
        private WizardWindowVM wizardWindowVM = null;
        private Dispatcher uiThreadDispatcher = null;
        private IGuiService guiService = null;
        private IUacService uacService = null;
        private AutoResetEvent detectCompleteHandle = null;
        private AutoResetEvent applyCompleteHandle = null;
        private volatile bool cancelProgressRequested = false;

        private LaunchAction launchAction = LaunchAction.Unknown;
        private ActionResult exitAction = ActionResult.Success;
        private Version relatedBundleVersion = null;
        private Version relatedMsiPackageVersion = null;
        private Version productFileVersion = null;
        private Version productVersionPadded = null;
        private Version productVersionTrimmed = null;
        private Version productVersionMinor = null;
        private string productVersionSuffix = null;
        private string architecture= null;
        private string manufacturer = null;
        private string manufacturerFolder = null;
        private string productName = null;
        private string productVersionMinorWithSuffix = null;
        private string productVersionTrimmedWithSuffix = null;
        private string featureFSSize = null;

        private string cmdInstallDir = null;
        private bool filesInUseActive = false;
        private bool cancelledByUser = false;
        private bool licenseAccepted = false;
        private string installDir = null;
        private const string installDirRegValueName = "InstallDir";
        private string installDirPersisted = null;
        private bool deleteUserData = false;

        #endregion

        #region Constructor

        /// <summary>
        /// Inititalizes a new instance of the SetupApplication class.
        /// </summary>
        public SetupApplication()
        {

        }

        /// <summary>
        /// Default entry point for Burn Bootstrapper Applications.
        /// </summary>
        protected override void Run()
        {
            try
            {
                Log("Retrieving launch action");
                this.launchAction = this.Command.Action;
                Log("Launch action is '" + this.launchAction.ToString() + "'");

                // Any other action, such as repair, modify or layout, ends with NotExecuted before
                // detection runs.
                if ((this.launchAction != LaunchAction.Uninstall) && (this.launchAction != LaunchAction.Install))
                {
                    Log("This installer can only run in install or uninstall mode!");
                    this.Engine.Quit((int)ActionResult.NotExecuted);
                    return;
                }

                // The command line must be parsed before Initialize, because
                // InitializeMsiProperties reads cmdInstallDir. In full UI mode it is never parsed,
                // so -installdir has no effect there.
                if (this.IsQuietMode)
                {
                    this.ParseCommandLine();
                }

                this.Initialize();

                this.detectCompleteHandle = new AutoResetEvent(initialState: false);
                this.applyCompleteHandle = new AutoResetEvent(initialState: false);

                this.InvokeDetect();

                Log("Waiting for detection to complete");
                // Detect only starts detection and returns at once. The DetectRelated* hooks fill
                // the related versions on the engine's thread, so IsUpgrade, HasRelatedBundle and
                // the checks below are only valid after DetectComplete sets this handle.
                this.detectCompleteHandle.WaitOne();
                Log("Detection complete");

                if (this.IsQuietMode)
                {
                    Log("Installer is running in quiet mode");

                    // An upgrade started by a related bundle skips the architecture, version and
                    // installed-state checks and goes straight to planning.
                    if (this.Command.Relation == RelationType.Upgrade)
                    {
                        Log("Installer is running in related upgrade mode, proceeding without checks");
                    }
                    else
                    {
                        if (!this.OSAndBundleBitMatch)
                        {
                            string installerBit = this.IsBundle64Bit ? "64" : "32";
                            string osBit = Environment.Is64BitOperatingSystem ? "64" : "32";
                            Log("Invalid installer architecture for this operating system");
                            Log("The " + installerBit + " Bit installer cannot be used on a " + osBit + " Bit operating system. Please use the " + osBit + " Bit installer instead.");
                            this.Engine.Quit((int)ActionResult.NotExecuted);
                            return;
                        }

                        // A related bundle that is not older than this bundle's file version
                        // blocks a quiet install or uninstall.
                        if (this.HasRelatedBundle && !this.IsUpgrade)
                        {
                            Log("The installer has detected a newer version of " + this.ProductName + " on your computer. Please uninstall this version first.");
                            this.Engine.Quit((int)ActionResult.NotExecuted);
                            return;
                        }

                        string productNameWithVersion = this.ProductName + " " + this.ProductVersionTrimmed?.ToString() + (!string.IsNullOrWhiteSpace(this.ProductVersionSuffix) ? " " + this.ProductVersionSuffix : string.Empty);

                        if (this.launchAction == LaunchAction.Uninstall)
                        {
                            Log("Installer is running in uninstall mode");

                            Log("Checking current installations and command line parameters");

                            // An uninstall also refuses to run when any related bundle was
                            // detected, not only when this bundle is missing.
                            if (!this.IsInstalled || this.HasRelatedBundle)
                            {
                                Log("Cannot find a current installation of '" + productNameWithVersion + "'");
                                this.Engine.Quit((int)ActionResult.NotExecuted);
                                return;
                            }

                            Log("Current installation found, proceeding with uninstall");
                        }
                        else
                        {
                            Log("Installer is running in install mode");

                            if (this.IsUpgrade)
                            {
                                Log("Current installation of older version found, proceeding with upgrade");
                                // IsUpgrade is only known after detection: choose the folder again, so
                                // -installdir is not used for the upgrade.
                                this.InitializeMsiProperties();
                            }
                            else
                            {
                                if (this.IsInstalled)
                                {
                                    Log("'" + productNameWithVersion + "' is already installed, no actions needed");
                                    this.Engine.Quit((int)ActionResult.NotExecuted);
                                    return;
                                }
                                else
                                {
                                    Log("No current installation found, proceeding with installation");
                                }
                            }
                        }
                    }

                    this.InvokePlan();

                    Log("Waiting for execution to complete");
                    // Quiet mode has no dispatcher loop to keep Run alive. PlanComplete starts
                    // Apply, and ApplyComplete sets this handle, so Run blocks here until the
                    // whole chain has finished and exitAction holds its final value.
                    this.applyCompleteHandle.WaitOne();
                }
                else
                {
                    Log("Installer is running in full UI mode");

                    // In UI mode, being launched from Add/Remove Programs with no related bundle
                    // is taken as a request to uninstall, whatever action the command line gave.
                    if (this.IsInstalled && !this.HasRelatedBundle)
                    {
                        Log("Current bundle is already installed and no related bundle was found. Setting launch action to '" + LaunchAction.Uninstall.ToString() + "'");
                        this.launchAction = LaunchAction.Uninstall;
                    }

                    this.uiThreadDispatcher = Dispatcher.CurrentDispatcher;

                    Log("Setting SynchronizationContext");
                    // The UI-mode code runs on this thread, and continuations that capture the
                    // current context post back to the wizard's dispatcher.
                    SynchronizationContext.SetSynchronizationContext(new DispatcherSynchronizationContext(this.uiThreadDispatcher));

                    this.guiService = new GuiService(this, this.uiThreadDispatcher);
                    this.uacService = new UacService();

                    Log("Initializing view model for main application window");
                    this.wizardWindowVM = new WizardWindowVM(this, this.guiService, this.uacService);

                    Log("Initializing main application window");
                    this.wizardWindow = new WizardWindow()
                    {
                        DataContext = this.wizardWindowVM
                    };

                    // Closing the wizard ends Dispatcher.Run below, and Run then goes on to report
                    // ExitAction to the engine. Without this handler the bootstrapper would never
                    // quit.
                    this.wizardWindow.Closed += (sender, args) => this.uiThreadDispatcher.InvokeShutdown();

                    Log("Showing main application window");
                    this.wizardWindow.Show();

                    Log("Running Dispatcher");
                    // This call blocks for as long as the wizard is open. In UI mode, planning and
                    // applying are started from the view model while this loop runs.
                    Dispatcher.Run();
                }

                this.Engine.Quit((int)this.ExitAction);
            }
            catch (Exception ex)
            {
                Log("An error occured while executing the Bootstrapper Application!" + Environment.NewLine + ex.ToString());
                this.Engine.Quit((int)ActionResult.Failure);
            }
        }

        /// <summary>
        /// Parses the command line arguments and saves them.
        /// </summary>
        private void ParseCommandLine()
        {
            Log("Parsing command line parameters");
            string[] args = this.Command.GetCommandLineArgs();

            for (int i = 0; i < args.Length; i++)
            {
                // The switch is matched case-insensitively. Its value is the next argument, and i
                // is advanced past it so the value is not read again as a switch; as the last
                // argument it has no value and is ignored.
                if (args[i].ToLowerInvariant() == CMD_INSTALLDIR && i + 1 < args.Length)
                {
                    Log("'" + CMD_INSTALLDIR + "' detected: '" + args[i + 1] + "'");
                    this.cmdInstallDir = args[i + 1];
                    i++;
                }
            }
        }

        /// <summary>
        /// Performs tasks before launching the bootstrapper.
        /// </summary>
        /// <remarks>
        /// Oft times bootstrapper applications will prepare or initialize values for variables using this method.
        /// </remarks>
        private void Initialize()
        {
            Log("Starting Initialization of Custom Bootstrapper Application");
            this.InitializeBundleProperties();
            this.InitializeMsiProperties();
            this.InitializeFeatureSizes();
        }

        /// <summary>
        /// Initializes bundle properties.
        /// </summary>
        private void InitializeBundleProperties()
        {
            const string action = "Action InitializeBundleProperties: ";

            /*
             * BUNDLE_ARCHITECTURE
             */

            Log(action + "Retrieving architecture");
            this.architecture = this.Engine.StringVariables["BUNDLE_ARCHITECTURE"];
            Log(action + "Architecture is '" + this.architecture + "'");

            /*
             * BUNDLE_MANUFACTURER
             */

            Log(action + "Retrieving manufacturer");
            this.manufacturer = this.Engine.StringVariables["BUNDLE_MANUFACTURER"];
            Log(action + "Manufacturer is '" + this.manufacturer + "'");

            /*
             * BUNDLE_MANUFACTURER_FOLDER
             */

            Log(action + "Retrieving manufacturer folder");
            this.manufacturerFolder = this.Engine.StringVariables["BUNDLE_MANUFACTURER_FOLDER"];
            Log(action + "Manufacturer folder is '" + this.manufacturerFolder + "'");

            /*
             * BUNDLE_PRODUCT_NAME
             */

            Log(action + "Retrieving product name");
            this.productName = this.Engine.StringVariables["BUNDLE_PRODUCT_NAME"];
            Log(action + "Product name is '" + this.productName + "'");

            /*
             * BUNDLE_PRODUCT_FILE_VERSION
             */

            Log(action + "Retrieving product file version in padded format");
            // Version.Parse throws on an empty or malformed variable, which also ends in Run's
            // catch with Failure.
            this.productFileVersion = Version.Parse(this.Engine.StringVariables["BUNDLE_PRODUCT_FILE_VERSION"]);
            Log(action + "Porduct file version is '" + this.productFileVersion.ToString() + "'");

            /*
             * BUNDLE_PRODUCT_VERSION_PADDED
             */

            Log(action + "Retrieving product version in padded format");
            this.productVersionPadded = Version.Parse(this.Engine.StringVariables["BUNDLE_PRODUCT_VERSION_PADDED"]);
            Log(action + "Product version in padded format is '" + this.productVersionPadded.ToString() + "'");

            /*
             * BUNDLE_PRODUCT_VERSION_TRIMMED
             */

            Log(action + "Retrieving product version in trimmed format");
            this.productVersionTrimmed = Version.Parse(this.Engine.StringVariables["BUNDLE_PRODUCT_VERSION_TRIMMED"]);
            Log(action + "Product version in trimmed format is '" + this.productVersionTrimmed.ToString() + "'");

            /*
             * BUNDLE_PRODUCT_VERSION_MINOR
             */

            Log(action + "Retrieving product version in minor format");
            this.productVersionMinor = Version.Parse(this.Engine.StringVariables["BUNDLE_PRODUCT_VERSION_MINOR"]);
            Log(action + "Product version in minor format is '" + this.productVersionMinor.ToString() + "'");

            /*
             * BUNDLE_PRODUCT_VERSION_SUFFIX
             */

            Log(action + "Retrieving version suffix");
            this.productVersionSuffix = this.Engine.StringVariables["BUNDLE_PRODUCT_VERSION_SUFFIX"];
            Log(action + "Version suffix is '" + this.productVersionSuffix.ToString() + "'");

            /*
             * BUNDLE_PRODUCT_VERSION_MINOR_WITH_SUFFIX
             */

            Log(action + "Retrieving minor version with suffix");
            this.productVersionMinorWithSuffix = this.Engine.StringVariables["BUNDLE_PRODUCT_VERSION_MINOR_WITH_SUFFIX"];
            Log(action + "Minor version with suffix is '" + this.productVersionMinorWithSuffix + "'");

            /*
             * BUNDLE_PRODUCT_VERSION_TRIMMED_WITH_SUFFIX
             */

            Log(action + "Retrieving trimmed version with suffix");
            this.productVersionTrimmedWithSuffix = this.Engine.StringVariables["BUNDLE_PRODUCT_VERSION_TRIMMED_WITH_SUFFIX"];
            Log(action + "Trimmed version with suffix is '" + this.productVersionTrimmedWithSuffix + "'");
        }

        /// <summary>
        /// Initializes MSI properties and settings.
        /// </summary>
        private void InitializeMsiProperties()
        {
            const string action = "Action InitializeMsiProperties: ";

            /*
             * Get previous installation directory from registry
             */

            Log(action + "Retrieving registry values of previous installation");
            // On a 64-bit OS the 64-bit view is opened explicitly, so this process reads the same
            // SOFTWARE key whether it runs as a 32-bit or a 64-bit process.
            using (RegistryKey baseKey = this.GetRegistryHiveOnBit(RegistryHive.LocalMachine))
            {
                // The path is built from the bundle variables, so InitializeBundleProperties must
                // have run first.
                string keyPath = @"SOFTWARE\" + this.ManufacturerFolder + @"\" + this.ProductName;
                Log(action + @"Opening registry key 'HKEY_LOCAL_MACHINE\" + keyPath);
                using (RegistryKey key = baseKey.OpenSubKey(keyPath))
                {
                    if (key != null)
                    {
                        Log(action + "Key exists");
                        this.installDirPersisted = this.GetRegistryValue(key, installDirRegValueName);
                    }
                    else
                    {
                        Log(action + "Key does not exist");
                    }
                }
            }

            /*
             * Set values of custom wix variables for MSI execution
             */

            if (!string.IsNullOrWhiteSpace(this.installDirPersisted))
            {
                // The install folder is chosen in this order. A folder from a previous
                // installation always wins. Next comes -installdir, used only for a fresh install.
                // Last comes the default.
                Log(action + "Setting install directory to value of previous installation ('" + this.installDirPersisted + "')");
                this.installDir = this.installDirPersisted;
            }
            else
            {
                if ((this.launchAction == LaunchAction.Install) && !this.IsUpgrade && !string.IsNullOrWhiteSpace(this.cmdInstallDir))
                {
                    Log(action + "Setting install directory from command line parameter '" + CMD_INSTALLDIR + "'");
                    this.installDir = this.cmdInstallDir;
                    Log(action + "Iinstall directory is from command line parameter '" + CMD_INSTALLDIR + "' is '" + this.installDir + "'");
                }
                else
                {
                    Log(action + "Setting default install directory");
                    // The drive comes from the system folder, and the folder name is fixed. For
                    // example, C:\Windows\system32 with manufacturer folder M and product P gives
                    // C:\Program Files\M\P.
                    this.installDir = Path.Combine(Path.GetPathRoot(Environment.SystemDirectory), "Program Files", this.ManufacturerFolder, this.ProductName);
                    Log(action + "Default install directory is '" + this.installDir + "'");
                }
            }
        }

        /// <summary>
        /// Initializes the feature sizes by reading them from the BAM XML
        /// </summary>
        private void InitializeFeatureSizes()
        {
            const string action = "Action InitializeFeatureSizes: ";

            Log(action + "Retrieving feature sizes from '" + BA_XML + "'");
            string xmlPath = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), BA_XML);
            Log(action + "Path of '" + BA_XML + "' is '" + xmlPath + "'");

            Log(action + "Opening '" + xmlPath + "'");
            XDocument document = XDocument.Load(xmlPath);
            XNamespace ns = "http://schemas.microsoft.com/wix/2010/BootstrapperApplicationData";

            Log(action + "Retrieving size for package '" + FSCL_PACKAGE_ID + "'");
            // First throws if the manifest has no package with this id. The exception reaches
            // Run's catch, and setup ends with Failure.
            var fscl = document
                .Descendants(ns + "WixPackageProperties")
                .Where(e => e.Attribute("Package").Value == FSCL_PACKAGE_ID)
                .First();

            string sizeBytes = fscl.Attribute("InstalledSize").Value;
            Log(action + "Size for package '" + FSCL_PACKAGE_ID + "' is " + sizeBytes + " bytes");

            Log(action + "Converting size to MB value");
            // Bytes are divided by 1000 twice (decimal MB), rounded to 2 places and formatted with
            // a dot. For example, 12345678 bytes becomes "12.35".
            this.featureFSSize = Math.Round(double.Parse(sizeBytes) / 1000 / 1000, 2).ToString(CultureInfo.GetCultureInfo("en-US"));
            Log(action + "Size of package '" + FSCL_PACKAGE_ID + "' in MB is '" + this.featureFSSize + "'");
        }

        /// <summary>
        /// Gets the value of the specified value name from the specified registry key.
        /// </summary>
        /// <param name="key">The registry key to read the value from.</param>
        /// <param name="regValueName">The name of the value to read.</param>
        /// <returns>The value of the specified registry value name or null if the key or the value doesn't exist or the regValueName argument is null or empty.</returns>
        private string GetRegistryValue(RegistryKey key, string regValueName)
        {
            const string action = "Action GetRegistryValue: ";
            string value = null;

            if (key == null)
            {
                Log(action + "Registry key is null!");
            }

            if (string.IsNullOrWhiteSpace(regValueName))
            {
                Log(action + "Argument 'regValueName' is null or empty!");
            }

            try
            {
                Log(action + "Trying to get value '" + regValueName + "' from registry key");
                value = key.GetValue(regValueName).ToString();
                Log(action + "Value '" + regValueName + "' from registry key is '" + value + "'");
            }
            catch
            {
                Log(action + "Error while retrieving value '" + regValueName + "' from registry key '" + key.Name + "'!");
            }

            return value;
        }

        /// <summary>
        /// Wrapper around Burn's Engine.Log method.
        /// </summary>
        /// <param name="message">The message to log in Burn's log.</param>
        private void Log(string message)
        {
            // Blank messages are dropped rather than written as empty lines to the Burn log.
            if (string.IsNullOrWhiteSpace(message))
            {
                return;
            }

            this.Engine.Log(LogLevel.Standard, message);
        }

        /// <summary>
        /// Invokes Burn's Engine.Detect() method on the main thread.
        /// </summary>
        private void InvokeDetect()
        {
            this.DetectRelatedBundle += SetupApplication_DetectRelatedBundle;
            this.DetectRelatedMsiPackage += SetupApplication_DetectRelatedMsiPackage;
            this.DetectComplete += SetupApplication_DetectComplete;

            this.Engine.Detect();
        }

        /// <summary>
        /// Invokes Burn's Engine.Plan(LaunchAction) method on the UI thread.
        /// </summary>
        public void InvokePlan()
        {
            this.PlanBegin += SetupApplication_PlanBegin;
            this.PlanComplete += SetupApplication_PlanComplete;

            this.Engine.Plan(this.launchAction);
        }

        /// <summary>
        /// Invokes Burn's Engine.Apply(IntPtr) method on the UI thread.
        /// </summary>
        public void InvokeApply()
        {
            IntPtr windowHandle = IntPtr.Zero;

            if (!this.IsQuietMode)
            {
                // The window handle must be read on the UI thread. In quiet mode it stays zero and
                // the engine has no owner window.
                windowHandle = this.InvokeOnUiThread(() => new WindowInteropHelper(this.wizardWindow).Handle);
            }

            this.Error += SetupApplication_Error;
            this.ExecuteFilesInUse += SetupApplication_ExecuteFilesInUse;

            // The progress and message hooks update wizardWindowVM, which exists only in UI mode,
            // so they are attached only there.
            if (!this.IsQuietMode)
            {
                this.ExecuteProgress += SetupApplication_ExecuteProgress;
                this.ExecuteMsiMessage += SetupApplication_ExecuteMsiMessage;
            }

            this.ApplyComplete += SetupApplication_ApplyComplete;

            this.Engine.Apply(windowHandle);
        }

        /// <summary>
        /// Invokes an action on the main UI thread.
        /// </summary>
        /// <param name="action">The action to invoke.</param>
        public void InvokeOnUiThread(Action action)
        {
            // When the caller is already on the UI thread the action runs directly, without a
            // dispatcher round trip. uiThreadDispatcher is set only in UI mode.
            if (!this.uiThreadDispatcher.CheckAccess())
            {
                this.uiThreadDispatcher.Invoke(action);
            }
            else
            {
                action.Invoke();
            }
        }

        /// <summary>
        /// Invokes a function on the main UI thread which returns a value.
        /// </summary>
        /// <typeparam name="TResult">Type of return value.</typeparam>
        /// <param name="func">The function to invoke.</param>
        /// <returns>The return value of the function.</returns>
        public TResult InvokeOnUiThread<TResult>(Func<TResult> func)
        {
            if (!this.uiThreadDispatcher.CheckAccess())
            {
                return this.uiThreadDispatcher.Invoke(func);
            }
            else
            {
                return func.Invoke();
            }
        }

        /// <summary>
        /// Sets the CancelledByUser property.
        /// </summary>
        public void SetCancelledByUser()
        {
            this.cancelledByUser = true;
        }

        /// <summary>
        /// Gets a list of files in use which was provided by the MSI callback 'ExecuteFilesInUse'.
        /// </summary>
        /// <param name="files">The list of files in use provided by the MSI callback 'ExecuteFilesInUse'.</param>
        /// <returns>A list of files in use with the process identifier if available.</returns>
        private IList<string> FormatFileInUseList(IList<string> files)
        {
            List<string> output = new List<string>();

            if (files != null || files.Count > 0)
            {
                int processId;

                // Process identifiers are available

                if (int.TryParse(files[0], out processId))
                {
                    // With leading ids the list is read in pairs of id and file name. An empty id
                    // ends the list.
                    for (int i = 0; i < files.Count; i += 2)
                    {
                        if (string.IsNullOrWhiteSpace(files[i]))
                        {
                            break;
                        }

                        output.Add(files[i + 1] + " (Process Id: " + files[i] + ")");
                    }
                }

                // Process identifiers follow the file names

                else if (int.TryParse(files[1], out processId))
                {
                    // Here each pair is a file name followed by its id.
                    for (int i = 0; i < files.Count; i += 2)
                    {
                        output.Add(files[i] + " (Process Id: " + files[i + 1] + ")");
                    }
                }

                // No process identifiers

                else
                {
                    for (int i = 0; i < files.Count; i += 2)
                    {
                        output.Add(files[i + 1]);
                    }
                }
            }

            return output;
        }

        /// <summary>
        /// Gets the registry hive on the bit of the OS.
        /// </summary>
        /// <param name="registryHive">The registry hive to retrieve.</param>
        /// <returns>The registry hive.</returns>
        public RegistryKey GetRegistryHiveOnBit(RegistryHive registryHive)
        {
            if (Environment.Is64BitOperatingSystem)
            {
                return RegistryKey.OpenBaseKey(registryHive, RegistryView.Registry64);
            }
            else
            {
                return RegistryKey.OpenBaseKey(registryHive, RegistryView.Registry32);
            }
        }

        /// <summary>
        /// Shows a close message if users wants to cancel progress.
        /// </summary>
        public MessageBoxResult ShowCloseMessageBox()
        {
            return guiService.ShowMessageBox("Cancel Installation?",
                                         "Cancel",
                                         MessageBoxButton.OKCancel,
                                         MessageBoxImage.Warning);
        }

        /// <summary>
        /// Requests the cancellation of the running progress.
        /// </summary>
        public void RequestCancelProgress()
        {
            this.CancelProgressRequested = true;
        }

        #endregion

        #region BootstrapperApplication Members

        public LaunchAction LaunchAction => this.launchAction;

        public ActionResult ExitAction
        {
            get
            {
                // A cancel by the user overrides whatever result the apply phase recorded.
                if (this.cancelledByUser)
                {
                    return ActionResult.UserExit;
                }
                else
                {
                    return this.exitAction;
                }
            }
        }

        #endregion

        #region Properties

        public Version RelatedBundleVersion => this.relatedBundleVersion;
        public Version RelatedMsiPackageVersion => this.relatedMsiPackageVersion;
        public Version ProductFileVersion => this.productFileVersion;
        public Version ProductVersionPadded => this.productVersionPadded;
        public Version ProductVersionTrimmed => this.productVersionTrimmed;
        public Version ProductVersionMinor => this.productVersionMinor;
        public string ProductVersionSuffix => this.productVersionSuffix;
        /// <summary>
        /// Only the exact value "x64" counts as 64-bit. Any other architecture string is treated as
        /// 32-bit.
        /// </summary>
        public bool IsBundle64Bit => this.architecture == "x64";
        public bool OSAndBundleBitMatch => ((this.IsBundle64Bit && Environment.Is64BitOperatingSystem) || (!this.IsBundle64Bit && !Environment.Is64BitOperatingSystem));
        public string Manufacturer => this.manufacturer;
        public string ManufacturerFolder => this.manufacturerFolder;
        public string ProductName => this.productName;
        public string ProductVersionMinorWithSuffix => this.productVersionMinorWithSuffix;
        public string ProductVersionTrimmedWithSuffix => this.productVersionTrimmedWithSuffix;
        public string FeatureFSSize => this.featureFSSize;
        /// <summary>
        /// "Installed" here means the bundle was launched from Add/Remove Programs. It is taken
        /// from the resume type, not from detection.
        /// </summary>
        public bool IsInstalled => this.Command.Resume == ResumeType.Arp;
        public bool IsUpgrade
        {
            get
            {
                bool msiUpgrade = (this.relatedMsiPackageVersion != null) && (this.relatedMsiPackageVersion < this.productFileVersion);
                bool bundleUpgrade = (this.relatedBundleVersion != null) && (this.relatedBundleVersion < this.productFileVersion);
                return msiUpgrade || bundleUpgrade;
            }
        }

        public bool HasRelatedBundle => this.relatedBundleVersion != null;
        public bool IsQuietMode
        {
            get
            {
                // Passive and Embedded display are handled like None: no wizard, no dialogs, and
                // log output only.
                return this.Command.Display == Display.None || this.Command.Display == Display.Passive || this.Command.Display == Display.Embedded;
            }
        }
        public bool CancelledByUser => this.cancelledByUser;
        public bool CancelProgressRequested
        {
            get { return this.cancelProgressRequested; }
            // Every assignment raises CancelProgressRequestedChanged, including the reset to false
            // after the prompt.
            protected set
            {
                this.cancelProgressRequested = value;
                this.FireCancelProgressRequestedChanged();
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the license was accepted.
        /// </summary>
        public bool LicenseAccepted { get => this.licenseAccepted; set => this.licenseAccepted = value; }

        /// <summary>
        /// Gets or sets the installation directory to use.
        /// </summary>
        public string InstallDir { get => this.installDir; set => this.installDir = value; }

        /// <summary>
        /// Gets the installation directory of a previous installation.
        /// </summary>
        public string InstallDirPersisted => this.installDirPersisted;

        /// <summary>
        /// Gets a value indicating whether user data should be deleted during uninstall.
        /// </summary>
        public bool DeleteUserData { get => this.deleteUserData; set => this.deleteUserData = value; }

        #endregion Properties

        #region Events

        public event EventHandler CancelProgressRequestedChanged;

        protected virtual void OnCancelProgressRequestedChanged(EventArgs e)
        {
            this.CancelProgressRequestedChanged?.Invoke(this, e);
        }

        private void FireCancelProgressRequestedChanged()
        {
            this.OnCancelProgressRequestedChanged(EventArgs.Empty);
        }

        #endregion Events

        #region Engine Event Hooks

        /// <summary>
        /// Engine Hook: Event handler for DetectRelatedBundle event during DetectComplete message handling.
        /// </summary>
        private void SetupApplication_DetectRelatedBundle(object sender, DetectRelatedBundleEventArgs e)
        {
            const string action = "Engine hook SetupApplication_DetectRelatedBundle: ";
            var relatedBundleVersion = e.Version.Trim();

            Log(action + "Found a related bundle with version '" + relatedBundleVersion + "'");
            this.relatedBundleVersion = relatedBundleVersion;
        }

        /// <summary>
        /// Engine Hook: Event handler for DetectRelatedMsiPackage event during DetectComplete message handling.
        /// </summary>
        private void SetupApplication_DetectRelatedMsiPackage(object sender, DetectRelatedMsiPackageEventArgs e)
        {
            const string action = "Engine hook SetupApplication_DetectRelatedMsiPackage: ";
            Version relatedMsiProductVersion = e.Version.Trim();

            Log(action + "Found a related MSI package with version '" + relatedMsiProductVersion + "'");
            this.relatedMsiPackageVersion = relatedMsiProductVersion;
        }

        /// <summary>
        /// Engine Hook: Event handler for DetectComplete event message handling.
        /// </summary>
        private void SetupApplication_DetectComplete(object sender, DetectCompleteEventArgs e)
        {
            const string action = "Engine hook SetupApplication_DetectComplete: ";

            // Unsubscribe events

            this.DetectRelatedBundle -= SetupApplication_DetectRelatedBundle;
            this.DetectComplete -= SetupApplication_DetectComplete;

            // Set detection finished

            Log(action + "Set DetectComplete WaitHandle");
            // Releases Run, which is waiting for detection on another thread.
            this.detectCompleteHandle.Set();
        }

        /// <summary>
        /// Engine Hook: Event handler for PlanBegin event during ApplyRegister message handling to prepare plan variables.
        /// </summary>
        private void SetupApplication_PlanBegin(object sender, PlanBeginEventArgs e)
        {
            // Pass custom burn variables to MSI

            this.Engine.StringVariables["FSCL_INSTALLDIR_REGVALUENAME"] = installDirRegValueName;
            // The variables are set at plan start, so the MSI sees the folder as it stands at that
            // moment, including any change made in the wizard.
            this.Engine.StringVariables["FSCL_INSTALLDIR"] = this.InstallDir;
            this.Engine.StringVariables["FSCL_INSTALLDIR_PERSISTED"] = this.InstallDirPersisted;
            // The MSI receives the flag as the string "1" or "0".
            this.Engine.StringVariables["FSCL_DELETE_USER_DATA"] = this.DeleteUserData ? "1" : "0";
        }

        /// <summary>
        /// Engine Hook: Event handler for PlanComplete event during ApplyRegister message handling to approve plan.
        /// </summary>
        private void SetupApplication_PlanComplete(object sender, PlanCompleteEventArgs e)
        {
            // Unsubscribe events

            this.PlanBegin -= SetupApplication_PlanBegin;
            // Plan handlers are removed before Apply starts, so a later plan does not attach them
            // a second time.
            this.PlanComplete -= SetupApplication_PlanComplete;

            // Start apply

            this.InvokeApply();
        }

        /// <summary>
        /// Engine Hook: Event handler for Error event during ApplyExecute message handling to display error message.
        /// </summary>
        private void SetupApplication_Error(object sender, global::Microsoft.Tools.WindowsInstallerXml.Bootstrapper.ErrorEventArgs e)
        {
            const string action = "Engine hook SetupApplication_Error: ";

            try
            {
                StringBuilder output = new StringBuilder();
                output.Append("ERROR DURING INSTALL EXECUTION!");
                output.Append(" Message: ");
                output.Append("\"" + e.ErrorMessage + "\"");
                output.Append(", Type: ");
                output.Append(e.ErrorType.ToString());
                output.Append(", Error Code: ");
                output.Append(e.ErrorCode.ToString());
                output.Append(", Package ID: ");
                output.Append(e.PackageId);
                IList<string> errorData = e.Data;

                if (errorData != null && errorData.Count > 0)
                {
                    for (int i = 0; i < errorData.Count; i++)
                    {
                        output.Append(", Data [" + i.ToString() + "]: ");
                        output.Append(errorData[i]);
                    }
                }

                Log(output.ToString());
            }
            catch (Exception error)
            {
                Log(action + "Exception occured!" + Environment.NewLine + error.ToString());
            }
        }

        /// <summary>
        /// Engine Hook: Event handler for ExecuteFilesInUse event during ApplyExecute message handling.
        /// </summary>
        /// <remarks>
        /// There is a bug in Windows Installer v3.0, v3.1, v4.0 and v4.5 which causes the ExecuteFilesInUse callback to be called twice.
        /// The first method call lists the correct files in use, the second method call has an empty file list and should be ignored.
        /// </remarks>
        private void SetupApplication_ExecuteFilesInUse(object sender, ExecuteFilesInUseEventArgs e)
        {
            const string action = "Engine hook SetupApplication_ExecuteFilesInUse: ";

            try
            {
                // Windows Installer calls this hook twice for one lock event (see the remarks
                // above). The flag flips on each call, so the first call of each pair, which has
                // the files, is shown or logged and the empty second is answered with Retry.
                this.filesInUseActive = !this.filesInUseActive;

                if (!this.filesInUseActive)
                {
                    Log(action + "Scipping unnecessary MSI callback 'ExecuteFilesInUse'");
                    e.Result = Result.Retry;
                }
                else
                {
                    IList<string> files = e.Files;
                    if ((files == null) || (files.Count == 0))
                    {
                        e.Result = Result.Retry;
                    }
                    else
                    {
                        IList<string> filesFormated = this.FormatFileInUseList(files);

                        if (this.IsQuietMode)
                        {
                            Log(action + "Installer cannot continue because the following files are in use:");
                            foreach (string file in filesFormated)
                            {
                                Log(action + file);
                            }
                            // Quiet mode cannot ask the user, so locked files cancel the apply.
                            // This counts as a failure, not as a user cancel.
                            e.Result = Result.Cancel;
                        }
                        else
                        {
                            // Open dialog on UI thread

                            bool? showDialogResult = this.InvokeOnUiThread(() =>
                            {
                                FilesInUseWindow dialog = new FilesInUseWindow();
                                dialog.DataContext = new FilesInUseWindowVM(filesFormated);
                                return dialog.ShowDialog();
                            });

                            // Evaluate dialog result

                            if (showDialogResult ?? false)
                            {
                                e.Result = Result.Retry;
                            }
                            else
                            {
                                this.SetCancelledByUser();
                                e.Result = Result.Cancel;
                            }
                        }
                    }
                }
            }
            catch
            {
                // Cancel is set before rethrowing, so the engine does not retry after an
                // unexpected error.
                e.Result = Result.Cancel;
                throw;
            }
        }

        /// <summary>
        /// Engine Hook: Event handler for ExecuteProgress event during ApplyExecute message handling to show progress.
        /// </summary>
        private void SetupApplication_ExecuteProgress(object sender, ExecuteProgressEventArgs e)
        {
            const string action = "Engine hook SetupApplication_ExecuteProgress: ";

            // A cancel request is only acted on at the next progress tick. The flag is reset
            // whatever the user answers, so choosing Cancel in the prompt lets the installation
            // continue.
            if (this.cancelProgressRequested)
            {
                Log(action + "Cancellation of running progress was requested!");
                if (this.ShowCloseMessageBox() == MessageBoxResult.OK)
                {
                    this.SetCancelledByUser();
                    e.Result = Result.Cancel;
                }
                this.CancelProgressRequested = false;
            }

            // OverallPercentage covers the whole apply, from 0 to 100.
            this.wizardWindowVM.SetProgressValue(e.OverallPercentage);
        }

        /// <summary>
        /// Engine Hook: Event handler for ExecuteMsiMessage event during ApplyExecute message handling to set execution progress status text.
        /// </summary>
        private void SetupApplication_ExecuteMsiMessage(object sender, ExecuteMsiMessageEventArgs e)
        {
            if (e.MessageType == InstallMessage.ActionStart)
            {
                if (!string.IsNullOrWhiteSpace(e.Message))
                {
                    // For ActionStart messages, Data[1] holds the action's description text, which
                    // is shown as the status.
                    if (e.Data.Count > 1)
                    {
                        this.wizardWindowVM.SetProgressStatus(e.Data[1]);
                    }
                }
            }
        }

        /// <summary>
        /// Engine Hook: Event handler for ApplyComplete event during ApplyExecute message handling to display execution result.
        /// </summary>
        private void SetupApplication_ApplyComplete(object sender, ApplyCompleteEventArgs e)
        {
            const string action = "Engine hook SetupApplication_ApplyComplete: ";

            // Unsubscribe events

            this.Error -= SetupApplication_Error;
            this.ExecuteFilesInUse -= SetupApplication_ExecuteFilesInUse;
            this.ExecuteProgress -= SetupApplication_ExecuteProgress;
            this.ExecuteMsiMessage -= SetupApplication_ExecuteMsiMessage;
            this.ApplyComplete -= SetupApplication_ApplyComplete;

            // Handle execution result

            if (e.Status >= 0)
            {
                // Status is an HRESULT. Zero or a positive value counts as success, and a negative
                // value counts as failure.
                if (!this.IsQuietMode)
                {
                    this.wizardWindowVM.ShowFinishedDialog();
                }
                Log(action + "Execution phase ended successfully. Setting exit action to '" + ActionResult.Success.ToString() + "'");
                this.exitAction = ActionResult.Success;
            }
            else
            {
                if (!this.IsQuietMode)
                {
                    if (this.CancelledByUser)
                    {
                        this.wizardWindowVM.ShowUserCancelDialog();
                    }
                    else
                    {
                        this.wizardWindowVM.ShowErrorDialog();
                    }
                }
                Log(action + "Execution phase failed. Setting exit action to '" + ActionResult.Failure.ToString() + "'");
                this.exitAction = ActionResult.Failure;
            }

            // Set execution finished

            Log(action + "Set ApplyComplete WaitHandle");
            // Releases the quiet-mode wait in Run. In UI mode nothing waits on this handle.
            this.applyCompleteHandle.Set();
        }

        #endregion Engine Event Hooks

        #region IDisposable Support

        private bool disposedValue = false;

        /// <summary>
        /// Releases all ressources.
        /// </summary>
        /// <param name="disposing">Value indicating whether we are currently disposing.</param>
        protected virtual void Dispose(bool disposing)
        {
            // Repeated calls release the wait handles only once.
            if (!this.disposedValue)
            {
                if (disposing)
                {
                    if (this.detectCompleteHandle != null)
                    {
                        this.detectCompleteHandle.Dispose();
                    }

                    if (this.applyCompleteHandle != null)
                    {
                        this.applyCompleteHandle.Dispose();
                    }
                }
                this.disposedValue = true;
            }
        }

        /// <summary>
        /// Releases all ressources.
        /// </summary>
        public void Dispose()
        {
            this.Dispose(true);
        }

        #endregion IDisposable Support
    }
}
