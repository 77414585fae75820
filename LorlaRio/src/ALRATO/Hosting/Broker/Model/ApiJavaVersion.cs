/*
 * Java major version with a release state serialized as its enum name; ToString prints the version
 * followed by the state in parentheses.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace ALRATO.Hosting.Broker.Model
{
	public class ApiJavaVersion
	{
		public int Version { get; set; }

		[JsonConverter(typeof(StringEnumConverter))]
		public JavaReleaseState ReleaseState { get; set; }

		public override string ToString()
		{
			return Version.ToString() + " (" + ReleaseState.ToString() + ")";
		}
	}
}
