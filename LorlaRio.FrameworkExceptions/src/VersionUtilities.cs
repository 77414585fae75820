using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Reflection;


namespace LorlaRio.FrameworkExceptions
{
    /// <summary>
    /// Allows version strings to be compared because the regular <see cref="System.String.CompareOrdinal(string,string)"/>
    /// doesn't sort the versions correctly.
    /// This class ensures that version strings are compared correctly with respect to sub-version numbers.
    /// </summary>
    public static class VersionUtilities
    {
        /// <summary>
        /// Value of the key to value category of assembly version; The Category (has to stay German).
        /// </summary>
        public const string DEVELOPING = "In Arbeit";
        /// <summary>
        /// Value of the key for the assembly; releases have always a blank description.
        /// </summary>
        public const string RELEASE = "";
        /// <summary>
        /// Value of the key for the assembly; internal stands not public.
        /// </summary>
        public const string INTERNAL = "Intern";
        /// <summary>
        /// Value of the key for the assembly; preview stands for a testing version.
        /// </summary>
        public const string PREVIEW = "Preview";

        /// <summary>
        /// Each of these fields is filled on first use and then reused for the rest of the process;
        /// none of them is ever reset.
        /// </summary>
        private static Version? assemblyVersion;
        private static Version? fileVersion;

        private static string? displayVersion;
        private static string? informationalVersion;
        private static string? assemblyDescription;

        /// <summary>
        /// Gets all assembly version attributes.
        /// </summary>
        /// <param name="purpose">The optional <see cref="VersionEntryPurpose"/> which the assembly entries have to apply. The default is <see cref="VersionEntryPurpose.All"/> which indicate no filtering.</param>
        /// <returns>The sequence of all assembly version entries attributes with the given <paramref name="purpose"/>.</returns>
        public static IEnumerable<Version> GetAssemblyVersionListEntries(VersionEntryPurpose purpose = VersionEntryPurpose.All)
        {
            // The entry assembly is null when the code is hosted from unmanaged code, so the
            // executing assembly is used instead.
            Assembly? assembly = Assembly.GetEntryAssembly() ?? Assembly.GetExecutingAssembly();
            if (assembly is not null)
            {
                object[]? attributes = assembly.GetCustomAttributes(typeof(FSAssemblyVersionListEntryAttribute), true);
                if (attributes is not null)
                {
                    // A flag test, not an equality test: an entry matches when it shares any bit
                    // with purpose, so All (every bit but the sign bit) matches every entry and
                    // None matches nothing.
                    foreach (var attr in attributes.OfType<FSAssemblyVersionListEntryAttribute>().Where(a => (a.Purpose & purpose) != 0).Select(a => a.VersionAsObjects).Distinct())
                    {
                        yield return attr;
                    }
                }
            }
        }

        /// <summary>
        /// Gets the assembly version, without modifications like <see cref="DEVELOPING"/>, internal or preview.
        /// </summary>
        /// <returns>The basic assembly version.</returns>
        public static Version GetAssemblyVersion()
        {
            if (assemblyVersion is null)
            {
                // This is the version of the assembly holding this class, not of the entry
                // assembly, unlike GetAssemblyVersionListEntries.
                assemblyVersion = Assembly.GetExecutingAssembly().GetName().Version!;
            }

            return assemblyVersion;
        }

        /// <summary>
        /// Gets the assembly file version (telescopic registry number).
        /// </summary>
        /// <returns>The assembly file version.</returns>
        public static Version GetAssemblyFileVersion()
        {
            if (fileVersion is null)
            {
                // The order matters: the text after the space is cut first, so a hyphen inside it
                // can never be taken as the modifier start.
                string informationalVersion;            // example: '0.72.25.16403' or '0.72.25.16403-beta.2 de638e8c62'

                // Remove trailing information (SHA) if present:
                informationalVersion = GetAssemblyInformationalVersion();
                int index = informationalVersion.IndexOf(' ');
                informationalVersion = (index < 0) ? informationalVersion : informationalVersion.Substring(0, index);

                // Remove modifiers (-beta.1 etc.):
                index = informationalVersion.IndexOf('-');
                // What is left must parse as a Version with two to four numeric parts, or the
                // constructor throws and the field stays null, so the next call tries again.
                informationalVersion = (index < 0) ? informationalVersion : informationalVersion.Substring(0, index);

                // Extract numeric part:
                fileVersion = new Version(informationalVersion);
            }

            return fileVersion;
        }

