using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace ALRATO.Shared
{
    /// <summary>
    /// Utilities for the assembly version numbering
    /// </summary>
    public static class VersionUtilities
    {

        /// <summary>
        /// String for "In Arbeit" status
        /// </summary>
        public const string DEVELOPING = "In Arbeit";

        /// <summary>
        /// String for "Release" status
        /// </summary>
        public const string RELEASE = "";

        /// <summary>
        /// String for "Intern" status
        /// </summary>
        public const string INTERNAL = "Intern";

        /// <summary>
        /// String for "Preview" status
        /// </summary>
        public const string PREVIEW = "Preview";

        /// <remarks/>
        public static IEnumerable<Version> GetAssemblyVersionListEntries(VersionEntryPurpose purpose = VersionEntryPurpose.All)
        {
            // The entry assembly is null when the process was started from unmanaged code; this
            // assembly is used instead. The method runs lazily, so nothing is read until the
            // result is enumerated.
            Assembly assembly = Assembly.GetEntryAssembly() ?? Assembly.GetExecutingAssembly();        
            if (assembly != null)
            {
                var attrs = assembly.GetCustomAttributes(typeof(FSAssemblyVersionListEntryAttribute), true);
                if (attrs != null)
                {
                    // Purpose is treated as flags: an entry is kept when it shares at least one
                    // flag with purpose. Equal versions from several attributes are returned once.
                    foreach (Version version in attrs.OfType<FSAssemblyVersionListEntryAttribute>()
                                                        .Where(a => (a.Purpose & purpose) != VersionEntryPurpose.None)
                                                        .Select(a => a.VersionAsObjects)
                                                        .Distinct())
                    {
                        yield return version;
                    }
                }
            }
        }
        
        private static Version assemblyVersion;
        /// <summary>
        /// Gets the assembly version of ALRATO.Shared.dll.
        /// </summary>
        /// <returns></returns>
        public static Version GetAssemblyVersion()
        {
            // Cached after the first call. Concurrent first calls compute the same value twice.
            if (assemblyVersion == null)
            {
                assemblyVersion = Assembly.GetExecutingAssembly().GetName().Version;
            }
            return assemblyVersion;
        }

        private static Version fileVersion;
        /// <summary>
        /// Gets the file version of ALRATO.Shared.dll.
        /// </summary>
        /// <returns></returns>
        public static Version GetAssemblyFileVersion()
        {
            if (fileVersion == null)
            {
                // Example: "4.2.1-beta3 build" is cut at the first space to "4.2.1-beta3", then at
                // '-' to "4.2.1". new Version throws FormatException if what remains is not a
                // plain version.
                string version = GetAssemblyInformationalVersion();

                int p = version.IndexOf(' ');
                version = p < 0 ? version : version.Substring(0, p);

                p = version.IndexOf('-');
                version = p < 0 ? version : version.Substring(0, p);

                fileVersion = new Version(version);
            }
            return fileVersion;
        }

        private static string displayVersion;
        /// <summary>
        /// Gets the display format version of ALRATO.Shared.dll.
        /// </summary>
        /// <returns></returns>
        public static string GetAssemblyDisplayVersion()
        {
            // Once computed, the result always contains the version number, so it is never blank
            // and the cache holds.
            if (string.IsNullOrWhiteSpace(displayVersion))
            {
                string fileVersionString = GetAssemblyInformationalVersion();

                int p = fileVersionString.IndexOf(' ');
                fileVersionString = p < 0 ? fileVersionString : fileVersionString.Substring(0, p);

                p = fileVersionString.IndexOf('-');

                string status = p < 0 ? string.Empty : fileVersionString.Substring(p + 1);
                fileVersionString = p < 0 ? fileVersionString : fileVersionString.Substring(0, p);

                string statusText;
                if (!string.IsNullOrEmpty(status))
                {
                    // A space goes before the first digit unless the status starts with one, so
                    // preview3 becomes "preview 3". The first letter is then upper-cased, giving "
                    // Preview 3".
                    p = status.IndexOfAny(new char[] { '0', '1', '2', '3', '4', '5', '6', '7', '8', '9' });
                    if (p > 0)
                    {
                        status = status.Substring(0, p) + " " + status.Substring(p);
                    }
                    status = " " + status.Substring(0, 1).ToUpperInvariant() + status.Substring(1);
                }

                statusText = GetAssemblyDescription();
                if (statusText == PREVIEW)
                {
                    statusText = string.Empty;
                }
                else if (!string.IsNullOrEmpty(statusText))
                {
                    statusText = " " + statusText;
                }

                return (displayVersion = new Version(fileVersionString).Trim() + status + statusText);
            }
            return displayVersion;
        }


        private static string informationalVersion;
        /// <summary>
        /// Gets the informational version of ALRATO.Shared.dll.
        /// </summary>
        /// <returns></returns>
        public static string GetAssemblyInformationalVersion()
        {
            if (string.IsNullOrWhiteSpace(informationalVersion))
            {
                Assembly a = Assembly.GetExecutingAssembly();
                var attrs = a.GetCustomAttributes(typeof(AssemblyInformationalVersionAttribute), true);
                // Without an informational version attribute, the four-part assembly version is
                // used, e.g. 4.2.0.0.
                if (attrs == null || attrs.Length == 0)
                {
                    return (informationalVersion = a.GetName().Version.ToString());
                }
                else
                {
                    // Only the first attribute found is used.
                    return (informationalVersion = ((AssemblyInformationalVersionAttribute)attrs[0]).InformationalVersion);
                }
            }
            return informationalVersion;
        }
        
        private static string assemblyDescription;
        /// <summary>
        /// Gets the description of ALRATO.Shared.dll.
        /// </summary>
        /// <returns></returns>
        public static string GetAssemblyDescription()
        {
            // A missing attribute is cached as an empty string, so the lookup runs only once.
            if (assemblyDescription == null)
            {
                string description = null;
                var attrs = Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(AssemblyDescriptionAttribute), true);
                if (attrs != null && attrs.Length > 0)
                {
                    description = ((AssemblyDescriptionAttribute)attrs[0]).Description;
                }
                assemblyDescription = description ?? string.Empty;
            }
            return assemblyDescription;
        }

        /// <summary>
        /// Pads the version.
        /// </summary>
        /// <param name="version"></param>
        /// <returns></returns>
        public static Version Pad(this Version version)
        {
            if (version == null)
            {
                return null;
            }
            if (version.Build < 0 && version.Revision < 0)
            {
                return new Version(version.Major, version.Minor, 0, 0);
            }
            if (version.Revision < 0)
            {
                return new Version(version.Major, version.Minor, version.Build, 0);
            }
            return version;
        }

        /// <summary>
        /// Trims the version on the right.
        /// </summary>
        /// <param name="version"></param>
        /// <returns></returns>
        public static Version Trim(this Version version)
        {
            if (version == null)
            {
                return null;
            }
            if (version.Revision > 0)
            {
                return version;
            }
            if (version.Build > 0)
            {
                return new Version(version.Major, version.Minor, version.Build);
            }
            return new Version(version.Major, version.Minor);
        }

        /// <summary>
        /// Trims the version to fieldCount.
        /// </summary>
        /// <param name="version"></param>
        /// <param name="fieldCount"></param>
        /// <returns></returns>
        public static Version Truncate(this Version version, int fieldCount)
        {
            if (version == null)
            {
                return null;
            }
            switch (fieldCount)
            {
                // Version needs at least two fields, so 1 gives Major.0, e.g. 4.2.1 becomes 4.0.
                // For 3, a missing build gives two fields. For 4, the version is returned
                // unchanged even if it has fewer fields.
                case 1:
                    return new Version(version.Major, 0);
                case 2:
                    return new Version(version.Major, version.Minor);
                case 3:
                    return version.Build < 0 ? new Version(version.Major, version.Minor) : new Version(version.Major, version.Minor, version.Build);
                case 4:
                    return version;
            }
            throw new ArgumentOutOfRangeException(nameof(fieldCount), "fieldCount has to be between 1 and 4.");
        }

        /// <summary>
        /// Compares two version strings.
        /// </summary>
        /// <param name="version1"></param>
        /// <param name="version2"></param>
        /// <returns></returns>
        public static int CompareVersions(string version1, string version2)
        {
            // Null, empty or whitespace sorts before any other value, and two such values are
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
                return +1;
            }

            var sep = new char[] { '.' };
            // Empty segments are dropped, so "1..2" compares like "1.2".
            string[] parts1 = version1.Split(sep, StringSplitOptions.RemoveEmptyEntries);
            string[] parts2 = version2.Split(sep, StringSplitOptions.RemoveEmptyEntries);

            var minParts = Math.Min(parts1.Length, parts2.Length);

            for (int i = 0; i < minParts; i++)
            {
                var p1 = parts1[i];
                var p2 = parts2[i];

                int n1, n2;
                // Segments that both parse as int compare numerically ("10" > "9"). Otherwise
                // ordinal string comparison is used, whose result can be any negative or positive
                // number, not only ±1.
                if (int.TryParse(p1, out n1) && int.TryParse(p2, out n2))
                {
                    if (n1 < n2)
                    {
                        return -1;
                    }
                    if (n1 > n2)
                    {
                        return +1;
                    }
                }
                else 
                {
                    var cmp = String.CompareOrdinal(p1, p2);
                    if (cmp != 0)
                    {
                        return cmp;
                    }
                }
            }

            // When all shared segments are equal, the longer version is greater: "1.2.0" > "1.2".
            if (parts1.Length > minParts)
            {
                return 1;
            }
            if (parts2.Length > minParts)
            {
                return -1;
            }

            return 0;
        }
    }
}
