using LorlaRio.FrameworkExceptions;
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;

namespace LorlaRio.FSClientLauncher.Services
{
    /// <summary>
    /// Collects console text in memory for display, raises DataReceived, and writes every line to a
    /// per-session log file.
    /// </summary>
    public class ConsoleService
    {
        public static readonly ConsoleService Get = new ConsoleService();

        private StringBuilder sbContent { get; } = new StringBuilder();

        private ConsoleService()
        {
            this.LogFolderPath = Path.Combine(ConfigService.Get.UserPath, "Logfiles");
        }

        public string LogFolderPath { get; }

        public void InitTrace()
        {
            Trace.Listeners.Clear();
            Trace.Listeners.Add(new ConsTraceListener());
        }

        public void InitLogFile(string brokerUrl)
        {
            var brokerName = brokerUrl.TrimEnd(new[] { '/' });
            foreach (var invalidChar in Path.GetInvalidFileNameChars())
            {
                brokerName = brokerName.Replace(invalidChar, '.');
            }

            // Example file name: "2024-01-05-093000_https...host" with any invalid file name
            // characters replaced by dots.
            var fileName = DateTime.Now.ToString("yyyy-MM-dd-HHmmss") + "_" + brokerName;
            var filePath = Path.Combine(this.LogFolderPath, fileName + ".log");

            int counter = 0;
            while (File.Exists(filePath))
            {
                // To many files with same name
                if (++counter > 100)
                    return;

                filePath = Path.Combine(this.LogFolderPath, fileName + "_" + counter.ToString() + ".log");
            }

            Directory.CreateDirectory(this.LogFolderPath);
            // FileShare.Read lets the log be viewed while it is being written.
            var fs = new FileStream(filePath, FileMode.Create, FileAccess.Write, FileShare.Read);
            this.LogFileWriter = new StreamWriter(fs);

            WriteLogFile("FS Client Launcher Version: " + VersionUtilities.GetAssemblyDisplayVersion() + Environment.NewLine);
        }

        private TextWriter LogFileWriter { get; set; }

        public event EventHandler<string> DataReceived;

        public void WriteLine(bool display, string text = null)
        {
            this.Write(display, text + Environment.NewLine);
        }

        /// <summary>
        /// Text with display false goes only to the log file, not to the view or the buffer.
        /// </summary>
        public void Write(bool display, string text = null)
        {
            if (display)
            {
                this.DataReceived?.Invoke(this, text);

                lock (this.sbContent)
                {
                    this.sbContent.Append(text);
                }
            }

            this.WriteLogFile(text);
        }

        public void WriteLineJavaConsole(string text)
        {
            // Writes the data if show Java console is set in launcherconfig otherwise it only
            // writes the log file
             this.WriteLine(ConfigService.Get.DisplayConsole, text);
        }

        public void Clear()
        {
            lock (this.sbContent)
            {
                this.sbContent.Clear();
            }
        }

        public string GetContent()
        {
            lock (this.sbContent)
            {
                return this.sbContent.ToString();
            }
        }

        private void WriteLogFile(string text)
        {
            if (this.LogFileWriter == null || string.IsNullOrEmpty(text))
                return;

            // Locks the writer because trace calls can come from several threads; Flush keeps the
            // log current if the process stops.
            lock (this.LogFileWriter)
            {
                this.LogFileWriter.Write(DateTime.Now.ToString("HH:mm:ss.fff"));
                this.LogFileWriter.Write("\t");
                this.LogFileWriter.Write(text);
                this.LogFileWriter.Flush();
            }
        }

        public void CleanupLogFiles(int daysValue)
        {
            // LogfileDir
            var cacheLogfileDir = new DirectoryInfo(this.LogFolderPath);
            if (cacheLogfileDir.Exists)
            {
                foreach (var cacheLogFile in cacheLogfileDir.EnumerateFiles().ToArray())
                {
                    if (daysValue > 0)
                    {
                        // Keeps log files created after the cutoff date; when daysValue is zero or
                        // less, all files are deleted.
                        if (cacheLogFile.CreationTime.Date > DateTime.Today.AddDays(-daysValue))
                            continue;
                    }

                    try
                    {
                        cacheLogFile.Delete();
                    }
                    catch { }
                }
            }
        }

        private class ConsTraceListener : TraceListener
        {
            public ConsTraceListener()
            {
                // SourceLevels values grow as more is included, so each level at or below the
                // configured one is added to the filter. Example: Warning enables Critical, Error
                // and Warning.
                var sl = SourceLevels.Off;
                if (ConfigService.Get.TraceLevel >= SourceLevels.Critical)
                {
                    sl |= SourceLevels.Critical;
                }
                if (ConfigService.Get.TraceLevel >= SourceLevels.Error)
                {
                    sl |= SourceLevels.Error;
                }
                if (ConfigService.Get.TraceLevel >= SourceLevels.Warning)
                {
                    sl |= SourceLevels.Warning;
                }
                if (ConfigService.Get.TraceLevel >= SourceLevels.Information)
                {
                    sl |= SourceLevels.Information;
                }
                if (ConfigService.Get.TraceLevel >= SourceLevels.Verbose)
                {
                    sl |= SourceLevels.Verbose;
                }
                this.Filter = new EventTypeFilter(sl);
            }

            public override void TraceEvent(TraceEventCache eventCache, string source, TraceEventType eventType, int id, string message)
            {
                // Filtered events are still written to the log file; only the display is
                // suppressed.
                bool display = true;
                if (this.Filter != null)
                {
                    if (!this.Filter.ShouldTrace(eventCache, source, eventType, id, message, null, null, null))
                    {
                        display = false;
                    }
                }

                ConsoleService.Get.WriteLine(display, eventType.ToString() + ": " + message);
            }

            public override void TraceEvent(TraceEventCache eventCache, string source, TraceEventType eventType, int id, string format, params object[] args)
            {
                bool display = true;
                if (this.Filter != null)
                {
                    if (!this.Filter.ShouldTrace(eventCache, source, eventType, id, format, args, null, null))
                    {
                        display = false;
                    }
                }

                // string.Format throws if the format does not match its args.
                ConsoleService.Get.WriteLine(display, eventType.ToString() + ": " + string.Format(format, args));
            }

            /// <summary>
            /// Plain Write calls skip the filter and always show.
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
