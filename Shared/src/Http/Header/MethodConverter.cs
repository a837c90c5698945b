/*
 * Writes an HttpMethod as its upper-cased enum name, so a member named Get becomes "GET".
 */
using System;

namespace Shared.Http.Header {
    public static class MethodConverter {
        public static string MethodToString(HttpMethod method) {
            return method.ToString().ToUpper();
        }
    }
}
