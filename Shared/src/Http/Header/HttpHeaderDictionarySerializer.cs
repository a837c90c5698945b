/*
 * Turns a header dictionary into "Name: value" lines joined by CRLF, with no trailing CRLF, so
 * callers must append the terminator. For example, Host and Accept give "Host: h\r\nAccept: a",
 * and an empty dictionary gives "".
 */
using System.Collections.Generic;

namespace Shared.Http.Header
{
    public static class HttpHeaderDictionarySerializer
    {
        public static string Serialize(HttpHeaderDictionary dictionary)
        {
            string s = string.Empty;
            bool first = true;
            foreach (KeyValuePair<string, string> item in dictionary.Headers)
            {
                if (!first)
                {
                    s += "\r\n";
                }
                s += $"{item.Key}: {item.Value}";
                first = false;
            }
            return s;
        }
    }
}
