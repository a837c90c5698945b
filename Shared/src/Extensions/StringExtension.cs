using System;
using System.Collections.Generic;

namespace Shared.Extensions
{
    /// <summary>
    /// Extension that provides useful string functionality.
    /// </summary>
    public static class StringExtension
    {
        /// <summary>
        /// Wraps a single string in a one-element list. A null string gives an empty list rather
        /// than a list holding null.
        /// </summary>
        public static List<string> ToArray(this string source)
        {
            if (source != null)
            {
                var list = new List<string>();
                list.Add(source);
                return list;
            }

            return new List<string>();
        }

        /// <summary>
        /// Calculates a stable hashcode for the given string, hashstring useful when for example relying on quick disk-based lookups for 
        /// filepaths (eg. in a caching situation) and when filepaths are potentially very long (paths > 255 chars)
        /// 
        /// Please note that this algorithm is not suited for collision resistant situations but it performs decently well for 
        /// filepaths with same roots which have been run through a normalizer.
        /// </summary>
        /// <param name="str">String from which to calculate stable hash</param>
        /// <returns>Stable hashcode</returns>
        public static int GetStableHashCode(this string str)
        {
            // Two hashes run side by side, one over even indexes and one over odd ones. Each step
            // computes hash*33 XOR char, with both seeded at 5381.
            int hash1 = 5381;
            int hash2 = hash1;

            // The loop stops at the end of the string or at the first '\0', so nothing after an
            // embedded NUL affects the hash.
            for (var i = 0; i < str.Length && str[i] != '\0'; i += 2)
            {
                hash1 = ((hash1 << 5) + hash1) ^ str[i];
                
                // This guards odd lengths and a NUL in the odd position, so hash2 never reads past
                // the end. For "a", only hash1 changes.
                if (i == str.Length - 1 || str[i + 1] == '\0')
                    break;

                hash2 = ((hash2 << 5) + hash2) ^ str[i + 1];
            }

            // Arithmetic is unchecked and wraps on overflow. The result depends only on the
            // characters, never on the process, unlike string.GetHashCode.
            return hash1 + (hash2 * 1566083941);
        }
    }
}
