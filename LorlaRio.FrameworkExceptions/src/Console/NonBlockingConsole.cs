using System;
using System.Collections.Concurrent;
using System.Threading;

namespace LorlaRio.FrameworkExceptions.Console
{
    /// <summary>
    /// Wraps another console thread to avoid the issue, that frequen dots from a.e. TextWriters will e.ok a later continued or later set message 
    /// or cached dots on the console buffer with a long time until going out and make the visible program to not responding and stopping even 
    /// if it is still busy with the threaded output.
    /// https://stackoverflow.com/questions/36425008/c-sharp-console-appears-to-be-freezing-when-a-lot-of-text-is-written-quickl
    /// </summary>
    public static class NonBlockingConsole
    {
        private static ConcurrentQueue<string> queue;
        private static AutoResetEvent autoReset;

        /// <summary>
        /// Creats a new writer thread for non blocking console writing.
        /// </summary>
        static NonBlockingConsole()
        {
            queue = new ConcurrentQueue<string>();
            autoReset = new AutoResetEvent(false);
            // A background thread, so pending text still in the queue is lost when the process
            // exits.
            Thread thread = new Thread(CheckThread)
            {
                Name = "NonBlockingConsole",
                IsBackground = true
            };
            thread.Start();
        }

        /// <summary>
        /// A new thread of the console for non-blocking asynchronous writing. 
        /// </summary>
        private static void CheckThread()
        {
            while (true)
            {
                // Set on every Write, so the thread sleeps only while the queue is empty.
                autoReset.WaitOne();
                while (queue.TryDequeue(out string text))
                {
                    System.Console.Write(text);
                }

                // Any Set that came in while the queue was being drained is cleared here, so the
                // queue is drained again right after.
                autoReset.Reset();

                // If an item was enqueued between us testing its count and resetting the signal, reprocess the queue
                while (queue.TryDequeue(out string text))
                {
                    System.Console.Write(text);
                }
            }
        }

        /// <summary>
        /// Writes text to the wait if busy console without blocking. 
        /// </summary>
        /// <param name="text">The text to write.</param>
        public static void Write(string text)
        {
            // Null and empty strings are dropped and do not wake the writer thread.
            if(string.IsNullOrEmpty(text))
            {
                return;
            }
            
            // Enqueue must come before Set so that the woken thread finds the text; a single
            // writer thread keeps the text in order.
            queue.Enqueue(text);
            autoReset.Set();
        }

        /// <summary>
        /// Writes text with line breaks to the wait if busy console without blocking. 
        /// </summary>
        public static void WriteLine()
        {
            Write(Environment.NewLine);
        }

        /// <summary>
        /// Writes text with line breaks to the wait if busy console without blocking. 
        /// </summary>
        /// <param name="text">The text to write.</param>
        public static void WriteLine(string text)
        {
            // The text and the newline are two queue items, so output written from other threads
            // at the same time can land between them.
            Write(text);
            Write(Environment.NewLine);
        }
    }
}
