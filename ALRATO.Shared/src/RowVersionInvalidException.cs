using System;

namespace ALRATO.Shared
{
    /// <summary>
    /// Use this exception when a <see cref="BaseBO"/> cannot saved, because the row has already been deleted or modified by an other process.
    /// </summary>
    [Serializable]
    [DocfxBrowsable]
    public class RowVersionInvalidException : FrameworkException
    {
        /// <summary>
        /// Constructor the exception.
        /// </summary>
        /// <param name="caption"></param>
        [DocfxBrowsable]
        public RowVersionInvalidException(string caption) : base(caption) { }

        /// <summary>
        /// Constructor the exception.
        /// </summary>
        /// <param name="caption"></param>
        /// <param name="ex"></param>
        [DocfxBrowsable]
        public RowVersionInvalidException(string caption, Exception ex) : base(caption, ex) { }

    }
}
