using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using CommandLine;

namespace WindowsShared.CommandLine
{
    /// <summary>
    /// Parses the verbs of a program. Help and errors go to the given writer only when a result
    /// is mapped, so a command line that falls back to the first verb prints nothing extra.
    /// </summary>
    public static class WindowsCommandLineParser
    {
        public static WindowsParserResult<T1, T2> Parse<T1, T2>(IEnumerable<string> args, TextWriter helpWriter)
        {
            return new WindowsParserResult<T1, T2>(args, helpWriter);
        }

        public static WindowsParserResult<T1, T2, T3> Parse<T1, T2, T3>(IEnumerable<string> args, TextWriter helpWriter)
        {
            return new WindowsParserResult<T1, T2, T3>(args, helpWriter);
        }

        public static WindowsParserResult<T1, T2, T3, T4, T5> Parse<T1, T2, T3, T4, T5>(IEnumerable<string> args, TextWriter helpWriter)
        {
            return new WindowsParserResult<T1, T2, T3, T4, T5>(args, helpWriter);
        }

        internal static ParserResult<object> ParseArguments(IEnumerable<string> args, TextWriter helpWriter, Type[] types)
        {
            using (var parser = new Parser(settings =>
                   {
                       settings.HelpWriter = helpWriter;
                       settings.CaseInsensitiveEnumValues = true;
                   }))
            {
                return parser.ParseArguments(args, types);
            }
        }
    }

    /// <summary>
    /// The parse of one command line against the verb types of a program.
    /// </summary>
    public abstract class WindowsParserResult
    {
        private readonly string[] _args;
        private readonly TextWriter _helpWriter;
        private readonly Type[] _types;

        protected WindowsParserResult(IEnumerable<string> args, TextWriter helpWriter, params Type[] types)
        {
            _args = args.ToArray();
            _helpWriter = helpWriter;
            _types = types;
            InnerParsed = WindowsCommandLineParser.ParseArguments(_args, null, types);
        }

        public ParserResult<object> InnerParsed { get; }

        public WindowsParsedResult Result
        {
            get
            {
                if (InnerParsed.Tag == ParserResultType.Parsed)
                {
                    return WindowsParsedResult.Success;
                }
                var errors = ((NotParsed<object>)InnerParsed).Errors;
                if (errors.Any(e => e is NoVerbSelectedError))
                {
                    return WindowsParsedResult.NoVerb;
                }
                return errors.Any(e => e is VersionRequestedError) ? WindowsParsedResult.VersionRequested : WindowsParsedResult.Error;
            }
        }

        /// <summary>
        /// The parse to map: with no verb, or an option where the verb should be, the command line
        /// is read as the first type's verb. A parse that fails is repeated with the help writer,
        /// so the user sees the help or the errors.
        /// </summary>
        protected ParserResult<object> ToMap(bool firstIfNoVerb)
        {
            if (InnerParsed.Tag == ParserResultType.Parsed)
            {
                return InnerParsed;
            }
            var args = _args;
            if (firstIfNoVerb && (Result == WindowsParsedResult.NoVerb || IsOptionInsteadOfVerb()))
            {
                var verb = (VerbAttribute)Attribute.GetCustomAttribute(_types[0], typeof(VerbAttribute));
                args = new[] { verb.Name }.Concat(_args).ToArray();
            }
            return WindowsCommandLineParser.ParseArguments(args, _helpWriter, _types);
        }

        private bool IsOptionInsteadOfVerb()
        {
            var first = _args[0];
            return first.StartsWith("-") && first != "--help" && first != "--version" &&
                   ((NotParsed<object>)InnerParsed).Errors.Any(e => e is BadVerbSelectedError);
        }
    }

    public class WindowsParserResult<T1, T2> : WindowsParserResult
    {
        public WindowsParserResult(IEnumerable<string> args, TextWriter helpWriter) : base(args, helpWriter, typeof(T1), typeof(T2))
        {
        }

        public TResult MapResultWithFirstIfNoVerb<TResult>(Func<T1, TResult> first, Func<T2, TResult> second, Func<IEnumerable<Error>, TResult> errors)
        {
            return ToMap(true).MapResult(first, second, errors);
        }
    }

    public class WindowsParserResult<T1, T2, T3> : WindowsParserResult
    {
        public WindowsParserResult(IEnumerable<string> args, TextWriter helpWriter) : base(args, helpWriter, typeof(T1), typeof(T2), typeof(T3))
        {
        }

        /// <summary>
        /// The verb types are those of the lambdas, given or inferred.
        /// </summary>
        public TResult MapResult<TA, TB, TC, TResult>(Func<TA, TResult> first, Func<TB, TResult> second, Func<TC, TResult> third, Func<IEnumerable<Error>, TResult> errors)
        {
            return ToMap(false).MapResult(first, second, third, errors);
        }
    }

    public class WindowsParserResult<T1, T2, T3, T4, T5> : WindowsParserResult
    {
        public WindowsParserResult(IEnumerable<string> args, TextWriter helpWriter) : base(args, helpWriter, typeof(T1), typeof(T2), typeof(T3), typeof(T4), typeof(T5))
        {
        }

        public TResult MapResultWithFirstIfNoVerb<TResult>(Func<T1, TResult> first, Func<T2, TResult> second, Func<T3, TResult> third,
                                                           Func<T4, TResult> fourth, Func<T5, TResult> fifth, Func<IEnumerable<Error>, TResult> errors)
        {
            return ToMap(true).MapResult(first, second, third, fourth, fifth, errors);
        }
    }
}
