using System;

namespace LorlaRio.FrameworkExceptions
{
    /// <summary>
    /// This exception is thrown when an update error occurs.
    /// </summary>
    [Serializable]
    public class NoRowsAffectedException : FrameworkException
    {
        /// <summary>
        /// Konstruktor
        /// </summary>
        /// <param name="caption">Fehlertext</param>
        public NoRowsAffectedException(string caption) : base(caption) { }

        /// <summary>
        /// Konstruktor
        /// </summary>
        /// <param name="caption">Fehlertext</param>
        /// <param name="ex">Ursprüngliche Exception</param>
        public NoRowsAffectedException(string caption, Exception ex) : base(caption, ex) { }
    }
}
