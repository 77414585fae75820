/*
 * Scans the global assembly cache folders once, on first use of the class, into a list of assembly
 * names that carry their file paths, and uses that list to send loads of chosen assemblies to a
 * cached copy. ReadCache joins ReadGacDir results from the .NET 4 and legacy cache roots.
 * RedirectCrystalAssemblies passes each short name with a floor of 13.0.2000.0 to
 * RedirectAssembly, which compares the cached candidate with the version referenced by the given
 * type's assembly and, if they differ, hooks AppDomain.AssemblyResolve. The redirectedAssemblies
 * set is shared across calls, so each short name is hooked at most once per process.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.IO;


namespace LorlaRio.FrameworkExceptions.Util
{
    /// <summary>
    /// Gives some glogal assembly cache utilities.
    /// </summary>
    public class GacUtils
    {
        /// <summary>
        /// Materialized list built in the static constructor and never refreshed, so assemblies
        /// installed into the cache later are not seen.
        /// </summary>
        private static readonly IEnumerable<AssemblyName> cache;
        /// <summary>
        /// Short names already hooked, compared without regard to case, like the name comparisons
        /// in RedirectAssembly.
        /// </summary>
        private static readonly HashSet<string> redirectedAssemblies;

        /// <summary>
        /// Initialize <see cref="GacUtils"/> and read the assembly paths beforehand.
        /// </summary>
        static GacUtils()
        {
            redirectedAssemblies = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            cache = ReadCache();
        }

        /// <summary>
        /// Gets the cached list of assembly names.
        /// </summary>
        /// <returns>The cached list of assembly names.</returns>
        public static IEnumerable<AssemblyName> GetAssembyNames()
        {
            return GacUtils.cache;
        }

        /// <summary>
        /// Forces the origin of the Crystal Assemblies in the specified or current <paramref name="sourceType"/>.
        /// </summary>
        /// <param name="sourceType">The source assemblies / types to test the dependent assemblies.</param>
        public static void RedirectCrystalAssemblies(Type sourceType)
        {
            // The property builds a new array of five names on each read.
            RedirectCrystalAssemblies(sourceType, RedirectedCrystalAssemblies);
        }

        /// <summary>
        /// Gets the short names of the redirected Crystal Assemblies.
        /// </summary>
        /// <value>
        /// The redirected Crystal Assemblies name list.
        /// </value>
        public static string[] RedirectedCrystalAssemblies
        {
            get { return new string[] { "CrystalDecisions.CrystalReports.Engine", "CrystalDecisions.Shared", "CrystalDecisions.ReportSource", "CrystalDecisions.Windows.Forms", "CrystalDecisions.Web" }; }
        }

        /// <summary>
        /// Forces the origin of the assemblies with <paramref name="shortNames"/> in the specified or current <paramref name="sourceType"/>.
        /// </summary>
        /// <param name="sourceType">The source assemblies / types to test the dependent assemblies.</param>
        /// <param name="shortNames">The assemblies short names to redirect to an high major version number.</param>
        public static void RedirectCrystalAssemblies(Type sourceType, params string[] shortNames)
        {
            if (sourceType is null)
            {
                throw new ArgumentNullException(nameof(sourceType));
            }

            Version minVersion = new Version(13, 0, 2000, 0);

            foreach (var shortName in shortNames)
            {
                RedirectAssembly(shortName, minVersion, sourceType);
            }
        }

        private static void RedirectAssembly(string shortName, Version minVersion, Type sourceType)
        {
            // A second request for the same name returns here even if a different sourceType or
            // minVersion is passed.
            if (redirectedAssemblies.Contains(shortName))
            {
                return;
            }

            // Ordering ascending and taking the first picks the lowest qualifying version: with
            // 13.0.2000.0 and 13.0.3500.0 both cached, 13.0.2000.0 is chosen.
            AssemblyName redirectAssemblyName = (from assemblyName in GetAssembyNames()
                                                 where assemblyName.Name.Equals(shortName, StringComparison.OrdinalIgnoreCase) && assemblyName.Version >= minVersion
                                                 orderby assemblyName.Version
                                                 select assemblyName).FirstOrDefault();

            if (redirectAssemblyName is null)
            {
                return;
            }

            // Only the version the source assembly was compiled against matters; if that assembly
            // does not reference the name at all, nothing is hooked.
            AssemblyName? existingAssembly = (from assemblyName in sourceType.Assembly.GetReferencedAssemblies()
                                              where assemblyName.Name.Equals(shortName, StringComparison.OrdinalIgnoreCase)
                                              select assemblyName).FirstOrDefault();

            if (existingAssembly is null)
            {
                return;
            }

            // When the reference already names the chosen version, no handler is added and the
            // name is not recorded, so a later call can try again.
            if (existingAssembly is not null && redirectAssemblyName.Version == existingAssembly.Version)
            {
                return;
            }

            // From here on the name counts as handled for the rest of the process, even after the
            // handler removes itself.
            redirectedAssemblies.Add(shortName);

            ResolveEventHandler? handler = null;

            // The runtime raises AssemblyResolve only for loads it could not resolve; returning
            // null for other names leaves them to other handlers.
            handler = (object? sender, ResolveEventArgs args) =>
            {
                AssemblyName assemblyName = new AssemblyName(args.Name);

                if (!assemblyName.Name.Equals(shortName, StringComparison.OrdinalIgnoreCase))
                {
                    return null;
                }

                // Unsubscribing before the load keeps a nested resolve for the same name from
                // re-entering this handler, and means only the first matching request is answered.
                AppDomain.CurrentDomain.AssemblyResolve -= handler;

                return Assembly.Load(redirectAssemblyName);
            };

            AppDomain.CurrentDomain.AssemblyResolve += handler!;
        }

        private static IEnumerable<AssemblyName> ReadCache()
        {
            string winDir = Environment.GetFolderPath(Environment.SpecialFolder.Windows);
            string netFwRootDir = Path.Combine(winDir, "Microsoft.NET", "assembly");
            IEnumerable<AssemblyName> net40full = ReadGacDir("v4.0", Path.Combine(netFwRootDir, "GAC_MSIL"), ProcessorArchitecture.MSIL)
                                                    .Concat(ReadGacDir("v4.0", Path.Combine(netFwRootDir, "GAC_32"), ProcessorArchitecture.X86))
                                                    .Concat(ReadGacDir("v4.0", Path.Combine(netFwRootDir, "GAC_64"), ProcessorArchitecture.Amd64));
            string netFwLegacyDir = Path.Combine(winDir, "assembly");
            IEnumerable<AssemblyName> all = net40full
                                                .Concat(ReadGacDir("v1.0", Path.Combine(netFwLegacyDir, "GAC_MSIL"), ProcessorArchitecture.MSIL))
                                                .Concat(ReadGacDir("v1.0", Path.Combine(netFwLegacyDir, "GAC_32"), ProcessorArchitecture.X86))
                                                .Concat(ReadGacDir("v1.0", Path.Combine(netFwLegacyDir, "GAC_64"), ProcessorArchitecture.Amd64))
                                                .Concat(ReadGacDir("v1.0", Path.Combine(netFwLegacyDir, "GAC"), ProcessorArchitecture.None));
            var distinctHashSet = new HashSet<Tuple<string, ProcessorArchitecture>>();

            // Keeps the first entry per full name and architecture; because the .NET 4 roots are
            // concatenated first, their entry wins over a legacy duplicate. ToList runs the lazy
            // chain once, so the hash set is filled exactly once.
            return all.Where(an => distinctHashSet.Add(Tuple.Create(an.FullName, an.ProcessorArchitecture))).ToList();
        }

        private static IEnumerable<AssemblyName> ReadGacDir(string frameworkVersion, string path, ProcessorArchitecture architecture)
        {
            var dir = new DirectoryInfo(path);

            // A missing root yields an empty sequence instead of an exception from enumeration.
            if (!dir.Exists)
            {
                yield break;
            }

            // Satellite resource folders and publisher policy folders are skipped by name.
            foreach (var assemblyNameDir in dir.EnumerateDirectories().Where(dir => !dir.Name.EndsWith(".resources", StringComparison.OrdinalIgnoreCase) && !dir.Name.StartsWith("policy.", StringComparison.OrdinalIgnoreCase)))
            {
                string name = assemblyNameDir.Name;

                foreach (var versionCultureDir in assemblyNameDir.EnumerateDirectories())
                {
                    // A version folder only counts if it holds a DLL named after the assembly
                    // folder, compared without case.
                    var dllFile = versionCultureDir.EnumerateFiles().FirstOrDefault(f => f.Name.Equals(name + ".dll", StringComparison.OrdinalIgnoreCase));

                    if (dllFile is null)
                    {
                        continue;
                    }

                    string? version = null;
                    string? culture = null;
                    string? publicKeyToken = null;

                    string[] parts = versionCultureDir.Name.Split('_');

                    if (parts is not null && parts.Length >= 4 && parts[0] == frameworkVersion)
                    {
                        version = parts[1];
                        culture = parts[2];
                        publicKeyToken = parts[3];
                    }

                    if (parts is not null && parts.Length >= 3 && frameworkVersion == "v1.0")
                    {
                        version = parts[0];
                        culture = parts[1];
                        publicKeyToken = parts[2];
                    }

                    // Folders that fit neither pattern leave version null and are skipped.
                    if (version is not null)
                    {
                        // An empty culture part, as in both examples, becomes neutral so the
                        // display name parses.
                        if (String.IsNullOrEmpty(culture))
                        {
                            culture = "neutral";
                        }

                        // The architecture comes from the root folder and is part of the
                        // de-duplication key in ReadCache; the file path is kept in CodeBase next
                        // to the parsed identity.
                        yield return new AssemblyName(name + ", Version=" + version + ", Culture=" + culture + ", PublicKeyToken=" + publicKeyToken)
                        {
                            ProcessorArchitecture = architecture,
                            CodeBase = dllFile.FullName
                        };
                    }
                }

            }
        }
    }
}
