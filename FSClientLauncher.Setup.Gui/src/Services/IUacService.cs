namespace FSClientLauncher.Setup.Gui.Services
{
    /// <summary>
    /// Tells whether the setup already runs elevated.
    /// </summary>
    internal interface IUacService
    {
        bool IsElevated { get; }
    }
}
