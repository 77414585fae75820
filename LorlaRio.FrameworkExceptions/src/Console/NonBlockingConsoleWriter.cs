using System.IO;
using System.Text;


namespace LorlaRio.FrameworkExceptions.Console
{
    /// <summary>
    /// A non-blocking <see cref="TextWriter"/> for the console.
    /// </summary>
    public class NonBlockingConsoleWriter : TextWriter
    {
        /// <summary>
        /// Gets the instance of the <see cref="NonBlockingConsoleWriter"/>.
        /// </summary>
        public static readonly TextWriter Get = new NonBlockingConsoleWriter();

        /// <summary>
        /// Gets the <see cref="Encoding"/> in which the output is written.
        /// </summary>
        public override Encoding Encoding => System.Console.OutputEncoding;

        /// <summary>
        /// Writes a character to the text string or stream.
        /// </summary>
        /// <param name="value">The character to write to the text stream.</param>
        public override void Write(char value)
        {
            // Each character becomes its own queue item, so writers that send text one character
            // at a time wake the thread once per character.
            NonBlockingConsole.Write(new string(value, 1));
        }

        /// <summary>
        /// Writes a string to the text string or stream.
        /// </summary>
        /// <param name="value">The string to write.</param>
        public override void Write(string? value)
        {
            // Null reaches NonBlockingConsole.Write, which ignores it.
            NonBlockingConsole.Write(value);
        }
    }
}
