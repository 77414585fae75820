/*
 * Assembly-level attribute, allowed several times per assembly, that pairs a version string with a
 * purpose value and also exposes the version parsed as a System.Version.
 */
using System;

namespace LorlaRio.FrameworkExceptions
{
	/// <summary>
	/// Marks an assembly with a version number and a purpose.
	/// </summary>
	[AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
	public class FSAssemblyVersionListEntryAttribute : Attribute
	{
		private readonly string version;
		private readonly VersionEntryPurpose purpose;

		public FSAssemblyVersionListEntryAttribute(string version, VersionEntryPurpose purpose)
		{
			this.version = version;
			this.purpose = purpose;
		}

		public VersionEntryPurpose Purpose { get { return purpose; } }
		public string Version { get { return version; } }
		/// <summary>
		/// A new Version is parsed on every read.
		/// </summary>
		public Version VersionAsObjects { get { return new Version(version); } }
	}
}
