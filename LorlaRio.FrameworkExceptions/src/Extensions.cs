using System;
using System.ComponentModel;
using System.Linq;

namespace LorlaRio.FrameworkExceptions
{
    /// <summary>
    /// Contains extension methods for frequently-used .NET questions.
    /// </summary>
    public static class Extensions
    {
        /// <summary>
        /// Does this event (ususally after calling base.OnPropertyChanged) fit the given property?
        /// </summary>
        [DocfxBrowsable]
        public static bool IsProperty(this PropertyChangedEventArgs args, string propertyName)
        {
            // special case: null / empty are all properties
            return (String.IsNullOrEmpty(args?.PropertyName) || args.PropertyName == propertyName);
        }

        /// <summary>
        /// Does this event (ususally after calling base.OnPropertyChanged) fit any of the given properties?
        /// </summary>
        [DocfxBrowsable]
        public static bool IsProperty(this PropertyChangedEventArgs args, params string[] propertyNames)
        {
            // special case: null / empty are all properties
            if (String.IsNullOrEmpty(args?.PropertyName) || propertyNames == null || propertyNames.Length == 0)
            {
                // An empty list matches every property, the same as a null or empty name in the
                // event.
                return true;
            }

            // Comparison is ordinal and case-sensitive, so "Name" does not match "name".
            return propertyNames.Contains(args.PropertyName);
        }
    }
}
