namespace LorlaRio.FSClientLauncher.Enums
{
	/// <summary>
	/// Direct: no proxy. Windows: the system proxy with the user's default credentials.
	/// </summary>
	public enum ProxyModes
	{
		Direct,
		Windows
	}
}
