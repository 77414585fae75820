using System.Collections;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace ALRATO.Shared
{
    /// <summary>
    /// Comparison by references instead of usual value comparison.
    /// </summary>
    public sealed class ReferenceEqualityComparer : IEqualityComparer<object>, IEqualityComparer
    {
        /// <summary>
        /// Singleton instance.
        /// </summary>
        public static readonly ReferenceEqualityComparer Instance = new ReferenceEqualityComparer();
        /// <summary>
        /// Private, so Instance is the only instance.
        /// </summary>
        private ReferenceEqualityComparer() { } 

        /// <summary>
        /// Compares <paramref name="x"/> and <paramref name="y"/> by references.
        /// </summary>
        /// <param name="x"></param>
        /// <param name="y"></param>
        /// <returns></returns>
        public new bool Equals(object x, object y)
        {
            // Both operands are typed object, so == compares references even when the runtime type
            // overloads == or Equals.
            return x == y;
        }

        /// <summary>
        /// Gets the reference hash code of <paramref name="obj"/>.
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public int GetHashCode(object obj)
        {
            // Ignores any overridden GetHashCode, matching the reference test in Equals. null
            // gives 0.
            return RuntimeHelpers.GetHashCode(obj);
        }
    }
}
