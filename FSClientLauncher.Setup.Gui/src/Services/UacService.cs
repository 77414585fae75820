namespace FSClientLauncher.Setup.Gui.Services
{
    using System.Security.Principal;

    internal class UacService : IUacService
    {
        public bool IsElevated => new WindowsPrincipal(WindowsIdentity.GetCurrent()).IsInRole(WindowsBuiltInRole.Administrator);
    }
}
