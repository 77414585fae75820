using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace ALRATO.Shared {
	public static class EnumerableExtensions {
		public static HashSet<TSource> FSToHashSet<TSource>(this IEnumerable<TSource> source) {
			return FSToHashSet(source, null);
		}

		public static HashSet<TSource> FSToHashSet<TSource>(this IEnumerable<TSource> source, IEqualityComparer<TSource> comparer) {
			if(source == null) {
				throw new ArgumentNullException(nameof(source));
			}

			return new HashSet<TSource>(source, comparer);
		}

		/// <summary>
		/// Converts an enumeration into a dictionary. 
		/// For elements with the same key the first element will be returned.
		/// </summary>
		[DocfxBrowsable]
		public static Dictionary<TKey, TElement> ToDictionaryChecked<TSource, TKey, TElement> (this IEnumerable<TSource> source, Func<TSource, TKey> keySelector, Func<TSource, TElement> elementSelector, IEqualityComparer<TKey> comparer) {
			if (source == null) {
				throw new ArgumentNullException(nameof(source));
			}

			if (keySelector == null) {
				throw new ArgumentNullException(nameof(keySelector));
			}

			if (elementSelector == null) {
				throw new ArgumentNullException(nameof(elementSelector));
			}

			Dictionary<TKey, TElement> dict = new Dictionary<TKey, TElement>(comparer);
			foreach (TSource item in source) {
				TKey key = keySelector(item);
				if (!dict.ContainsKey(key)) {
					dict.Add(key, elementSelector(item));
				}
			}

			return dict;
		}

		/// <summary>
		/// Converts an enumeration into a dictionary. 
		/// For elements with the same key the first element will be returned.
		/// </summary>
		[DocfxBrowsable]
		public static Dictionary<TKey, TElement> ToDictionaryChecked<TSource, TKey, TElement> (this IEnumerable<TSource> source, Func<TSource, TKey> keySelector, Func<TSource, TElement> elementSelector) {
			return ToDictionaryChecked(source, keySelector, elementSelector, EqualityComparer<TKey>.Default);
		}

		/// <summary>
		/// Sorts the elements of a sequence in ascending order according to the order of items in a sample. 
		/// </summary>
		[DocfxBrowsable]
		public static IOrderedEnumerable<TSource> OrderBySample<TSource>(this IEnumerable<TSource> source, IEnumerable<TSource> sample, bool unkownLast = true) {
			return OrderBySample(source, sample, null, unkownLast);
		}

		/// <summary>
		/// Sorts the elements of a sequence in ascending order according to the order of items in a sample. 
		/// </summary>
		[DocfxBrowsable]
		public static IOrderedEnumerable<TSource> OrderBySample<TSource>(this IEnumerable<TSource> source, IEnumerable<TSource> sample, IEqualityComparer<TSource> comparer, bool unkownLast = true) {
			if (source == null) {
				throw new ArgumentNullException(nameof(source));
			}

			IEqualityComparer<TSource> localComparer = comparer ?? EqualityComparer<TSource>.Default;
			List<TSource> sampleArray = sample?.ToList();
			if(sampleArray == null || sampleArray.Count == 0) {
				return source.OrderBy(k => 1);//Same order
			}

			if (sampleArray.Count <= 10) {
				return source.OrderBy((item) => {
					for (int i = 0; i < sampleArray.Count; i++) {
						if (localComparer.Equals(sampleArray[i],item)) {
							return i;
						}
					}

					return unkownLast ? int.MaxValue : int.MinValue;
				});
			}
			else {
				int i = 0;
				Dictionary<TSource, int> dict = sampleArray.Where((item) => item != null).ToDictionaryChecked((item) => item, (item) => i++, localComparer);
				return source.OrderBy ((item) => { 
					return item != null && dict.TryGetValue(item, out int j) ? j : (unkownLast ? int.MaxValue : int.MinValue); 
				});
			}
		}

		/// <summary>
		/// Sorts the elements of a sequence in ascending order according to the order of the keys of a sample. 
		/// </summary>
		[DocfxBrowsable]
		public static IOrderedEnumerable<TSource> OrderBySample<TSource, TKey>(this IEnumerable<TSource> source, Func<TSource, TKey> keySelector, IEnumerable<TKey> sample, bool unkownLast = true) {
			return OrderBySample(source, keySelector, sample, null, unkownLast);
		}

		/// <summary>
		/// Sorts the elements of a sequence in ascending order according to the order of the keys of a sample. 
		/// </summary>
		[DocfxBrowsable]
		public static IOrderedEnumerable<TSource> OrderBySample<TSource, TKey>(this IEnumerable<TSource> source, Func<TSource, TKey> keySelector, IEnumerable<TKey> sample, IEqualityComparer<TKey> comparer, bool unkownLast = true) {
			if (source == null) {
				throw new ArgumentNullException(nameof(source));
			}

			if (keySelector == null) {
				throw new ArgumentNullException(nameof(keySelector));
			}

			IEqualityComparer<TKey> localComparer = comparer ?? EqualityComparer<TKey>.Default;
			List<TKey> sampleArray = sample?.ToList();
			if (sampleArray == null || sampleArray.Count == 0) {
				return source.OrderBy(k => 1);//Same order
			}

			if (sampleArray.Count <= 10) {
				return source.OrderBy((item) => {
					TKey key = keySelector(item);
					for (int i = 0; i < sampleArray.Count; i++) {
						if (localComparer.Equals(sampleArray[i], key)) {
							return i;
						}
					}

					return unkownLast ? int.MaxValue : int.MinValue;
				});
			}
			else {
				int i = 0;
				Dictionary<TKey, int> dict = sampleArray.Where((item) => item != null).ToDictionaryChecked((item) => item, (item) => i++, localComparer);
				return source.OrderBy((item) => {
					TKey key = keySelector(item);
					return key != null && dict.TryGetValue(key, out int j) ? j : (unkownLast ? int.MaxValue : int.MinValue);
				});
			}
		}

		/// <summary>
		/// Returns elements distinct by key by using the specified key selector. 
		/// For elements with the same key the first element will be returned. 
		/// The order of the elements remains the same.
		/// </summary>
		[DocfxBrowsable]
		[Description("Returns elements distinct by key by using the specified key selector. For elements with the same key the first element will be returned.The order of the elements remains the same.")]
		public static IEnumerable<TSource> DistinctBy<TSource, TKey>(this IEnumerable<TSource> source, Func<TSource,TKey> keySelector) {
			if (source == null) {
				throw new ArgumentNullException(nameof(source));
			}

			HashSet<TKey> seenKeys = new HashSet<TKey>();
			foreach (TSource element in source) {
				if (seenKeys.Add(keySelector(element))) {
					yield return element;
				}
			}
		}

		/// <summary>
		/// Splits the enumeration into chunks of the specified size.
		/// </summary>
		[DocfxBrowsable]
		[Description("Splits the enumeration into chunks of the specified size.")]
		public static IEnumerable<IEnumerable<T>> Chunk<T>(this IEnumerable<T> source, int chunkSize) {
			if (chunkSize <= 0) {
				throw new ArgumentOutOfRangeException(nameof(chunkSize), "ChunkSize must be greater than 0");
			}

			if (source == null) {
				yield break;
			}

			using (IEnumerator<T> e = source.GetEnumerator()) {
				while (e.MoveNext()) {
					yield return GetChunk(e, chunkSize).ToList();
				}
			}
		}

		internal static IEnumerable<T> GetChunk<T>(IEnumerator<T> e, int chunk) {
			yield return e.Current;

			for (int i = 1; i < chunk && e.MoveNext(); i++) {
				yield return e.Current;
			}
		}
	}
}
