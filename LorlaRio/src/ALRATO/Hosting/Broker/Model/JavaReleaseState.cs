namespace ALRATO.Hosting.Broker.Model
{
	/// <summary>
	/// How far the broker application vouches for a Java version; read from the broker JSON by name.
	/// </summary>
	public enum JavaReleaseState
	{
		None,
		Supported,
		Recommended
	}
}
