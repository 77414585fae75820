using System;
using System.Runtime.Serialization;

namespace LorlaRio.FrameworkExceptions
{
    /// <summary>
    /// This exception is thrown when a close request is sent and a token is regestered
    /// for displaying a special close message.
    /// </summary>
    [Serializable]
    public class FrameworkCloseRequestApplicationException : ApplicationException
    {
        /// <summary>
        /// Same layout as the close exception, but with a close mode instead of a restart flag.
        /// </summary>
        private string token;
        private bool isMessageSet;
        private FrameworkCloseMode closeMode;

        /// <summary>
        /// The token-only constructor sets the default message, so IsMessageSet is false. The other
        /// constructors leave closeMode at its default value.
        /// </summary>
        public FrameworkCloseRequestApplicationException(string token, FrameworkCloseMode closeMode)
            : this(token)
        {
            this.closeMode = closeMode;
        }


        /// <summary>
        /// Differs from the close exception's default text; IsMessageSet is false whenever this
        /// text is used.
        /// </summary>
        private static readonly string DefaultMessage = "Application was requested to close and show a message";

        /// <summary>
        /// Initializes a new instance of the <see cref="FrameworkCloseRequestApplicationException"/> 
        /// class with its message 
        /// set to a default message, the specified token and this exception instance is a root exception.
        /// </summary>
        /// <param name="token">The token which should be passed by the AppCloseApplicationSerivice's
        /// close method.</param>
        public FrameworkCloseRequestApplicationException(string token) :
            base(DefaultMessage)
        {
            this.token = token;
            isMessageSet = false;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="FrameworkCloseRequestApplicationException"/> 
        /// class with its message 
        /// set to a default message, the specified token and the specified inner exception.
        /// </summary>
        /// <param name="token">The token which should be passed by the AppCloseApplicationSerivice's
        /// close method.</param>
        /// <param name="inner">An exception which is the reason of closing the application.</param>
        public FrameworkCloseRequestApplicationException(string token, Exception inner) :
            base(DefaultMessage, inner)
        {
            this.token = token;
            isMessageSet = false;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="FrameworkCloseRequestApplicationException"/>
        /// class with its message 
        /// set to the specified message, a specified token and this exception instance is a root exception.
        /// </summary>
        /// <param name="token">The token which should be passed by the AppCloseApplicationSerivice's
        /// close method.</param>
        /// <param name="message">The message text which will be shown to the user.</param>
        public FrameworkCloseRequestApplicationException(string token, string message) :
            base(message)
        {
            this.token = token;
            // True whenever a message argument was passed, whatever its content.
            isMessageSet = true;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="FrameworkCloseRequestApplicationException"/> 
        /// class with its message 
        /// set to the specified message, the specified token and the specified inner exception.
        /// </summary>
        /// <param name="token">The token which should be passed by the AppCloseApplicationSerivice's
        /// close method.</param>
        /// <param name="message">The message text which will be shown to the user.</param>
        /// <param name="inner">An exception which is the reason of closing the application.</param>
        public FrameworkCloseRequestApplicationException(string token, string message, Exception inner) :
            base(message, inner)
        {
            this.token = token;
            isMessageSet = true;
        }

        /// <summary>
        /// Gets the Token.
        /// </summary>
        public string Token
        {
            get { return token; }
        }

        /// <summary>
        /// Gets a value indicating whether message is set.
        /// </summary>
        public bool IsMessageSet
        {
            get { return isMessageSet; }
        }

        /// <summary>
        /// Gets the close mode.
        /// </summary>
        public FrameworkCloseMode CloseMode
        {
            get { return closeMode; }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="FrameworkCloseRequestApplicationException"/> class with
        /// serialized data.
        /// </summary>
        /// <param name="info">The <see cref="System.Runtime.Serialization.SerializationInfo" />
        /// that holds the serialized object data about the exception being thrown.</param>
        /// <param name="context">The <see cref="System.Runtime.Serialization.StreamingContext" />
        /// that contains contextual information about the source or destination.</param>
        public FrameworkCloseRequestApplicationException(
            SerializationInfo info,
            StreamingContext context)
            : base(info, context)
        {
            token = info.GetString("token");
            isMessageSet = info.GetBoolean("isMessageSet");
            // Read back as Int32, so the enum's underlying type must stay convertible to int.
            closeMode = (FrameworkCloseMode)info.GetInt32("closeMode");
        }

        /// <summary>
        /// Sets the <see cref="SerializationInfo" /> with information about the exception.
        /// </summary>
        /// <param name="info">The <see cref="System.Runtime.Serialization.SerializationInfo" /> that
        /// holds the serialized object data about the exception being thrown.</param>
        /// <param name="context">The <see cref="System.Runtime.Serialization.StreamingContext" />
        /// that contains contextual information about the source or destination.</param>
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            info.AddValue("token", token);
            info.AddValue("isMessageSet", isMessageSet);
            // Stored as the enum value; GetInt32 in the constructor converts it back.
            info.AddValue("closeMode", closeMode);
        }
    }
}
