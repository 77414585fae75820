/*
 * Keeps a per-user disk cache under a ".jarcache" folder in the local app data path. It holds
 * broker definitions, jar files, unpacked native libraries and per-broker splash images. A jar is
 * downloaded to a temp folder, checked against its SHA-1 and only then moved under its hash name,
 * so a file or folder named by a hash means a complete entry. CleanupCache reads the recently used
 * broker JSON files to decide which jars, native folders and per-broker file folders survive, then
 * asks ConsoleService to prune log files. One shared instance is exposed through Get.
 */
using LorlaRio.FSClientLauncher.Common;
using ALRATO.Hosting.Broker.Model;
using Newtonsoft.Json;
using ALRATO.Shared;
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Security.Cryptography;
using System.IO.Compression;

/* Cache folder structure:
 * 
 * broker - The broker definition for a certain broker that has been used in the past
 * jar - All jar files downloaded from all brokers.
 * files - all other files
 * 
 */

namespace LorlaRio.FSClientLauncher.Services
{
    public class CacheService
    {
        public static readonly CacheService Get = new CacheService();
        private CacheService()
        {
            // Fixed for the life of the process; MoveCacheFolder brings an older folder to this
            // path rather than changing the path.
            CacheFolderPath = Path.Combine(ConfigService.Get.LocalAppDataPath, ".jarcache");
        }

        public string CacheFolderPath { get; }

        public string JarPath
        {
            get { return Path.Combine(CacheFolderPath, JarDir); }
        }
    

        private const string BrokerDir = "broker";
        private const string TempDir = "temp";
        private const string JarDir = "jar";
        private const string FilesDir = "files";
        private const string ImagesDir = "images";
        private const string SplashImageFileName = "SplashImage.png";

        /// <summary>
        /// The file name comes from EscapeBrokerName. The access time is set explicitly so that
        /// saving counts as use for CleanupCache, which ages broker files by LastAccessTime.
        /// </summary>
        public void SaveBrokerJson(string brokerUrl, string brokerJson)
        {
            string path = Path.Combine(CacheFolderPath, BrokerDir, EscapeBrokerName(brokerUrl) + ".json");
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, brokerJson);

            File.SetLastAccessTime(path, DateTime.Now);
        }
 
