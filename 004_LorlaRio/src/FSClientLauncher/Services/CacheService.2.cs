using LorlaRio.FrameworkBrokerHost.Model;
using LorlaRio.FSClientLauncher.Common;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;

namespace LorlaRio.FSClientLauncher.Services
{
    /// <summary>
    /// Keeps the local cache under LocalappdataPath\.jarcache: broker JSON per broker URL, jar
    /// files named by their sha1, native libs unpacked into a folder named by their sha1, and
    /// splash images per broker.
    /// </summary>
    public class CacheService
    {
        public static readonly CacheService Get = new CacheService();

        private const string BrokerDir = "broker";
        private const string TempDir = "temp";
        private const string JarDir = "jar";

        private const string FilesDir = "files";
        private const string ImagesDir = "images";
        private const string SplashImageFileName = "SplashImage.png";

        private CacheService()
        {
            this.CacheFolderPath = Path.Combine(ConfigService.Get.LocalappdataPath, ".jarcache");
        }

        public string CacheFolderPath { get; }
        public string JarPath => Path.Combine(this.CacheFolderPath, JarDir);

        public void SaveBrokerJson(string brokerUrl, string brokerJson)
        {
            // The file name is the escaped broker URL, and CleanupCache matches the files folder
            // against that same name, so both must keep using EscapeBrokerName.
            var brokerCacheFile = Path.Combine(this.CacheFolderPath, BrokerDir, EscapeBrokerName(brokerUrl) + ".json");
            Directory.CreateDirectory(Path.GetDirectoryName(brokerCacheFile));
            File.WriteAllText(brokerCacheFile, brokerJson);
            // CleanupCache ages broker files by last access time, so saving marks the broker as
            // used today.
            File.SetLastAccessTime(brokerCacheFile, DateTime.Now);
        }

        public void DownloadJarFile(Uri baseJarUri, ApiJarFile jarFile)
        {
            // Names the cached file by its expected sha1, so a file that is already there counts
            // as the verified download.
            var localJarFile = Path.Combine(this.CacheFolderPath, JarDir, jarFile.Sha1 + ".jar");

            // Check if file already exits in cache
            bool cacheExists()
            {
                // A native lib is cached as an unpacked folder named by the sha1 rather than as a
                // .jar file.
                if (jarFile.NativeLib)
                    return Directory.Exists(Path.Combine(this.CacheFolderPath, JarDir, jarFile.Sha1));
                else
                    return File.Exists(localJarFile);
            }

            // Checks once without the mutex so that cached files skip the lock; the check is
            // repeated inside the lock because another process may have finished the same download
            // meanwhile.
            if (cacheExists())
                return;

            // Prohibitively lock
            using (FSUtils.GetMutex(".jarcache" + jarFile.Sha1))
            {
                // Check again after having locked
                if (cacheExists())
                    return;

                // Download
                System.Diagnostics.Trace.TraceInformation("download " + jarFile.Href);

                using (var webClient = WebFactory.CreateClient())
                {
                    var url = new Uri(baseJarUri, jarFile.Href);
                    // Downloads to a unique temp name so that a partial or failed download is
                    // never seen under the cache name.
                    var tempFile = Path.Combine(this.CacheFolderPath, TempDir, Guid.NewGuid().ToString("N") + ".download");
                    Directory.CreateDirectory(Path.GetDirectoryName(tempFile));
                    try
                    {
                        // Blocks until the download is done; failures arrive wrapped in an
                        // AggregateException and are wrapped again below.
                        webClient.DownloadFileTaskAsync(url, tempFile).Wait();

                        // Check sha1 sum
                        if (!string.Equals(this.GetFileSha1(tempFile), jarFile.Sha1, StringComparison.OrdinalIgnoreCase))
                        {
                            // A mismatch is thrown inside the try, so the caller sees it wrapped
                            // as "Error download" with this as the inner exception.
                            throw new ApplicationException("Error in downloaded file " + jarFile.Href + " - sha1 does not match.");
                        }

                        // Move to cache folder
                        if (jarFile.NativeLib)
                        {
                            UnzipNativeLib(jarFile, tempFile);
                        }
                        else
                        {
                            Directory.CreateDirectory(Path.GetDirectoryName(localJarFile));
                            // File.Move throws if the target already exists; the sha1 mutex is
                            // what keeps two writers from reaching this line together.
                            File.Move(tempFile, localJarFile);
                        }

                    }
                    catch (Exception ex)
                    {
                        throw new ApplicationException($"Error download {url}", ex);
                    }
                    finally
                    {
                        // delete file if it exists
                        try
                        {
                            // Runs on success as well, but by then the file has been moved away
                            // (or unpacked), so this only removes leftovers after a failure.
                            if (File.Exists(tempFile))
                                File.Delete(tempFile);
                        }
                        catch { }
                    }
                }

                System.Diagnostics.Trace.TraceInformation("download " + jarFile.Href + " completed");
            }
        }