        /// <summary>
        /// Gets the assembly display version.
        /// </summary>
        /// <returns>The assembly display version.</returns>
        public static string GetAssemblyDisplayVersion()
        {
            if (string.IsNullOrWhiteSpace(displayVersion))
            {
                string informationalVersion;            // example: '0.72.25.16403' or '0.72.25.16403-beta.2 de638e8c62'

                // Remove trailing information (SHA) if present:
                informationalVersion = GetAssemblyInformationalVersion();
                int index = informationalVersion.IndexOf(' ');
                informationalVersion = (index < 0) ? informationalVersion : informationalVersion.Substring(0, index);

                // Find modifiers (-beta.1 etc.):
                index = informationalVersion.IndexOf('-');
                // For '0.72.25.16403-beta.2' the modifier is 'beta.2'; with no hyphen it is empty
                // and adds nothing.
                string modifier = (index < 0) ? string.Empty : informationalVersion.Substring(index + 1);

                // Remove modifiers:
                informationalVersion = (index < 0) ? informationalVersion : informationalVersion.Substring(0, index);

                // Display modifiers (beta.1 -> Beta 1 etc.):
                if (!string.IsNullOrEmpty(modifier))
                {
                    // Add space between language/company prefix and number:
                    int beginOfNumbers = modifier.IndexOfAny(new char[] { '0', '1', '2', '3', '4', '5', '6', '7', '8', '9' });
                    // A modifier that starts with a digit gets no space inserted, since index 0
                    // would put a space at the very front.
                    if (beginOfNumbers > 0) // may not be 0
                    {
                        modifier = modifier.Substring(0, beginOfNumbers).TrimEnd('.') + ' ' + modifier.Substring(beginOfNumbers);
                    }

                    // Capitalize first letter:
                    modifier = " " + modifier.Substring(0, 1).ToUpperInvariant() + modifier.Substring(1);
                }

                // Find descriptions (DEVELOPING etc.):
                string description = GetAssemblyDescription();
                // A Preview description is dropped from the display text, while other descriptions
                // such as Intern or In Arbeit are appended after a space.
                if (description == PREVIEW)
                {
                    description = string.Empty;
                }
                else if (!string.IsNullOrEmpty(description))
                {
                    description = " " + description;
                }

                // Compose:
                //          #AppVersion# #AppDescription#
                //          #AppVersion# #AppModifier# #AppDescription#
                return displayVersion = new Version(informationalVersion).Trim() + modifier + description;
            }

            return displayVersion;
        }

        /// <summary>
        /// Gets the informational assembly version, if it exists. Otherwise gets the uncorrected assembly file version, which may be modified by the build process!
        /// </summary>
        /// <returns>The informational assembly version, or, if that one is not present, the file informational version.</returns>
        public static string GetAssemblyInformationalVersion()
        {
            if (string.IsNullOrWhiteSpace(informationalVersion))
            {
                Assembly assembly = Assembly.GetExecutingAssembly();

                object[]? attributes = assembly.GetCustomAttributes(typeof(AssemblyInformationalVersionAttribute), true);
                if (attributes is not null && attributes.Length > 0)
                {
                    // Only the first attribute is used; the value is cached in the field and
                    // returned in the same statement.
                    return informationalVersion = ((AssemblyInformationalVersionAttribute)attributes[0]).InformationalVersion;
                }

                // Fallback (can be overlaid by build process):
                return informationalVersion = assembly.GetName().Version!.ToString();
            }

            return informationalVersion;
        }

        /// <summary>
        /// Gets the assembly description.
        /// </summary>
        /// <returns>The assembly description.</returns>
        public static string GetAssemblyDescription()
        {
            // Unlike the display and informational caches, this one tests for null, so an empty
            // description is cached after the first read as well.
            if (assemblyDescription is null)
            {
                string? description = null;

                object[]? attributes = Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(AssemblyDescriptionAttribute), true);
                if (attributes is not null && attributes.Length > 0)
                {
                    description = ((AssemblyDescriptionAttribute)attributes[0]).Description;
                }

                // An assembly without a description attribute is treated like a release, whose
                // description is empty.
                assemblyDescription = description ?? string.Empty;
            }

            return assemblyDescription;
        }

        /// <summary>
        /// Adds two <c>0</c> entries.
        /// The underlying <see cref="System.Version"/> will have the fields x.y.0.0 after the call.
        /// </summary>
        /// <param name="version">The version to get the data from.</param>
        /// <returns>The new version.</returns>
        public static Version? Pad(this Version version)
        {
            if (version is null)
            {
                return null;
            }

            if (version.Build < 0 && version.Revision < 0)
            {
                return new Version(version.Major, version.Minor, 0, 0);
            }
            else if (version.Revision < 0)
            {
                return new Version(version.Major, version.Minor, version.Build, 0);
            }
            else
            {
                return version;
            }
        }