        /// <summary>
        /// Ensures the jar named by jarFile.Sha1 is cached, or for a native library its unpacked
        /// folder. Href is resolved against baseJarUri. Returns at once when the entry is present;
        /// otherwise it downloads while holding a named lock per hash, so parallel launchers
        /// fetching the same hash do not race. Any failure, a SHA-1 mismatch included, surfaces as
        /// an ApplicationException naming the URL.
        /// </summary>
        public void DownloadJarFile(Uri baseJarUri, ApiJarFile jarFile)
        {
            // Must make sure that only on java may write into cache folder at a time
            string localJarFile = Path.Combine(CacheFolderPath, JarDir, jarFile.Sha1 + ".jar");

            // Native libraries are cached as a folder named by the hash, plain jars as
            // "<hash>.jar". Both paths are created only after a verified download, so existence
            // alone means the entry is usable.
            Func<bool> cacheExists = () =>
            {
                if (jarFile.NativeLib)
                {
                    return Directory.Exists(Path.Combine(CacheFolderPath, JarDir, jarFile.Sha1));
                }
                else
                {
                    return File.Exists(localJarFile);
                }
            };

            // Quick threadsafe check
            if (cacheExists())
                return;

            // The lock name joins the folder name with the hash, so downloads of different jars
            // can run in parallel. The check inside the lock catches a download another holder
            // finished while this one waited.
            using (FSUtils.GetMutex(".jarcache" + jarFile.Sha1))
            {
                // Now that we are exclusice, do the check again
                if (cacheExists())
                    return;

                Trace.TraceInformation("download " + jarFile.Href);

                using (var client = WebFactory.CreateClient())
                {
                    var url = new Uri(baseJarUri, jarFile.Href);
                    // A fresh GUID name keeps concurrent downloads from sharing a temp file; the
                    // final cache name appears only through the move after verification.
                    var tempFile = Path.Combine(CacheFolderPath, TempDir, Guid.NewGuid().ToString("N") + ".download");
                    Directory.CreateDirectory(Path.GetDirectoryName(tempFile));

                    try
                    {
                        client.DownloadFileTaskAsync(url, tempFile).Wait();

                        // GetFileSha1 yields uppercase hex, so the comparison ignores case to
                        // accept hashes the broker gives in lowercase.
                        if (!string.Equals(GetFileSha1(tempFile), jarFile.Sha1, StringComparison.OrdinalIgnoreCase))
                            throw new ApplicationException("Error in downloaded file " + jarFile.Href + " - sha1 does not match.");

                        if (jarFile.NativeLib)
                        {
                            // The already downloaded file is a zip with the content for the native dir. Just Unzip it into the cache.
                            UnzipNativeLib(jarFile, tempFile);
                        }
                        else
                        {
                            // The temp file is the jar file
                            Directory.CreateDirectory(Path.GetDirectoryName(localJarFile));
                            File.Move(tempFile, localJarFile);
                        }
                    }
                    catch (Exception ex)
                    {
                        // The mismatch exception thrown above is also caught here and wrapped, so
                        // callers see the URL in the outer message and the cause in
                        // InnerException.
                        throw new ApplicationException($"Error download {url}", ex);
                    }
                    finally
                    {
                        // Runs on success too: after a native unzip the downloaded zip is still in
                        // temp, while after a successful move no file is left. Delete errors are
                        // swallowed so they cannot replace the exception being thrown.
                        try
                        {
                            if (File.Exists(tempFile))
                                File.Delete(tempFile);
                        }
                        catch { }
                    }

                    Trace.TraceInformation("Download " + jarFile.Href + " completed");
                }
            }
        }

        /// <summary>
        /// Gives files/&lt;escaped broker&gt;/images; CleanupCache deletes the whole
        /// files/&lt;escaped broker&gt; folder once that broker's JSON is gone. Readers pass false
        /// so no empty folders are created.
        /// </summary>
        string GetImageDir(string brokerUrl, bool createIfNotExists)
        {
            string result = Path.Combine(CacheFolderPath, FilesDir, EscapeBrokerName(brokerUrl), ImagesDir);

            if (createIfNotExists && !Directory.Exists(result))
                Directory.CreateDirectory(result);

            return result;
        }

        private static string EscapeBrokerName(string brokerUrl)
        {
            if (string.IsNullOrEmpty(brokerUrl))
                return brokerUrl;
            else
                return brokerUrl.TrimEnd('/').Replace('/', '.').Replace(':', '.');
        }

        /// <summary>
        /// A missing file and a read error both come back as false with null bytes; read errors are
        /// swallowed.
        /// </summary>
        public bool TryLoadCachedSplashImage(string brokerUrl, out byte[] imgBytes)
        {
            string filePath = Path.Combine(GetImageDir(brokerUrl, false), SplashImageFileName);
            if (File.Exists(filePath))
            {
                try
                {
                    imgBytes = File.ReadAllBytes(filePath);
                    return true;
                }
                catch
                { 
                }
            }
            imgBytes = null;
            return false;
        }

        /// <summary>
        /// Best-effort: a missing file or a failed delete is ignored.
        /// </summary>
        public void DeleteCachedSplashImage(string brokerUrl)
        {
            string filePath = Path.Combine(GetImageDir(brokerUrl, false), SplashImageFileName);
            if (File.Exists(filePath))
            {
                try
                {
                    File.Delete(filePath);
                }
                catch { }
            }
        }

        /// <summary>
        /// The image is written straight to its final path, and download errors propagate to the
        /// caller.
        /// </summary>
        public void DownloadUpdateSplashImage(string brokerUrl, Uri fileUri)
        {
            string filePath = Path.Combine(GetImageDir(brokerUrl, true), SplashImageFileName);
            if (File.Exists(filePath))
                File.Delete(filePath);

            using (var client = WebFactory.CreateClient())
            {
                client.DownloadFile(fileUri, filePath);
            }
        }