        private string GetImageDir(string brokerUrl, bool createIfNotExists)
        {
            var imageDir = Path.Combine(this.CacheFolderPath, FilesDir, EscapeBrokerName(brokerUrl), ImagesDir);

            if (createIfNotExists && !Directory.Exists(imageDir))
                Directory.CreateDirectory(imageDir);

            return imageDir;
        }

        private static string EscapeBrokerName(string brokerUrl)
        {
            if (string.IsNullOrEmpty(brokerUrl))
                return brokerUrl;

            // Remove trailing '/' and replace ':' and '/' with '.'
            return brokerUrl.TrimEnd(new[] { '/' }).Replace('/', '.').Replace(':', '.');
        }

        /// <summary>
        /// Returns false when the file is missing or cannot be read; it never throws for those
        /// cases.
        /// </summary>
        public bool TryLoadCachedSplashImage(string brokerUrl, out byte[] imgBytes)
        {
            var cachedOnlineImageFile = Path.Combine(this.GetImageDir(brokerUrl, false), SplashImageFileName);

            if (File.Exists(cachedOnlineImageFile))
            {
                try
                {
                    imgBytes = File.ReadAllBytes(cachedOnlineImageFile);
                    return true;
                }
                catch { }
            }

            imgBytes = null;
            return false;
        }

        public void DeleteChachedSplashImage(string brokerUrl)
        {
            var cachedOnlineImageFile = Path.Combine(this.GetImageDir(brokerUrl, false), SplashImageFileName);

            if (File.Exists(cachedOnlineImageFile))
            {
                try
                {
                    File.Delete(cachedOnlineImageFile);
                }
                catch { }
            }
        }

        public void DownloadUpdateSplashImage(string brokerUrl, Uri fileUri)
        {
            // Creates the image folder, because the download below does not create missing
            // folders.
            var cachedOnlineImageFile = Path.Combine(this.GetImageDir(brokerUrl, true), SplashImageFileName);

            if (File.Exists(cachedOnlineImageFile))
                File.Delete(cachedOnlineImageFile);

            using (var webClient = WebFactory.CreateClient())
                webClient.DownloadFile(fileUri, cachedOnlineImageFile);
        }

        /// <summary>
        /// Unpacks to a temp folder and moves that folder into place, so the sha1 folder only
        /// appears once every file has been extracted.
        /// </summary>
        private void UnzipNativeLib(ApiJarFile jarFile, string tempFile)
        {
            var localJarFile = Path.Combine(this.CacheFolderPath, JarDir, jarFile.Sha1);
            var tempUnzipDir = Path.Combine(this.CacheFolderPath, TempDir, Guid.NewGuid().ToString("D"));

            try
            {
                // Another caller may already have unpacked the same sha1; returning here still
                // leaves cleanup to the finally block.
                if (Directory.Exists(localJarFile))
                    return;

                Directory.CreateDirectory(tempUnzipDir);
                var unzipRoot = Path.GetFullPath(tempUnzipDir);
                // The trailing separator makes the prefix test below reject sibling folders such
                // as "abc2" when the root is "abc".
                if (!unzipRoot.EndsWith(Path.DirectorySeparatorChar.ToString(), StringComparison.Ordinal))
                    unzipRoot += Path.DirectorySeparatorChar;

                using (var zipFile = System.IO.Compression.ZipFile.OpenRead(tempFile))
                {
                    // Extract all files but no META-INF files
                    foreach (var entry in zipFile.Entries.Where(e => !e.FullName.StartsWith("META-INF", StringComparison.OrdinalIgnoreCase) && !string.IsNullOrWhiteSpace(e.Name)))
                    {
                        var extractedFile = Path.GetFullPath(Path.Combine(unzipRoot, entry.FullName));
                        // Rejects entries whose resolved path leaves the unzip root, for example
                        // "../x".
                        if (!extractedFile.StartsWith(unzipRoot, StringComparison.OrdinalIgnoreCase))
                        {
                            throw new ApplicationException("Invalid entry " + entry.FullName + " in archive " + jarFile.Href + ".");
                        }
                        Directory.CreateDirectory(Path.GetDirectoryName(extractedFile));
                        entry.ExtractToFile(extractedFile);
                    }
                }

                Directory.Move(tempUnzipDir, localJarFile);
            }
            finally
            {
                // cleanup
                if (Directory.Exists(tempUnzipDir))
                {
                    try
                    {
                        Directory.Delete(tempUnzipDir, true);
                    }
                    catch { }
                }
            }
        }

        private string GetFileSha1(string filePath)
        {
            byte[] data = System.IO.File.ReadAllBytes(filePath);
            using (System.Security.Cryptography.SHA1CryptoServiceProvider sha1 = new System.Security.Cryptography.SHA1CryptoServiceProvider())
            {
                var hash = sha1.ComputeHash(data);
                // Gives uppercase hex without dashes, 40 characters; callers compare it ignoring
                // case.
                return BitConverter.ToString(hash).Replace("-", "");
            }
        }

