/*
 * Model classes for a JAR download description that is read and written as JSON with
 * Newtonsoft.Json. ApiJarDownload holds version data, the main class, a splash image and lists of
 * Java versions, JAR files and Java properties. ApiJarFile keeps its Main and NativeLib flags in
 * private string properties, and ApiJavaVersion writes its release state as an enum name.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace LorlaRio.FrameworkBrokerHost.Model
{
    public class ApiJarDownload
    {
        public string FsVersion { get; set; }

        public string LauncherMinVersion { get; set; }

        public bool DevBroker { get; set; }

        public string MainClass { get; set; }

        public string SplashImage { get; set; }

        /// <summary>
        /// The lists start empty rather than null, so a newly constructed instance can be iterated
        /// without null checks.
        /// </summary>
        public List<ApiJavaVersion> JavaVersions { get; set; } = new List<ApiJavaVersion>();

        public List<ApiJarFile> JarFiles { get; set; } = new List<ApiJarFile>();

        public List<string> JavaProperties { get; set; } = new List<string>();
    }

    public class ApiJarFile
    {
        public string Href { get; set; }

        public string Sha1 { get; set; }

        /// <summary>
        /// The JSON field Main is a string: only "1" reads as true, and false is stored as null so
        /// the field is left out of the output.
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore, PropertyName = "Main")]
        private string MainValue { get; set; }

        [JsonIgnore]
        public bool Main
        {
            get { return MainValue == "1"; }
            set { MainValue = value ? "1" : null; }
        }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string Os { get; set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string Architecture { get; set; }

        /// <summary>
        /// NativeLib uses the same encoding as Main: "1" is true, any other value is false, and
        /// false is omitted.
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore, PropertyName = "NativeLib")]
        private string NativeLibValue { get; set; }

        [JsonIgnore]
        public bool NativeLib
        {
            get { return NativeLibValue == "1"; }
            set { NativeLibValue = value ? "1" : null; }
        }

        public long Size { get; set; }
    }

    public class ApiJavaVersion
    {
        public int Version { get; set; }

        /// <summary>
        /// The release state is read and written as the enum member's name rather than its number.
        /// </summary>
        [JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
        public JavaReleaseState ReleaseState { get; set; }

        public override string ToString()
        {
            // The result is the version number followed by the state name in parentheses,
            // separated by a space.
            return Version.ToString() + " (" + ReleaseState.ToString() + ")";
        }
    }
}
