using System;

namespace ALRATO.Shared
{
    /// <summary>
    /// Use this exception when a database statement doesn't affect any rows, but it should.
    /// </summary>
    [Serializable]
    public class NoRowsAffectedException : FrameworkException
    {
        /// <summary>
        /// Constructor the exception.
        /// </summary>
        /// <param name="caption"></param>
        public NoRowsAffectedException(string caption) : base(caption) { }

        /// <summary>
        /// Constructor the exception.
        /// </summary>
        /// <param name="caption"></param>
        /// <param name="ex"></param>
        public NoRowsAffectedException(string caption, Exception ex) : base(caption, ex) { }

    }
}
