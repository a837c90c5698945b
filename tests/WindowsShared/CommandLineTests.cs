using System.IO;
using Stratus.WindowsClient.Options;
using WindowsShared.CommandLine;
using Xunit;

namespace Tests.WindowsShared
{
    public class CommandLineTests
    {
        /// <summary>Maps a client command line as the client's Program does, to the mode it picks.</summary>
        private static string Mode(params string[] args)
        {
            return WindowsCommandLineParser
                  .Parse<ClientOptions, PlapOptions, PlapBackwardCompatibilityOptions, HeadlessOptions, UtilityOptions>(args, TextWriter.Null)
                  .MapResultWithFirstIfNoVerb(opts => "client " + opts.UiPipeArgs,
                                              opts => "plap",
                                              opts => "plap-compat",
                                              opts => "headless",
                                              opts => "utility " + opts.WaitForWindows,
                                              _ => "error");
        }

        [Fact]
        public void ClientIsTheDefaultModeAndVerbsSelectTheirMode()
        {
            Assert.Equal("client ", Mode());
            Assert.Equal("client ui1", Mode("-u", "ui1"));
            Assert.Equal("client ui2", Mode("client", "-u", "ui2"));
            Assert.Equal("plap", Mode("--plap"));
            Assert.Equal("headless", Mode("headless"));
            Assert.Equal("utility True", Mode("utility", "-w"));
        }

        [Fact]
        public void UnknownVerbOrOptionGivesTheErrorBranch()
        {
            Assert.Equal("error", Mode("bogus"));
            Assert.Equal("error", Mode("headless", "--no-such-option"));
        }

        [Fact]
        public void LogLevelOptionIsParsed()
        {
            var level = WindowsCommandLineParser.Parse<HeadlessOptions, UtilityOptions>(new[] { "headless", "-l", "debug" }, TextWriter.Null)
                                                .MapResultWithFirstIfNoVerb(opts => opts.GetParsedLogLevel(), opts => opts.GetParsedLogLevel(), _ => Shared.Debug.LogLevel.Fatal);
            Assert.Equal(Shared.Debug.LogLevel.Debug, level);
        }
    }
}
