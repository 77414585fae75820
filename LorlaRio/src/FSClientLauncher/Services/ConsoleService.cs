/*
 * Collects launcher output for display and for a per-run log file. Text written with display true
 * raises DataReceived and is kept in a buffer for GetContent. All text, displayed or not, goes to
 * the log file once InitLogFile has opened one. InitTrace routes trace output here through a
 * listener whose filter, built from ConfigService.TraceLevel, decides only what is displayed.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using ALRATO.Shared;

namespace LorlaRio.FSClientLauncher.Services
{
    public class ConsoleService
    {
        public static readonly ConsoleService Get = new ConsoleService();

        StringBuilder sbContent { get; } = new StringBuilder();

        ConsoleService()
        {
            LogFolderPath = Path.Combine(ConfigService.Get.AppDataPath, "Logfiles");
        }

        public string LogFolderPath { get; }

        public void InitTrace()
        {
            // Clearing first means trace output reaches only this listener.
            Trace.Listeners.Clear(); // remove default debug listener;
            Trace.Listeners.Add(new ConsTraceListener());
        }

        public void InitLogFile(string brokerUrl)
        {
            // Shorten broker url and escape invalid characters
            string shortUrl = brokerUrl.TrimEnd('/');
            foreach (char c in Path.GetInvalidFileNameChars())
                shortUrl = shortUrl.Replace(c, '.');

            // append time && broker
            string logFileName = DateTime.Now.ToString("yyyy-MM-dd-HHmmss") + "_" + shortUrl;

            // Find a unique logfile name (append consecutive number if file already exits)
            string logFile = Path.Combine(LogFolderPath, logFileName + ".log");
            int num = 0;
            while (File.Exists(logFile))
            {
                if (++num > 100)
                {
                    // It seems something is wrong... we won't create alog file
                    return;
                }
                logFile = Path.Combine(LogFolderPath, logFileName + "_" + num.ToString() + ".log");
            }

            Directory.CreateDirectory(LogFolderPath);
            // FileShare.Read lets other programs read the log while it stays open for writing.
            var fstream = new FileStream(logFile, FileMode.Create, FileAccess.Write, FileShare.Read);
            LogFileWriter = new StreamWriter(fstream);

            WriteLogFile("FS Client Launcher Version: " + VersionUtilities.GetAssemblyDisplayVersion() + Environment.NewLine); 
        }

        public event EventHandler<string> DataReceived;
        TextWriter LogFileWriter { get; set; }

        public void WriteLine(bool display, string text = null)
        {
            Write(display, text + Environment.NewLine);
        }

        /// <summary>
        /// The display flag controls only the event and the buffer; the log file gets the text
        /// either way. DataReceived is raised outside the lock, on the caller's thread.
        /// </summary>
        public void Write(bool display, string text = null)
        {
            if (display)
            {
                DataReceived?.Invoke(this, text);
                lock (sbContent)
                    sbContent.Append(text);
            }

            WriteLogFile(text);
        }

        /// <summary>
        /// Java console output is displayed only when the DisplayConsole setting is on, but it is
        /// always logged.
        /// </summary>
        public void WriteLineJavaConsole(string text)
        {
            WriteLine(ConfigService.Get.DisplayConsole, text);
        }

        public void Clear()
        {
            lock (sbContent)
            {
                sbContent.Clear();
            }
        }

        public string GetContent()
        {
            lock (sbContent)
                return sbContent.ToString();
        }

        /// <summary>
        /// Null or empty text writes nothing. Otherwise each call writes a time-of-day prefix and a
        /// tab, then flushes so the file stays current.
        /// </summary>
        void WriteLogFile(string text)
        {
            if (LogFileWriter != null && !string.IsNullOrEmpty(text))
            {
                lock (LogFileWriter)
                {
                    LogFileWriter.Write(DateTime.Now.ToString("HH:mm:ss.fff")); // Prepend date-time
                    LogFileWriter.Write("\t"); // seperate by tab
                    LogFileWriter.Write(text);
                    LogFileWriter.Flush();
                }
            }
        }

        /// <summary>
        /// With daysValue above zero, a file is deleted only if it was created on or before the
        /// date daysValue days ago: with 30, a file created 30 days ago goes and one from 29 days
        /// ago stays. With zero or less, every file is tried. Delete errors are ignored.
        /// </summary>
        public void CleanupLogFiles(int daysValue)
        {
            var dir = new DirectoryInfo(LogFolderPath);
            if (dir.Exists)
            {
                foreach (FileInfo file in dir.EnumerateFiles().ToArray())
                {
                    // This method is called by the cache cleanup and only removes old logfiles.
                    if (daysValue > 0)
                    {
                        if (file.CreationTime.Date > DateTime.Today.AddDays(-daysValue))
                            continue;  // Do not remove files, if a cache cleanup was requested, but file is not older than days value.
                    }

                    // Clear log files
                    try
                    {
                        file.Delete();
                    }
                    catch { }
                }
            }
        }

        class ConsTraceListener : TraceListener
        {

            /// <summary>
            /// SourceLevels.All is -1, so every &gt;= test below would fail for it; it is handled
            /// first. For other levels each threshold met adds its flags. Warning (7) passes
            /// Critical, Error and Warning and yields 7, so Information and Verbose events are
            /// filtered out.
            /// </summary>
            public ConsTraceListener()
            {
                SourceLevels level = ConfigService.Get.TraceLevel == SourceLevels.All ? SourceLevels.All : SourceLevels.Off;
                if (ConfigService.Get.TraceLevel >= SourceLevels.Critical)
                    level |= SourceLevels.Critical;
                if (ConfigService.Get.TraceLevel >= SourceLevels.Error)
                    level |= SourceLevels.Error;
                if (ConfigService.Get.TraceLevel >= SourceLevels.Warning)
                    level |= SourceLevels.Warning;
                if (ConfigService.Get.TraceLevel >= SourceLevels.Information)
                    level |= SourceLevels.Information;
                if (ConfigService.Get.TraceLevel >= SourceLevels.Verbose)
                    level |= SourceLevels.Verbose;

                this.Filter = new EventTypeFilter(level);
            }
            /// <summary>
            /// Events the filter rejects are still written to the log file, just not displayed.
            /// </summary>
            public override void TraceEvent(TraceEventCache eventCache, string source, TraceEventType eventType, int id, string message)
            {
                bool print = true;
                if (this.Filter != null)
                    if (!this.Filter.ShouldTrace(eventCache, source, eventType, id, message, null, null, null))
                        print = false;

                ConsoleService.Get.WriteLine(print, eventType.ToString() + ": " + message);
            }

            public override void TraceEvent(TraceEventCache eventCache, string source, TraceEventType eventType, int id, string format, params object[] args)
            {
                bool print = true;
                if (this.Filter != null)
                    if (!this.Filter.ShouldTrace(eventCache, source, eventType, id, format, args, null, null))
                        print = false;

                ConsoleService.Get.WriteLine(print, eventType.ToString() + ": " + string.Format(format, args));
            }

            /// <summary>
            /// Plain Write and WriteLine calls bypass the filter and are always displayed.
            /// </summary>
            public override void Write(string message)
            {
                ConsoleService.Get.Write(true, message);
            }

            public override void WriteLine(string message)
            {
                ConsoleService.Get.WriteLine(true, message);
            }
        }
    }
}
