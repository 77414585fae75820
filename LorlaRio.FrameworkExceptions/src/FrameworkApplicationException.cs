using System;
using System.Runtime.Serialization;
using LorlaRio.FrameworkExceptions.MultiLanguage;

namespace LorlaRio.FrameworkExceptions
{
    /// <summary>
    /// Thrown when a non-fatal application error occurs.
    /// </summary>
    [Serializable]
    [DocfxBrowsable]
    public class FrameworkApplicationException : ApplicationException
    {
        /// <summary>
        /// Create a new Exception
        /// </summary>
        /// <param name="msg">Error message</param>
        [DocfxBrowsable]
        public FrameworkApplicationException(string msg) : this(msg, 0, null)
        {
        }

        /// <summary>
        /// Create a new Exception with a severity set
        /// </summary>
        /// <param name="msg">Error message</param>
        /// <param name="severity">Severity of the error</param>
        [DocfxBrowsable]
        public FrameworkApplicationException(string msg, int severity) : this(msg, severity, null)
        {
        }

        /// <summary>
        /// Create a new Exception
        /// </summary>
        /// <param name="msg">Error message</param>
        /// <param name="innerEx">Exception causing this new exception to be thrown</param>
        [DocfxBrowsable]
        public FrameworkApplicationException(string msg, Exception innerEx) : this(msg, 0, innerEx)
        {
        }

        /// <summary>
        /// Create a new Exception
        /// </summary>
        /// <param name="msg">Error message</param>
        /// <param name="severity">Severity of the error</param>
        /// <param name="innerEx">Exception causing this new exception to be thrown</param>
        [DocfxBrowsable]
        public FrameworkApplicationException(string msg, int severity, Exception innerEx) : base(msg, innerEx)
        {
            // there is no explicit severity, maybe there is one in the inner exception?
            if (severity == 0 && innerEx is FrameworkApplicationException innerFrameworkEx)
            {
                // A zero severity means "not given", so the inner framework exception's severity
                // is taken over. An explicit severity always wins.
                Severity = innerFrameworkEx.Severity;
            }
            else
            {
                Severity = severity;
            }
        }

        /// <summary>
        /// Create a new Exception
        /// </summary>
        /// <param name="mlkeyText">Multi-Language Key/Message</param>
        [DocfxBrowsable]
        public FrameworkApplicationException(MLKeyText mlkeyText) : this(mlkeyText, 0, null)
        {
        }

        /// <summary>
        /// Create a new Exception with a severity set
        /// </summary>
        /// <param name="mlkeyText">Multi-Language Key/Message</param>
        /// <param name="severity">Severity of the error</param>
        [DocfxBrowsable]
        public FrameworkApplicationException(MLKeyText mlkeyText, int severity) : this(mlkeyText, severity, null)
        {
        }

        /// <summary>
        /// Create a new Exception
        /// </summary>
        /// <param name="mlkeyText">Multi-Language Key/Message</param>
        /// <param name="innerEx">Exception causing this new exception to be thrown</param>
        [DocfxBrowsable]
        public FrameworkApplicationException(MLKeyText mlkeyText, Exception innerEx) : this(mlkeyText, 0, innerEx)
        {
        }

        /// <summary>
        /// Create a new Exception
        /// </summary>
        /// <param name="mlkeyText">Multi-Language Key/Message</param>
        /// <param name="severity">Severity of the error</param>
        /// <param name="innerEx">Exception causing this new exception to be thrown</param>
        [DocfxBrowsable]
        public FrameworkApplicationException(MLKeyText mlkeyText, int severity, Exception innerEx) : this(mlkeyText?.Text, severity, innerEx)
        {
            // A null mlkeyText gives a null message, so the base message text, and a null MLKey.
            MLKey = mlkeyText?.Key;
        }

        /// <summary>
        /// Severity of the error
        /// </summary>
        [DocfxBrowsable]
        public int Severity { get; }

        /// <summary>
        /// Multi-Lancguage Key
        /// </summary>
        [DocfxBrowsable]
        public MLKey MLKey { get; }

        #region Serialization events
        /// <summary>
        /// Create a new Exception from serialized data
        /// </summary>
        /// <param name="info">Serialization environment data</param>
        /// <param name="context">Stream containing serialized data for this Exception</param>
        public FrameworkApplicationException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            // MLKey is not part of the serialized data and is null after deserialization.
            Severity = info.GetInt32("severity");
        }

        /// <summary>
        /// Serialize exception
        /// </summary>
        /// <param name="info">Serialization environment data</param>
        /// <param name="context">Stream for serialized data</param>
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            // The key "severity" must match the deserialization constructor.
            info.AddValue("severity", Severity);
        }
        #endregion
    }
}
