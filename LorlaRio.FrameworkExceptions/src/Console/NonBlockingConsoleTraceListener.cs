using System.Diagnostics;


namespace LorlaRio.FrameworkExceptions.Console
{
    /// <summary>
    /// A non-blocking <see cref="TextWriterTraceListener"/> for the console
    /// </summary>
    public class NonBlockingConsoleTraceListener : TextWriterTraceListener
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="NonBlockingConsoleTraceListener"/> class.
        /// </summary>
        public NonBlockingConsoleTraceListener()
            : base(NonBlockingConsoleWriter.Get)
        {
        }
    }
}