        /// <summary>
        /// Extracts the verified zip into a GUID-named temp folder, then moves that folder to
        /// jar/&lt;hash&gt; in one step, so the cache folder only appears with every file present.
        /// If the target already exists, nothing is extracted. The finally block removes any temp
        /// folder a failure leaves behind.
        /// </summary>
        private void UnzipNativeLib(ApiJarFile jarFile, string tempFile)
        {
            var targetDir = Path.Combine(CacheFolderPath, JarDir, jarFile.Sha1);
            var tempNativeDir = Path.Combine(CacheFolderPath, TempDir, Guid.NewGuid().ToString("D"));

            try
            {
                if (Directory.Exists(targetDir))
                    return;

                Directory.CreateDirectory(tempNativeDir);

                // The trailing separator makes the prefix test below exact, so a sibling folder
                // whose name merely starts with the temp folder's name does not pass. Entries that
                // resolve outside the temp folder, for example through "..", are rejected.
                string baseDir = Path.GetFullPath(tempNativeDir);
                if (!baseDir.EndsWith(Path.DirectorySeparatorChar.ToString(), StringComparison.Ordinal))
                    baseDir += Path.DirectorySeparatorChar;

                using (var zip = ZipFile.OpenRead(tempFile))
                {
                    // Skips META-INF entries and directory entries, whose Name is empty; folders
                    // are created from each file's own path instead.
                    foreach (var entry in zip.Entries.Where(e => !e.FullName.StartsWith("META-INF", StringComparison.OrdinalIgnoreCase) && !string.IsNullOrWhiteSpace(e.Name)))
                    {
                        var targetFile = Path.GetFullPath(Path.Combine(tempNativeDir, entry.FullName));
                        if (!targetFile.StartsWith(baseDir, StringComparison.OrdinalIgnoreCase))
                            throw new ApplicationException("Invalid entry " + entry.FullName + " in native library " + jarFile.Href + ".");
                        Directory.CreateDirectory(Path.GetDirectoryName(targetFile));
                        entry.ExtractToFile(targetFile);
                    }
                }

                // After this move the temp path no longer exists, so the finally block has nothing
                // to delete.
                Directory.Move(tempNativeDir, targetDir);
            }
            finally
            {
                if (Directory.Exists(tempNativeDir))
                    try { Directory.Delete(tempNativeDir, true); } catch { }
            }
        }

        /// <summary>
        /// Reads the whole file into memory. BitConverter gives pairs like "AB-CD"; removing the
        /// dashes leaves 40 uppercase hex characters.
        /// </summary>
        private string GetFileSha1(string filePath)
        {
            byte[] data = File.ReadAllBytes(filePath);

            using (var sha = new SHA1CryptoServiceProvider())
                return BitConverter.ToString(sha.ComputeHash(data)).Replace("-", "");
        }

