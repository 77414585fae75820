using System;

namespace LorlaRio.FrameworkExceptions
{
    /// <summary>
    /// Thrown when a property isn't found e.g. by using Cyclops.Core's property accessor.
    /// </summary>
    [Serializable]
    [DocfxBrowsable]
    public class PropertyNotFoundException : FrameworkException
    {
        /// <summary>
        /// Создает новый экземпляр - ссылается на базовый конструктор
        /// </summary>
        /// <param name="info">Принимает как параметр сведения об ошибке.</param>
        [DocfxBrowsable]
        public PropertyNotFoundException(string info) : base(info) { }

        /// <summary>
        /// Создает новый экземпляр - ссылается на базовый конструктор
        /// </summary>
        /// <param name="info">Принимает как параметр сведения об ошибке</param>
        /// <param name="ex">Принимает как параметр внутреннее исключение</param>
        [DocfxBrowsable]
        public PropertyNotFoundException(string info, Exception ex) : base(info, ex) { }
    }
}
