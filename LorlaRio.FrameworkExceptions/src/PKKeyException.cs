using System;

namespace LorlaRio.FrameworkExceptions
{
    /// <summary>
    /// Thrown when a primary key is tried to be changed.
    /// </summary>
    [Serializable]
    public class PKKeyException : FrameworkException
    {
        /// <summary>
        /// Создает объект ...
        /// </summary>
        /// <param name="message">Getter für Meldung</param>
        /// <param name="exc">Die AusnahmeObjekt.</param>
        public PKKeyException(string message, Exception exc) : base(message, exc)
        {
            // reset the possibly faked property
            if (exc is PKKeyException pkk)
            {
                // The property name and component of an inner PKKeyException are copied, so
                // wrapping it keeps them.
                Component = pkk.Component;
                PropertyName = pkk.PropertyName;
            }
        }

        /// <summary>
        /// Создает объект ...
        /// </summary>
        /// <param name="propertyName">Имя  свойства</param>
        /// <param name="comp">Компонент</param>
        public PKKeyException(string propertyName, object comp) : base($"Property {propertyName} is mapped with a primary key database column and mustn't be changed!")
        {
            // Both values are set only here and in the wrapping constructor; the caption-only
            // constructor leaves them null.
            this.PropertyName = propertyName;
            this.Component = comp;
        }

        /// <summary>
        /// Создает новый экземпляр ...
        /// </summary>
        /// <param name="caption"> Заголовок ,</param>
        public PKKeyException(string caption) : base(caption) { }

        /// <summary>
        /// Имя свойства
        /// </summary>
        public string PropertyName { get; private set; }

        /// <summary>
        /// Компонент
        /// </summary>
        public object Component { get; private set; }
    }
}