        /// <summary>
        /// Cache configuration remains. All unused items are removed from the cache.
        /// </summary>
        /// <param name="days">Remove all manifest older the "days". If set to null, it taked from config.</param>
        public void CleanupCache(int? days = null)
        {
            // Runs three passes whose order matters. Broker JSON files decide which hashes and
            // broker names survive, then jars and native folders outside those hashes are removed,
            // then the file folders of dropped brokers. Every delete is best-effort.
            if (!Directory.Exists(CacheFolderPath))
            {
                Trace.TraceInformation("No cache found.");
                return;
            }

            // Zero or less empties the cache. Every broker file is deleted, so no hash survives
            // and all jars, native folders and file folders go too; ConsoleService then deletes
            // all log files.
            int daysValue = days ?? ConfigService.Get.CacheCleanDays;
            if (daysValue <= 0)
            {
                Trace.TraceInformation("Cleanup complete cache...");
            }
            else
                Trace.TraceInformation($"Cache cleanup {daysValue} days...");

            var usedHashes = new System.Collections.Generic.HashSet<string>(StringComparer.OrdinalIgnoreCase);
            var brokerListKeep = new System.Collections.Generic.HashSet<string>(StringComparer.OrdinalIgnoreCase);

            // Clean broker configurations which are unused for defined days
            var brokerDir = new DirectoryInfo(Path.Combine(CacheFolderPath, BrokerDir));
            if (brokerDir.Exists)
            {
                foreach (FileInfo file in brokerDir.EnumerateFiles("*.json"))
                {
                    // Compares dates only and inclusively. With 30 days, a file last accessed on
                    // the date 30 days before today is deleted; one accessed 29 days ago is kept.
                    if (daysValue <= 0 || file.LastAccessTime.Date <= DateTime.Today.AddDays(-daysValue))
                    {
                        try
                        {
                            file.Delete();
                            continue;
                        }
                        catch
                        {
                            continue;
                        }
                    }

                    // If not delete, remebre file hash values 
                    brokerListKeep.Add(Path.GetFileNameWithoutExtension(file.Name));

                    // The broker name was already kept above, even if this JSON cannot be parsed.
                    // An unreadable file is deleted, and jars that only it lists lose their
                    // protection in this run.
                    try
                    {
                        var downloadDef = JsonConvert.DeserializeObject<ApiJarDownload>(File.ReadAllText(file.FullName));
                        foreach (var jarFile in downloadDef.JarFiles)
                            usedHashes.Add(jarFile.Sha1);
                    }
                    catch
                    {
                        try
                        {
                            file.Delete();
                        }
                        catch { }
                    }

                }
            }

            // Clean up all unused jar files
            var jarDir = new DirectoryInfo(Path.Combine(CacheFolderPath, JarDir));
            if (jarDir.Exists)
            {
                foreach (var file in jarDir.EnumerateFiles("*.jar"))
                {
                    // Jar names are "<hash>.jar", so the name without extension is looked up among
                    // the kept hashes, ignoring case.
                    if (!usedHashes.Contains(Path.GetFileNameWithoutExtension(file.Name)))
                    {
                        try
                        {
                            file.Delete();
                        }
                        catch
                        { }
                    }
                }

                foreach (var dir in jarDir.EnumerateDirectories())
                {
                    if (!usedHashes.Contains(dir.Name))
                    {
                        try
                        {
                            // The folder is renamed to a random name first. If the recursive
                            // delete stops partway, no half-deleted folder remains under the hash
                            // name, where DownloadJarFile would take it for a complete entry.
                            var tmp = Path.Combine(CacheFolderPath, JarDir, Guid.NewGuid().ToString("N"));
                            dir.MoveTo(tmp);
                            Directory.Delete(tmp, true);
                        }
                        catch
                        { }
                    }
                }
            }

            var filesDir = new DirectoryInfo(Path.Combine(CacheFolderPath, FilesDir));
            if (filesDir.Exists)
            {
                // ToArray fixes the list before deleting. Folder names come from EscapeBrokerName,
                // the same as the broker JSON names without extension.
                foreach (var dir in filesDir.EnumerateDirectories().Where(dir => !brokerListKeep.Contains(dir.Name)).ToArray())
                {
                    try { dir.Delete(true); }
                    catch { }
                }
            }

            // The same day setting applies to log files, with zero again meaning all of them.
            ConsoleService.Get.CleanupLogFiles(daysValue);

            Trace.TraceInformation("Cache cleanup completed.");
        }

        /// <summary>
        /// Moves an older cache folder to CacheFolderPath, but only while the new folder is absent
        /// and the old one exists; exceptions from the move propagate.
        /// </summary>
        public void MoveCacheFolder(string oldCacheFolderPath)
        {
            if (Directory.Exists(CacheFolderPath) || !Directory.Exists(oldCacheFolderPath))
            {
                // The new dir already exists, so we don't need to do anyting.
                return;
            }

            // ensure local appdata dir exsits, so move can run
            Directory.CreateDirectory(Path.GetDirectoryName(CacheFolderPath));
            Directory.Move(oldCacheFolderPath, CacheFolderPath);
        }
    }
}
