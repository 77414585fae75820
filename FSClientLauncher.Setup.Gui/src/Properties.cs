using FSClientLauncher.Setup.Gui;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;

// Burn's managed host creates the BootstrapperApplication named here.
[assembly: BootstrapperApplication(typeof(SetupApplication))]
