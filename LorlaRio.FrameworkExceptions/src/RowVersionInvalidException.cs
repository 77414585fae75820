using System;

namespace LorlaRio.FrameworkExceptions
{
    /// <summary>
    /// Thrown when a RowVersion/Timestamp check returns "invalid", eg. when the timestamp
    /// check is used for optimistic concurrency and another data consumer has updated the data.
    /// </summary>
    [Serializable]
    [DocfxBrowsable]
    public class RowVersionInvalidException : FrameworkException
    {
        /// <summary>
        /// Создает новый экземпляр - ссылается на базовый конструктор
        /// </summary>
        /// <param name="caption">Принимает как параметр сведения об ошибке</param>
        [DocfxBrowsable]
        public RowVersionInvalidException(string caption) : base(caption) { }

        /// <summary>
        /// Создает новый экземпляр - ссылается на базовый конструктор
        /// </summary>
        /// <param name="caption">Принимает как параметр сведения об ошибке</param>
        /// <param name="ex">Принимает как параметр внутреннее исключение</param>
        [DocfxBrowsable]
        public RowVersionInvalidException(string caption, Exception ex) : base(caption, ex) { }
    }
}
