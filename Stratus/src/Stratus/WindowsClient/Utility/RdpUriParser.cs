using System;
using System.Collections.Generic;
using System.Globalization;

namespace Stratus.WindowsClient.Utility
{
    public static class RdpUriParser
    {
        private const string StringParameter = "=s:";
        private const string IntegerParameter = "=i:";

        public static string Parser(string uri)
        {
            var rdpProtocolLength = "rdp://".Length;
            if (uri.Length < rdpProtocolLength)
            {
                Console.WriteLine("URI is too short.");
                return string.Empty;
            }
            var uriParameters = uri.Substring(rdpProtocolLength).TrimEnd('/').Split('&');
            var result = string.Empty;
            var parameterValue = string.Empty;
            var requiredParam = false;

            foreach (var param in uriParameters)
            {
                var stringParameters = param.Split('=');
                // A value that itself contains '=' splits into more than two parts, so the whole
                // pair is skipped.
                if (stringParameters.Length != 2) continue;
                if (Parameters.ContainsKey(stringParameters[0]))
                {
                    if (param.Contains(StringParameter))
                    {
                        // Takes everything after the first "=s:", so "full%20address=s:host:3389"
                        // yields "host:3389".
                        parameterValue = param.Substring(param.IndexOf(StringParameter) + StringParameter.Length, param.Length - (param.IndexOf(StringParameter) + StringParameter.Length));
                        requiredParam = Parameters[stringParameters[0]].Always;
                    }
                    else if (param.Contains(IntegerParameter))
                    {
                        parameterValue = param.Substring(param.IndexOf(IntegerParameter) + IntegerParameter.Length, param.Length - (param.IndexOf(IntegerParameter) + IntegerParameter.Length));
                        // int.Parse throws FormatException on a non-numeric value, and the
                        // exception propagates to the caller.
                        var parsedInt = int.Parse(parameterValue, NumberStyles.Integer);
                        // Flag entries are emitted only when they differ from MinValue. For
                        // example, use%20multimon=i:1 gives "/multimon " and i:0 gives nothing;
                        // screen%20mode%20id=i:2 gives "/f " and i:1 gives nothing.
                        requiredParam = Parameters[stringParameters[0]].MinValue != parsedInt || Parameters[stringParameters[0]].Always;
                        // Integer values are appended only for entries with Always set, so
                        // desktopwidth=i:1024 yields "/w:1024 "; flags are emitted bare.
                        parameterValue = Parameters[stringParameters[0]].Always ? parameterValue : string.Empty;
                    }

                    if (requiredParam)
                    {
                        var paramName = Parameters[stringParameters[0]].Value;
                        result += $"{paramName}{parameterValue} ";
                    }

                    // Reset after each recognised pair, so a later pair typed neither s: nor i:
                    // cannot reuse this pair's value or decision.
                    requiredParam = false;
                    parameterValue = string.Empty;
                }
            }

            return result;
        }

        /// <summary>
        /// One table entry. Value is the switch text. For integer pairs, MinValue is the value that
        /// suppresses a flag switch, and Always forces emission with the value appended.
        /// </summary>
        class MstscParameter
        {
            public string Value { get; set; }
            public TypeCode Type { get; set; } = TypeCode.Int32;
            public int MinValue { get; set; } = -1;
            public int MaxValue { get; set; } = -1;
            public bool Always { get; set; } = true;
        }

        /// <summary>
        /// Keys are matched exactly and case-sensitively against the names still in URL-encoded
        /// form, so "full%20address" matches but "full address" does not.
        /// </summary>
        private static readonly IDictionary<string, MstscParameter> Parameters = new Dictionary<string, MstscParameter>
        {
            {
                "full%20address", new MstscParameter { Value = "/v:" 
                , Type = TypeCode.String }
            },
            {
                "use%20multimon", new MstscParameter { Value = "/multimon", MinValue = 0, MaxValue = 1, Always = false }
            },
            {
                "gatewayhostname", new MstscParameter { Value = "/g:"
                , Type = TypeCode.String }
            },
            {
                "screen%20mode%20id", new MstscParameter { Value = "/f", MinValue = 1, MaxValue = 2, Always = false }
            },
            {
                "desktopheight", new MstscParameter { Value = "/h:", MinValue = 200, MaxValue = 2048, Always = true }
            },
            {
                "desktopwidth", new MstscParameter { Value = "/w:", MinValue = 200, MaxValue = 2048, Always = true }
            },
            {
                "prompt%20for%20credentials%20on%20client", new MstscParameter { Value = "/prompt", MinValue = 0, MaxValue = 1, Always = false }
            }
        };
    }
}
