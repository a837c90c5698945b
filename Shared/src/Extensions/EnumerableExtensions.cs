using System.Collections.Generic;
using System.Linq;

namespace Shared.Extensions
{
    public static class EnumerableExtensions
    {
        /// <summary>
        /// Joins elements with ", " inside brackets, so [1, 2] prints as "[1, 2]". A null source
        /// prints "#NULL#" rather than throwing, which keeps it usable inside log messages.
        /// </summary>
        public static string ToArrayString<T>(this IEnumerable<T> source)
        {
            return source == null ? "#NULL#" : "[" + string.Join(", ", source) + "]";
        }

        /// <summary>
        /// Equality check of two list.
        /// </summary>
        /// <typeparam name="TValue">List type.</typeparam>
        /// <param name="list">List.</param>
        /// <param name="otherList">Other list/.</param>
        /// <returns>True if list are the same.</returns>
        public static bool ContentEquals<TValue>(this IEnumerable<TValue> list, IEnumerable<TValue> otherList)
        {
            // A null list is treated as empty, so null and an empty list compare equal.
            otherList = otherList ?? new List<TValue>();
            list = list ?? new List<TValue>();
            // Sorting both sides first makes the order irrelevant while duplicates still count, so
            // {1,1,2} differs from {1,2,2}. TValue must be comparable or sorting throws.
            return otherList.OrderBy(value => value).SequenceEqual(list.OrderBy(value => value));
        }

        /// <summary>
        /// Checks equality in two dictionaries, note that it only checks the values by enumeration order.
        /// </summary>
        /// <typeparam name="TKey">Key type.</typeparam>
        /// <typeparam name="TValue">Value type.</typeparam>
        /// <param name="dictionary">Dictionary instance.</param>
        /// <param name="otherDictionary">Other dictionary.</param>
        /// <returns>True if content of dictionaries are same.</returns>
        public static bool ContentEquals<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, IDictionary<TKey, TValue> otherDictionary)
        {
            otherDictionary = otherDictionary ?? new Dictionary<TKey, TValue>();
            dictionary = dictionary ?? new Dictionary<TKey, TValue>();
            // Pairs are sorted by key and then compared by key and value, so insertion order does
            // not matter. A null dictionary counts as empty.
            return otherDictionary.OrderBy(kvp => kvp.Key).SequenceEqual(dictionary.OrderBy(kvp => kvp.Key));
        }
    }
}
