/*
 * Static logging hub: the Log methods raise the static OnWrite event with the text and the current
 * indent level, and each listener turns events into output. Indent returns a disposable that
 * raises the shared indent counter until it is disposed, so nested using blocks deepen the level.
 * Listeners subscribe when constructed and unsubscribe when disposed. The file listener writes
 * timestamped lines to an appended file; the delegate listener forwards each event to a callback.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;

namespace LorlaRio.FrameworkExceptions
{
    public static class FSLogger
    {
        public static void Log(string text = null)
        {
            WriteLineInternal(text);
        }

        public static void LogAppend(string text)
        {
            WriteInternal(text);
        }

        public static void LogError(string text)
        {
            // The error text is framed by two separator lines, each starting a new line.
            WriteLineInternal("***************");
            WriteLineInternal(text);
            WriteLineInternal("***************");
        }

        public static void LogException(Exception ex)
        {
            LogError(FSUtils.BuildExceptionString(ex));
        }

        /// <summary>
        /// Shared by all threads; changed only through Interlocked and read without a lock when
        /// events are built.
        /// </summary>
        static int indent;

        public static IDisposable Indent()
        {
            return new FSLoggerIndent();
        }

        private class FSLoggerIndent : IDisposable
        {
            public FSLoggerIndent()
            {
                Interlocked.Increment(ref indent);
            }

            public void Dispose()
            {
                Interlocked.Decrement(ref indent);
            }
        }

        public static IDisposable CreateFileListener(string filePath)
        {
            return new FSLoggerFileListener(filePath);
        }

        public static IDisposable CreateDelegateListener(Action<FSLoggerEventArgs> logDelegate)
        {
            return new FSLoggerDelegateListener(logDelegate);
        }

        private static void WriteInternal(string text)
        {
            FireOnWrite(new FSLoggerEventArgs(text, indent));
        }

        private static void WriteLineInternal(string text)
        {
            // NewLine true makes listeners start a new line before the text; WriteInternal leaves
            // it false, so the text continues the current line.
            FireOnWrite(new FSLoggerEventArgs(text, indent, true));
        }

        public static event EventHandler<FSLoggerEventArgs> OnWrite;
        private static void FireOnWrite(FSLoggerEventArgs args)
        {
            // Raised synchronously on the caller's thread with a null sender; with no listeners
            // nothing happens.
            OnWrite?.Invoke(null, args);
        }
    }

    public class FSLoggerDelegateListener : FSLoggerListenerBase
    {
        private readonly Action<FSLoggerEventArgs> logDelegate;

        public FSLoggerDelegateListener(Action<FSLoggerEventArgs> logDelegate)
        {
            if (logDelegate == null)
            {
                throw new ArgumentNullException("logDelegate");
            }

            this.logDelegate = logDelegate;
        }

        protected override void logger_OnWrite(object sender, FSLoggerEventArgs e)
        {
            logDelegate(e);
        }
    }

    public class FSLoggerFileListener : FSLoggerListenerBase
    {
        private FileStream fileStream;
        private StreamWriter writer;
        private readonly string filePath;
        private Stopwatch stopwatch;

        public FSLoggerFileListener(string filePath)
        {
            this.filePath = filePath;
            try
            {
                InitFileStream();
            }
            catch
            {
                // The base constructor has subscribed already; a listener without a file must not
                // stay subscribed.
                FSLogger.OnWrite -= logger_OnWrite;
                throw;
            }
        }

        void InitFileStream()
        {
            if (fileStream != null)
            {
                return;
            }

            // Append mode creates a missing file and writes at its end; the first entry is the
            // start date and time with no newline, so the next line follows it.
            fileStream = new FileStream(filePath, FileMode.Append);
            writer = new StreamWriter(fileStream);
            stopwatch = Stopwatch.StartNew();
            writer.Write(DateTime.Now.ToString("G"));
        }

        static string FormatElapsed(TimeSpan span)
        {
            // Hours are total, not wrapped at 24: 1 day, 2 h, 3 min, 4.005 s gives 26:03:04.005.
            return ((int)span.TotalHours).ToString() +
                ":" + span.Minutes.ToString("00") +
                ":" + span.Seconds.ToString("00") +
                "." + span.Milliseconds.ToString("000");
        }

        protected override void logger_OnWrite(object sender, FSLoggerEventArgs e)
        {
            // Each new line gets a newline, the short local time, the elapsed time in brackets, a
            // tab and one more tab per indent level; indent 2 gives three tabs before the text.
            if (e.NewLine)
            {
                writer.Write(Environment.NewLine);
                writer.Write(DateTime.Now.ToString("t"));
                writer.Write(" (" + FormatElapsed(stopwatch.Elapsed) + ")");
                writer.Write("\t");
                if (e.Indent > 0)
                {
                    writer.Write(new string('\t', e.Indent));
                }
            }
            // Null or empty text still writes the line header, so Log() yields an empty
            // timestamped line.
            if (!String.IsNullOrEmpty(e.Text))
            {
                writer.Write(e.Text);
            }
        }

        /// <summary>
        /// Disposing the writer flushes its buffered text to the stream before the stream is
        /// closed.
        /// </summary>
        protected override void OnDispose()
        {
            base.OnDispose();
            writer.Dispose();
            fileStream.Dispose();
        }
    }

    public abstract class FSLoggerListenerBase : IDisposable
    {
        public FSLoggerListenerBase()
        {
            // Binds the derived override to the static event, which keeps the listener reachable
            // until Dispose removes it.
            FSLogger.OnWrite += logger_OnWrite;
        }

        protected abstract void logger_OnWrite(object sender, FSLoggerEventArgs e);

        protected virtual void OnDispose()
        {
        }

        public void Dispose()
        {
            OnDispose();
            FSLogger.OnWrite -= logger_OnWrite;
        }
    }

    public class FSLoggerEventArgs
    {
        /// <summary>
        /// Indent is captured when the event is created; later Indent scopes do not change it.
        /// </summary>
        public FSLoggerEventArgs(string text, int indent = 0, bool newLine = false)
        {
            Text = text;
            Indent = indent;
            NewLine = newLine;
        }

        public string Text { get; private set; }
        // the indentation level for the text, i.e. the amount of tabs that
        // should be indented
        public int Indent { get; private set; }
        // the text should start on a new line
        public bool NewLine { get; private set; }
    }
}
