/*
 * Splits a distinguished name into key/value pairs in one left-to-right scan, and GetCns keeps the
 * values whose key is exactly "CN".
 */
using System.Collections.Generic;
using System.Linq;

namespace Shared.Utility
{
    public static class DistinguishedNameParsing
    {
        public static List<string> GetCns(string dn)
        {
            var parsedValues = ParseDistinguishedName(dn);

            // Keys are not trimmed, so a pair written after ", " has a leading space and is not
            // matched as "CN".
            return parsedValues
                .Where(pair => pair.Key == "CN")
                .Select(pair => pair.Value)
                .ToList();
        }

        public static List<KeyValuePair<string, string>> ParseDistinguishedName(string input)
        {
            if (string.IsNullOrEmpty(input))
            {
                return new List<KeyValuePair<string, string>>();
            }

            int i = 0;

            string s = "";

            int num = 0;

            var ret = new List<KeyValuePair<string, string>>();

            while (i < input.Length)
            {
                char c = input[i++];

                if (c == '\\')
                {
                    // A backslash skips the next character, so an escaped '=' or ',' does not
                    // split; the backslash stays in the output text.
                    i++;
                }
                else
                {
                    if (c == '=')
                    {
                        // Trace for "CN=a,OU=b": at '=' i is 3, so length is 3-0-1=2 and the key
                        // is "CN"; at ',' i is 5, so the value is input.Substring(3, 1) = "a".
                        int length = i - num - 1;

                        s = input.Substring(num, length);

                        num = i;
                    }
                    else
                    {
                        if (c == ',')
                        {
                            int length2 = i - num - 1;

                            string key = input.Substring(num, length2);

                            ret.Add(new KeyValuePair<string, string>(s, key));

                            num = i;
                        }
                    }
                }
            }

            // The last pair has no trailing comma, so its value is everything after the final '=',
            // which is "b" in the example.
            string value = input.Substring(num);

            ret.Add(new KeyValuePair<string, string>(s, value));

            return ret;
        }
    }
}