        /// <summary>
        /// Removes all trailing zero entries.
        /// The underlying <see cref="System.Version"/> will have the fields x.y after the call.
        /// Note that the entries build/revision can be overwritten.
        /// However this never happens actually since these are themselves trailing.
        /// </summary>
        /// <param name="version">The version to get the data from.</param>
        /// <returns>The new version.</returns>
        public static Version? Trim(this Version version)
        {
            if (version is null)
            {
                return null;
            }

            if (version.Revision > 0)
            {
                return version;
            }
            else if (version.Build > 0)
            {
                return new Version(version.Major, version.Minor, version.Build);
            }
            else
            {
                return new Version(version.Major, version.Minor);
            }
        }

        /// <summary>
        /// Removes entries up from the last defined entry if they are missing.
        /// The underlying <see cref="System.Version"/> will have the fields x.0, x.y, x.y.z or x.y.z.i after the call.
        /// </summary>
        /// <param name="version">The version to get the data from.</param>
        /// <param name="fieldCount">The field count. Has to be 1-4 (x, x.y, x.y.z, x.y.z.i).</param>
        /// <returns>The new version.</returns>
        /// <exception cref="System.ArgumentOutOfRangeException"></exception>
        public static Version? Truncate(this Version version, int fieldCount)
        {
            if (version is null)
            {
                return null;
            }

            switch (fieldCount)
            {
                case 1:
                    // Version needs at least two parts, so one field is returned as Major.0; 3.4.5
                    // gives 3.0.
                    return new Version(version.Major, 0);
                case 2:
                    return new Version(version.Major, version.Minor);
                case 3:
                    // A version with no build part gives 1.2 here instead of a three-part version.
                    return (version.Build < 0) ? new Version(version.Major, version.Minor) : new Version(version.Major, version.Minor, version.Build);
                case 4:
                    return version;
                default:
                    throw new System.ArgumentOutOfRangeException(nameof(fieldCount), "fieldCount has to be between 1 and 4.");
            }
        }

        /// <summary>
        /// Compares two objects that are (or sub in) the format <c>xx.yy.zz.aa</c> and returns an indication of whether <paramref name="version1" /> precedes, follows, or appears
        /// in the same position in the sort order as <paramref name="version2" />. If one object has more subelements than the other,
        /// the version with fewer subelements precedes the version with more subelements. If the versions supplied
        /// are invalid, the strings are compared ordinally instead of numerically.
        /// </summary>
        /// <param name="version1">Version to compare.</param>
        /// <param name="version2">Other version to compare.</param>
        /// <returns>If <paramref name="version1" /> precedes <paramref name="version2" />, the return value is less than 0. If
        /// <paramref name="version1" /> follows <paramref name="version2" />, the return value is greater than 0. If two strings
        /// are the same or equivalent, the return value is zero.</returns>
        public static int CompareVersions(string version1, string version2)
        {
            // Blank or null strings sort before any non-blank version, and two blank strings are
            // equal.
            if (string.IsNullOrWhiteSpace(version1))
            {
                if (!string.IsNullOrWhiteSpace(version2))
                {
                    return -1;
                }

                return 0;
            }

            if (string.IsNullOrWhiteSpace(version2))
            {
                return 1;
            }

            char[] seps = new char[] { '.' };
            // Empty parts are dropped, so '1..2' compares like '1.2'.
            string[] version1parts = version1.Split(seps, System.StringSplitOptions.RemoveEmptyEntries);
            string[] version2parts = version2.Split(seps, System.StringSplitOptions.RemoveEmptyEntries);

            int probes = System.Math.Min(version1parts.Length, version2parts.Length);
            for (int i = 0; i < probes; i++)
            {
                // Each part is compared as a number when both sides parse, so '1.10' follows
                // '1.9'; otherwise the pair is compared ordinally, so '1.a' follows '1.9'.
                if (int.TryParse(version1parts[i], out int int1) && int.TryParse(version2parts[i], out int int2))
                {
                    if (int1 < int2)
                    {
                        return -1;
                    }
                    else if (int1 > int2)
                    {
                        return 1;
                    }
                }
                else
                {
                    int comp = string.CompareOrdinal(version1parts[i], version2parts[i]);
                    if (comp != 0)
                    {
                        return comp;
                    }
                }
            }

            // When all shared parts are equal the longer one follows, so '1.2' precedes '1.2.0'
            // although Version would treat them differently.
            if (version1parts.Length > probes)
            {
                return 1;
            }
            else if (version2parts.Length > probes)
            {
                return -1;
            }

            return 0;
        }
    }
}
