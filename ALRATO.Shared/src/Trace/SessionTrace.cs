using System.Configuration;
using System.IO;
using System.Linq;
using System.Diagnostics;
using System;
using System.Threading.Tasks;
using System.Collections.Concurrent;
using System.Threading;

namespace ALRATO.Shared.Trace
{
    public static class SessionTrace
    {
        public static readonly string LogFolder;
        public static readonly bool IsActive;
        public static readonly bool IsCachingEnabled;
        /// <summary>
        /// A missing or unparseable setting means Disabled. Enum.TryParse here is case-sensitive.
        /// </summary>
        public static SessionLogLevel SessionLoggingLevel = (Enum.TryParse(ConfigurationManager.AppSettings["SessionLoggingLevel"], out SessionLogLevel level)) ? level : SessionLogLevel.Disabled;

        static SessionTrace()
        {
            // Tracing is active only when SessionTraceFolder is set and the folder exists or can
            // be created. Any failure leaves tracing inactive without raising an error.
            string path = ConfigurationManager.AppSettings["SessionTraceFolder"];
            if (string.IsNullOrWhiteSpace(path))
            {
                path = null;
            }
            if (path != null)
            {
                try
                {
                    var di = new DirectoryInfo(path);
                    if (!di.Exists)
                    {
                        di.Create();
                    }
                    di.Refresh();
                    path = di.FullName;
                }
                catch
                {
                    path = null;
                }
            }

            if (path != null)
            {
                LogFolder = path;
                IsActive = true;
            }
            else
            {
                LogFolder = null;
                IsActive = false;
            }

            // Caching is on unless the setting is exactly "false", so a missing value or "False"
            // leaves it on.
            IsCachingEnabled = ConfigurationManager.AppSettings["SessionTraceCaching"] != "false";
        }

        static ConcurrentQueue<TraceEntry> entryQueue;
        private static readonly object fileLock = new object();
        private static string logfile;

        public static void Enqueue(TraceEntry entry)
        {
            // The first call creates the log file and starts the background writer.
            Init();
            if (IsCachingEnabled)
            {
                entryQueue.Enqueue(entry);
            }
            else
            {
                // Without caching, each entry is appended synchronously under fileLock. Errors are
                // swallowed, so tracing never throws into the caller.
                try
                {
                    lock (fileLock)
                    {
                        using (var fs = new FileStream(logfile, FileMode.Append))
                        {
                            using (var sw = new StreamWriter(fs))
                            {
                                entry.WriteToStream(sw);
                            }
                        }
                    }
                }
                catch
                {
                    // ignored
                }
            }
        }

        private static void Init()
        {
            if (entryQueue != null)
                return;

            // Double-checked locking. A non-null entryQueue marks initialization as done, so it is
            // assigned only after the header has been written.
            lock (fileLock)
            {
                if (entryQueue != null)
                    return;
                try
                {
                    var proc = Process.GetCurrentProcess();
                    // The name is the process start time as yyyyMMddHHmmss, the machine name and
                    // the PID, e.g. <start>_<machine>_PID1234.sessiontrace. If that file exists,
                    // _1, _2 and so on are appended.
                    var logFilePrefix = proc.StartTime.ToString("yyyyMMddHHmmss") + "_" + Environment.MachineName + "_PID" + proc.Id;
                    logfile = Path.Combine(LogFolder, logFilePrefix + ".sessiontrace");

                    int cnt = 1;
                    while (File.Exists(logfile))
                    {
                        logfile = Path.Combine(LogFolder, logFilePrefix + "_" + cnt + ".sessiontrace");
                        cnt++;
                    }

                    using (var fs = new FileStream(logfile, FileMode.Append))
                    {
                        using (var sw = new StreamWriter(fs))
                        {
                            // Header lines start with '#'.
                            sw.WriteLine("#Machine=" + Environment.MachineName);
                            sw.WriteLine("#PID=" + proc.Id);
                            sw.WriteLine("#BrokerStart=" + proc.StartTime.ToString("yyyy-MM-dd HH:mm:ss.fff"));
                            sw.WriteLine("#BrokerUser=" + Environment.UserDomainName + "\\" + Environment.UserName);
                            sw.WriteLine("#FSVersion=" + VersionUtilities.GetAssemblyDisplayVersion());
                            sw.WriteLine("#CachingEnabled=" + IsCachingEnabled);
                        }
                    }
                    entryQueue = new ConcurrentQueue<TraceEntry>();
                    Task.Factory.StartNew(DequeueTask);
                }
                catch (Exception e)
                {
                    System.Diagnostics.Trace.TraceError("Error nitializing SessionTrace" + Environment.NewLine + e.ToString());
                    // On failure the queue is still set, so later calls do not retry
                    // initialization.
                    if (entryQueue == null)
                    {
                        entryQueue = new ConcurrentQueue<TraceEntry>();
                    }
                }
            }
        }

        private static void DequeueTask()
        {
            // Runs for the life of the process. Exceptions are swallowed so the loop never ends.
            while (true)
            {
#pragma warning disable CA1031 // Do not catch general exception types
                try
                {
                    // Adds a TraceEntryPInfo every 2 seconds. With caching, the queue is written
                    // out after every fifth one, roughly every 10 seconds.
                    for (int i = 0; i < 5; i++)
                    {
                        Enqueue(new TraceEntryPInfo());
                        Thread.Sleep(2000);
                    }

                    if (!IsCachingEnabled)
                        continue;

                    // The file is opened only for each flush, which drains everything queued at
                    // that point.
                    using (var fs = new FileStream(logfile, FileMode.Append))
                    using (var sw = new StreamWriter(fs))
                    {
                        TraceEntry entry;
                        while (entryQueue.TryDequeue(out entry))
                        {
                            entry.WriteToStream(sw);
                        }
                    }
                }
                catch
                {
                }
#pragma warning restore CA1031 // Do not catch general exception types
            }
        }
    }
}
