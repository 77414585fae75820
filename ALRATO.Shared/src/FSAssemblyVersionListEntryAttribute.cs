/*
 * Repeatable assembly-level attribute storing a version string with its purpose; VersionAsObjects
 * parses the string on every read, so a malformed string throws there and not when the attribute
 * is constructed.
 */
using System;

namespace ALRATO.Shared {
	[AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
	public class FSAssemblyVersionListEntryAttribute : Attribute {
		readonly string version;
		readonly VersionEntryPurpose purpose;

		public FSAssemblyVersionListEntryAttribute(string version, VersionEntryPurpose purpose) {
			this.version = version;
			this.purpose = purpose;
		}

		public VersionEntryPurpose Purpose {
			get { 
				return purpose; 
			}
		}

		public string Version {
			get { 
				return version; 
			}
		}

		public Version VersionAsObjects {
			get {
				return new Version(version);
			}
		}
	}
}
