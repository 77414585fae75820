using System;
using System.Runtime.Serialization;
using System.Windows.Forms;

namespace LorlaRio.FrameworkExceptions
{
    /// <summary>
    /// A framework error
    /// </summary>
    [Serializable]
    public class FrameworkStudioException : ApplicationException
    {
        /// <summary>
        /// Konstruktor
        /// </summary>
        /// <param name="msg">Fehlertext</param>
        public FrameworkStudioException(string msg)
            : base(msg)
        {
        }

        /// <summary>
        /// Konstruktor
        /// </summary>
        /// <param name="msg">Fehlertext</param>
        /// <param name="parent">Ursprüngliche Exception</param>
        public FrameworkStudioException(string msg, Exception parent)
            : base(msg, parent)
        {
        }

        /// <summary>
        /// Serialisation-Konstruktor
        /// </summary>
        /// <param name="info">Serialisierungs Aufrufdaten</param>
        /// <param name="context">Aufruf Kontext</param>
        protected FrameworkStudioException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            // no additional data needs to be handled here ...
        }

        /// <summary>
        /// Den Exception-Text in einem MessageBox anzeigen
        /// </summary>
        public void Show()
        {
            string stackTrace = "";

            // Walks the inner chain; each stack trace is put in front of the ones collected so
            // far, so the innermost trace ends up last.
            for (Exception ex = this; ex != null; ex = ex.InnerException)
            {
                stackTrace = Environment.NewLine + ex.StackTrace + stackTrace;
            }

            // Shows a modal dialog, so this must run on a thread that can show Windows Forms UI.
            MessageBox.Show(this.Message + Environment.NewLine + Environment.NewLine + stackTrace,
                    Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Warning);
        }
    }
}
