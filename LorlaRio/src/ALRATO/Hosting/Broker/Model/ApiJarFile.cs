/*
 * Describes one jar file entry for Newtonsoft.Json, where the boolean flags are carried as the
 * string "1" or left out entirely.
 */
using Newtonsoft.Json;

namespace ALRATO.Hosting.Broker.Model
{
	public class ApiJarFile
	{
		public string Href { get; set; }
		public string Sha1 { get; set; }

		/// <summary>
		/// True serializes as "1", while false becomes null and is omitted from the JSON; any
		/// stored value other than "1" reads back as false.
		/// </summary>
		[JsonProperty(NullValueHandling = NullValueHandling.Ignore, PropertyName = "Main")]
		private string MainValue { get; set; }
		[JsonIgnore]
		public bool Main { get => MainValue == "1"; set => MainValue = value ? "1" : null; }

		[JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
		public string Os { get; set; }

		[JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
		public string Architecture { get; set; }


		[JsonProperty(NullValueHandling = NullValueHandling.Ignore, PropertyName = "NativeLib")]
		private string NativeLibValue { get; set; }
		[JsonIgnore]
		public bool NativeLib { get => NativeLibValue == "1"; set => NativeLibValue = value ? "1" : null; }


		public long Size { get; set; }
	}
}
