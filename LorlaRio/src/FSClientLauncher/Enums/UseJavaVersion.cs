namespace LorlaRio.FSClientLauncher.Enums
{
	/// <summary>
	/// Which of the broker's Java versions the launcher may choose.
	/// </summary>
	public enum UseJavaVersion
	{
		Recommended,
		Supported,
		Experimental
	}
}
