using System;

namespace ALRATO.Shared
{
    /// <summary>
    /// Throw this exception when a <see cref="PKKeyAttribute"/>-property is tried to change.
    /// </summary>
    [Serializable]
    public class PKKeyException : FrameworkException
    {
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="message"></param>
        /// <param name="exc"></param>
        public PKKeyException(string message, Exception exc)
            : base(message, exc)
        {
            // Wrapping another PKKeyException keeps its PropertyName and Component, so the details
            // survive rethrowing. Any other inner exception leaves both null.
            PKKeyException p = exc as PKKeyException;
            if (null != p)
            {
                Component = p.Component;
                PropertyName = p.PropertyName;
            }
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="propertyName"></param>
        /// <param name="comp"></param>
        public PKKeyException(string propertyName, object comp)
            : base(string.Concat(@"Property ", propertyName, @" is mapped with a primary key database column and mustn't be changed!"))
        {
            // The message is built from propertyName. comp is stored unchanged in Component, and
            // the caption-only constructor leaves both properties null.
            PropertyName = propertyName;
            Component = comp;
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="caption"></param>
        public PKKeyException(string caption) : base(caption)
        {
        }

        /// <summary>
        /// Gets the property name.
        /// </summary>
        public string PropertyName { get; private set; }

        /// <summary>
        /// Gets the comp.
        /// </summary>
        public object Component { get; private set; }
    }
}