        /// <summary>
        /// days null uses the configured CacheCleanDays; zero or less clears the whole cache and
        /// deletes all log files.
        /// </summary>
        public void CleanupCache(int? days = null)
        {
            if (!Directory.Exists(this.CacheFolderPath))
            {
                System.Diagnostics.Trace.TraceInformation("No cache found.");
                return;
            }

            var daysValue = days ?? ConfigService.Get.CacheCleanDays;
            if (daysValue <= 0)
                System.Diagnostics.Trace.TraceInformation("Cleanup complete cache...");
            else
                System.Diagnostics.Trace.TraceInformation($"Cache cleanup {daysValue} days...");

            // Jars are only kept when a broker file that is still kept lists their sha1, so the
            // broker pass must run before the jar pass.
            var keepJars = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            var brokerListKeep = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

            // BrokerDir
            var cacheBrokerDir = new DirectoryInfo(Path.Combine(this.CacheFolderPath, BrokerDir));
            if (cacheBrokerDir.Exists)
            {
                foreach (var cacheBrokerFile in cacheBrokerDir.EnumerateFiles("*.json"))
                {
                    // Example: with 30 days, a broker last accessed 30 or more calendar days
                    // before today is deleted.
                    if (daysValue <= 0 || cacheBrokerFile.LastAccessTime.Date <= DateTime.Today.AddDays(-daysValue))
                    {
                        try
                        {
                            cacheBrokerFile.Delete();
                        }
                        catch { }
                        continue;
                    }

                    brokerListKeep.Add(Path.GetFileNameWithoutExtension(cacheBrokerFile.Name));

                    try
                    {
                        // A broker file that cannot be read or parsed is deleted, and the jars it
                        // listed are then not kept.
                        var brokerDetail = JsonConvert.DeserializeObject<ApiJarDownload>(File.ReadAllText(cacheBrokerFile.FullName));
                        foreach (var jarFile in brokerDetail.JarFiles)
                        {
                            keepJars.Add(jarFile.Sha1);
                        }
                    }
                    catch
                    {
                        try
                        {
                            cacheBrokerFile.Delete();
                        }
                        catch { }
                    }
                }
            }

            // JarDir
            var cacheJarDir = new DirectoryInfo(Path.Combine(this.CacheFolderPath, JarDir));
            if (cacheJarDir.Exists)
            {
                foreach (var cacheJarFile in cacheJarDir.EnumerateFiles("*.jar"))
                {
                    if (!keepJars.Contains(Path.GetFileNameWithoutExtension(cacheJarFile.Name)))
                    {
                        try
                        {
                            cacheJarFile.Delete();
                        }
                        catch { }
                    }
                }

                // Native
                foreach (var cacheNativeDir in cacheJarDir.EnumerateDirectories())
                {
                    if (!keepJars.Contains(cacheNativeDir.Name))
                    {
                        try
                        {
                            // Sichergehen dass es in ein leeres Verzeichnis gemoved wird, damit bei einem neuen Download alle Dateien deletet werden.
                            var emptyDeleteDir = Path.Combine(this.CacheFolderPath, JarDir, Guid.NewGuid().ToString("N"));
                            // Renames the folder before deleting it, so a delete that fails
                            // partway does not leave a half-deleted folder under the sha1 name,
                            // which would count as a cache hit.
                            cacheNativeDir.MoveTo(emptyDeleteDir);
                            Directory.Delete(emptyDeleteDir, true);
                        }
                        catch { }
                    }
                }
            }

            // FilesDir
            var filesBrokerDir = new DirectoryInfo(Path.Combine(this.CacheFolderPath, FilesDir));
            if (filesBrokerDir.Exists)
            {
                // ToArray takes a snapshot of the folders first, because they are deleted while
                // the loop runs.
                foreach (var filesSubDir in filesBrokerDir.EnumerateDirectories().Where(dir => !brokerListKeep.Contains(dir.Name)).ToArray())
                {
                    try
                    {
                        filesSubDir.Delete(true);
                    }
                    catch { }
                }
            }

            // Uses the same days value, so zero deletes all log files as well.
            ConsoleService.Get.CleanupLogFiles(daysValue);
            System.Diagnostics.Trace.TraceInformation("Cache cleanup completed.");
        }

        public void MoveCacheFolder(string oldCacheFolderPath)
        {
            // Moves the old cache only when the new location is still empty and the old one
            // exists; otherwise nothing is done.
            if (Directory.Exists(this.CacheFolderPath) || !Directory.Exists(oldCacheFolderPath))
                return;

            Directory.CreateDirectory(Path.GetDirectoryName(this.CacheFolderPath));
            Directory.Move(oldCacheFolderPath, this.CacheFolderPath);
        }
    }
}
