using System;
using System.Runtime.Serialization;

namespace LorlaRio.FrameworkExceptions
{
    /// <summary>
    /// This exception is thrown when a close request is sent and a token is regestered
    /// for displaying a special close message.
    /// </summary>
    [Serializable]
    public class FrameworkCloseApplicationException : ApplicationException
    {
        /// <summary>
        /// Token, message flag and restart flag are all serialized below; a new field must also be
        /// added to both serialization members.
        /// </summary>
        private string token;
        private bool isMessageSet;
        private bool restart;

        /// <summary>
        /// The token-only constructor runs first and sets the default message, so IsMessageSet
        /// stays false.
        /// </summary>
        public FrameworkCloseApplicationException(string token, bool restart)
            : this(token)
        {
            this.restart = restart;
        }

        /// <summary>
        /// Used whenever no message is passed, and then IsMessageSet is false, so callers can tell
        /// this text apart from a message meant for the user.
        /// </summary>
        private static readonly string DefaultMessage = "Application was requested to close without showing a message.";

        /// <summary>
        /// Initializes a new instance of the <see cref="FrameworkCloseApplicationException"/> 
        /// class with its message 
        /// set to a default message, the specified token and this exception instance is a root exception.
        /// </summary>
        /// <param name="token">The token which should be passed by the AppCloseApplicationSerivice's
        /// close method.</param>
        public FrameworkCloseApplicationException(string token) :
            base(DefaultMessage)
        {
            this.token = token;
            // False means Message holds only the default text and should not be shown as the close
            // reason.
            isMessageSet = false;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="FrameworkCloseApplicationException"/> 
        /// class with its message 
        /// set to a default message, the specified token and the specified inner exception.
        /// </summary>
        /// <param name="token">The token which should be passed by the AppCloseApplicationSerivice's
        /// close method.</param>
        /// <param name="inner">An exception which is the reason of closing the application.</param>
        public FrameworkCloseApplicationException(string token, Exception inner) :
            base(DefaultMessage, inner)
        {
            this.token = token;
            isMessageSet = false;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="FrameworkCloseApplicationException"/>
        /// class with its message 
        /// set to the specified message, a specified token and this exception instance is a root exception.
        /// </summary>
        /// <param name="token">The token which should be passed by the AppCloseApplicationSerivice's
        /// close method.</param>
        /// <param name="message">The message text which will be shown to the user.</param>
        public FrameworkCloseApplicationException(string token, string message) :
            base(message)
        {
            this.token = token;
            // True even when the given message is null or empty; the flag records only which
            // constructor was used.
            isMessageSet = true;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="FrameworkCloseApplicationException"/> 
        /// class with its message 
        /// set to the specified message, the specified token and the specified inner exception.
        /// </summary>
        /// <param name="token">The token which should be passed by the AppCloseApplicationSerivice's
        /// close method.</param>
        /// <param name="message">The message text which will be shown to the user.</param>
        /// <param name="inner">An exception which is the reason of closing the application.</param>
        public FrameworkCloseApplicationException(string token, string message, Exception inner) :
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
        /// Gets a value indicating whether this exception has been created by a restart close request.
        /// </summary>
        public bool Restart
        {
            get { return restart; }
        }
        /// <summary>
        /// Initializes a new instance of the <see cref="FrameworkCloseApplicationException"/> class with
        /// serialized data.
        /// </summary>
        /// <param name="info">The <see cref="System.Runtime.Serialization.SerializationInfo" />
        /// that holds the serialized object data about the exception being thrown.</param>
        /// <param name="context">The <see cref="System.Runtime.Serialization.StreamingContext" />
        /// that contains contextual information about the source or destination.</param>
        public FrameworkCloseApplicationException(
            SerializationInfo info,
            StreamingContext context)
            : base(info, context)
        {
            // The key names must match GetObjectData; a missing key throws during deserialization.
            token = info.GetString("token");
            isMessageSet = info.GetBoolean("isMessageSet");
            restart = info.GetBoolean("restart");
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
            // The flag is stored as a bool, which the constructor reads back with GetBoolean.
            info.AddValue("restart", restart);
        }
    }
}
