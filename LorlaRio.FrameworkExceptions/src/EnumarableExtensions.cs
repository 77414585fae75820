using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace LorlaRio.FrameworkExceptions
{
    /// <summary>
    /// Contains extension methods for <see cref="IEnumerable{T}"/> interface
    /// </summary>
    [DocfxBrowsable]
    public static class EnumarableExtensions
    {
        /// <summary>
        /// Up to this many sample entries are searched linearly per element; longer samples are
        /// first indexed into a dictionary.
        /// </summary>
        private const int MAX_USE_SAMPLE_COUNT_SEARCH = 10;

        /// <summary>
        /// Divides the enumeration in chunks of a specified size.
        /// </summary>
        [DocfxBrowsable]
        [Description("Splits the enumeration into chunks of the specified size.")]
        public static IEnumerable<IEnumerable<T>> Chunk<T>(this IEnumerable<T> source, int chunkSize)
        {
            // Checked when the first chunk is requested, not at call time, because the method is
            // an iterator.
            if (chunkSize <= 0)
            {
                throw new ArgumentOutOfRangeException("chunkSize", "ChunkSize must be greater than 0");
            }

            // A null source yields no chunks instead of throwing.
            if (source == null)
            {
                yield break;
            }

            // A single enumerator is shared by every chunk, so each chunk is read into a list
            // before it is returned; the enumerator is disposed when the chunks end or are left.
            using (IEnumerator<T> enumerator = source.GetEnumerator())
            {
                while (enumerator.MoveNext())
                {
                    // MoveNext has already placed the first element of the chunk in Current.
                    yield return EnumerateChunk(enumerator, chunkSize).ToList();
                }
            }
        }

        /// <summary>
        /// Yields Current, then advances at most chunk - 1 more times; with 7 items and chunk 3 the
        /// chunks are 3, 3 and 1 long.
        /// </summary>
        internal static IEnumerable<T> EnumerateChunk<T>(IEnumerator<T> e, int chunk)
        {
            yield return e.Current;
            // MoveNext is tested after the bound, so the element that starts the next chunk is not
            // consumed here.
            for (int i = 1; i < chunk && e.MoveNext(); i++)
            {
                yield return e.Current;
            }
        }

        /// <summary>
        /// Returns elements distinct by key by using the specified key selector.
        ///  For elements with the same key the first element will be returned.
        /// The order of the elements remains the same.
        /// </summary>
        [DocfxBrowsable]
        [Description("Returns elements distinct by key by using the specified key selector. " +
            "For elements with the same key the first element will be returned." +
            "The order of the elements remains the same.")]
        public static IEnumerable<TSource> DistinctBy<TSource, TKey>(this IEnumerable<TSource> source, Func<TSource, TKey> keySelector)
        {
            // Checked only when enumeration starts, because this is an iterator. A null
            // keySelector fails at the first element.
            if (source == null)
            {
                throw new ArgumentNullException("source");
            }

            HashSet<TKey> seenKeys = new HashSet<TKey>();
            foreach (TSource element in source)
            {
                // Add returns false for a key already seen, so only the first element per key is
                // kept and the order of first occurrences stays.
                if (seenKeys.Add(keySelector(element)))
                {
                    yield return element;
                }
            }
        }

        /// <summary>
        /// Creates a Dictionary&lt;K,V&gt; from an IEnumerable&lt;T&gt;
        /// according to specified key selector and element selector functions.
        /// And if a key occurs twice then first value is kept and the second is skipped.
        /// </summary>
        [DocfxBrowsable]
        public static Dictionary<TKey, TElement> ToDictionaryChecked<TSource, TKey, TElement>(this IEnumerable<TSource> source, Func<TSource, TKey> keySelector, Func<TSource, TElement> elementSelector, IEqualityComparer<TKey> comparer)
        {
            if (source == null)
            {
                throw new ArgumentNullException("source");
            }

            if (keySelector == null)
            {
                throw new ArgumentNullException("keySelector");
            }

            if (elementSelector == null)
            {
                throw new ArgumentNullException("elementSelector");
            }

            // A null comparer gives the default equality comparer for TKey.
            Dictionary<TKey, TElement> d = new Dictionary<TKey, TElement>(comparer);

            foreach (TSource element in source)
            {
                TKey key = keySelector(element);

                // Unlike ToDictionary, a duplicate key does not throw; the first value stays and
                // elementSelector is not called for later duplicates. A null key still throws.
                if (!d.ContainsKey(key))
                {
                    d.Add(key, elementSelector(element));
                }
            }

            return d;
        }

        /// <summary>
        /// Creates a Dictionary&lt;K,V&gt; from an IEnumerable&lt;T&gt;
        /// according to specified key selector and element selector functions.
        /// And if a key occurs twice then first value is kept and the second is skipped.
        /// </summary>
        [DocfxBrowsable]
        public static Dictionary<TKey, TElement> ToDictionaryChecked<TSource, TKey, TElement>(this IEnumerable<TSource> source, Func<TSource, TKey> keySelector, Func<TSource, TElement> elementSelector)
        {
            return source.ToDictionaryChecked(keySelector, elementSelector, EqualityComparer<TKey>.Default);
        }

        /// <summary>
        /// Sorts the elements of a sequence in order by a sample sequence. If the elements of the sample sequence
        /// don't apply with an element, the element will be sorted to the end of the sequence.
        /// </summary>
        /// <typeparam name="TSource">Type of source sequence tzo bge sorted and the sampe sequence.</typeparam>
        /// <param name="source">The source sequence which should be sorted.</param>
        /// <param name="sample">The sample collection which defines the sorting.</param>
        /// <param name="unkownLast">Are the unkown value queued to the end oder inserted to at the begin? 'true' for end is default.</param>
        /// <returns>Returns an <see cref="IOrderedEnumerable{TSource}" /> whose elements are sorted by a sample sequence.</returns>
        [DocfxBrowsable]
        public static IOrderedEnumerable<TSource> OrderBySample<TSource>(this IEnumerable<TSource> source, IEnumerable<TSource> sample, bool unkownLast = true)
        {
            return source.OrderBySample(sample, null, unkownLast);
        }

        /// <summary>
        /// Sorts the elements of a sequence in order by a sample sequence. If the elements of the sample sequence
        /// don't apply with an element, the element will be sorted to the end of the sequence.
        /// </summary>
        /// <typeparam name="TSource">Type of source sequence tzo bge sorted and the sampe sequence.</typeparam>
        /// <param name="source">The source sequence which should be sorted.</param>
        /// <param name="sample">The sample collection which defines the sorting.</param>
        /// <param name="comparer">An <see cref="IEqualityComparer{T}" /> to compare values.</param>
        /// <param name="unkownLast">Are the unkown value queued to the end oder inserted to at the begin? 'true' for end is default.</param>
        /// <returns>Returns an <see cref="IOrderedEnumerable{TSource}" /> whose elements are sorted by a sample sequence.</returns>
        [DocfxBrowsable]
        public static IOrderedEnumerable<TSource> OrderBySample<TSource>(this IEnumerable<TSource> source, IEnumerable<TSource> sample, IEqualityComparer<TSource> comparer, bool unkownLast = true)
        {
            if (source == null)
            {
                throw new ArgumentNullException("source");
            }

            // The two-argument overload passes null here, which falls back to default equality.
            var localComparer = comparer ?? EqualityComparer<TSource>.Default;

            // Materialised once so the sample is enumerated a single time, not once per compared
            // element.
            List<TSource> sampleArray = sample?.ToList();

            if (sampleArray == null || sampleArray.Count == 0)
            {
                // A constant key keeps the source order, since OrderBy is stable, and still
                // returns an IOrderedEnumerable for ThenBy.
                return source.OrderBy(k => 1);
            }

            // For a small sample a linear scan is used; the first matching index wins, matching
            // the first-wins dictionary below.
            if (sampleArray.Count <= MAX_USE_SAMPLE_COUNT_SEARCH)
            {
                return source.OrderBy(item =>
                {
                    for (int i = 0; i < sampleArray.Count; i++)
                    {
                        if (localComparer.Equals(sampleArray[i], item))
                        {
                            return i;
                        }
                    }
                    // Unknown elements all share one key, so they keep their source order among
                    // each other, either after or before every known one.
                    return unkownLast ? int.MaxValue : int.MinValue;
                });
            }

            // Counts every sample entry, duplicates included, so an index can be larger than the
            // number of distinct keys. The ordering stays the same.
            int cnt = 0;

            // elementSelector runs only for a new key, so a repeated sample value keeps the
            // position of its first occurrence.
            var dict = sampleArray.Where(item => item != null).ToDictionaryChecked(item => item, item => cnt++, localComparer);

            // Dictionary keys cannot be null, so a null element is sorted as unknown.
            return source.OrderBy(item => item != null && dict.TryGetValue(item, out var res) ? res : (unkownLast ? int.MaxValue : int.MinValue));
        }

        /// <summary>
        /// Sorts the elements of a sequence in order by a sample sequence. If the key selected from element of the sample sequence
        /// doesn't apply with an element, the element will be sorted to the end of the sequence.
        /// </summary>
        /// <typeparam name="TSource">Type of source sequence tzo bge sorted.</typeparam>
        /// <typeparam name="TKey">Type of the key for sort.</typeparam>
        /// <param name="source">The source sequence which should be sorted.</param>
        /// <param name="keySelector">The selecor to select the key from an element of the source for the sort.</param>
        /// <param name="sample">The sample collection which defines the sorting.</param>
        /// <param name="unkownLast">Are the unkown value queued to the end oder inserted to at the begin? 'true' for end is default.</param>
        /// <returns>Returns an <see cref="IOrderedEnumerable{TSource}" /> whose elements are sorted by a sample sequence.</returns>
        [DocfxBrowsable]
        public static IOrderedEnumerable<TSource> OrderBySample<TSource, TKey>(this IEnumerable<TSource> source, Func<TSource, TKey> keySelector, IEnumerable<TKey> sample, bool unkownLast = true)
        {
            return source.OrderBySample(keySelector, sample, null, unkownLast);
        }

        /// <summary>
        /// Sorts the elements of a sequence in order by a sample sequence. If the key selected from element of the sample sequence
        /// doesn't apply with an element, the element will be sorted to the end of the sequence.
        /// </summary>
        /// <typeparam name="TSource">Type of source sequence tzo bge sorted.</typeparam>
        /// <typeparam name="TKey">Type of the key for sort.</typeparam>
        /// <param name="source">The source sequence which should be sorted.</param>
        /// <param name="keySelector">The selecor to select the key from an element of the source for the sort.</param>
        /// <param name="sample">The sample collection which defines the sorting.</param>
        /// <param name="comparer">An <see cref="IEqualityComparer{T}" /> to compare values.</param>
        /// <param name="unkownLast">Are the unkown value queued to the end oder inserted to at the begin? 'true' for end is default.</param>
        /// <returns>Returns an <see cref="IOrderedEnumerable{TSource}" /> whose elements are sorted by a sample sequence.</returns>
        [DocfxBrowsable]
        public static IOrderedEnumerable<TSource> OrderBySample<TSource, TKey>(this IEnumerable<TSource> source, Func<TSource, TKey> keySelector, IEnumerable<TKey> sample, IEqualityComparer<TKey> comparer, bool unkownLast = true)
        {
            if (source == null)
            {
                throw new ArgumentNullException("source");
            }
            if (keySelector == null)
            {
                throw new ArgumentNullException("keySelector");
            }

            var localComparer = comparer ?? EqualityComparer<TKey>.Default;

            List<TKey> sampleArray = sample?.ToList();

            if (sampleArray == null || sampleArray.Count == 0)
            {
                return source.OrderBy(k => 1);
            }

            if (sampleArray.Count <= MAX_USE_SAMPLE_COUNT_SEARCH)
            {
                return source.OrderBy(item =>
                {
                    // The key is computed once per element, because OrderBy evaluates its key
                    // selector once per element.
                    var itemKey = keySelector(item);
                    for (int i = 0; i < sampleArray.Count; i++)
                    {
                        if (localComparer.Equals(sampleArray[i], itemKey))
                        {
                            return i;
                        }
                    }
                    return unkownLast ? int.MaxValue : int.MinValue;
                });
            }
            
            int cnt = 0;
            
            // Same first-occurrence indexing as the non-keyed overload; a null selected key is
            // sorted as unknown.
            var dict = sampleArray.Where(item => item != null).ToDictionaryChecked(item => item, item => cnt++, localComparer);
            
            return source.OrderBy(item =>
            {
                var itemKey = keySelector(item);
                if (itemKey != null && dict.TryGetValue(itemKey, out var res))
                {
                    return res;
                }
                return unkownLast ? int.MaxValue : int.MinValue;
            });
        }
    }
}
