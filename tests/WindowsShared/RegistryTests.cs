using Microsoft.Win32;
using Shared.Debug;
using Windows.Shared.Logs;
using Windows.Shared.Resources;
using Windows.Shared.SettingsManagement;
using Xunit;

namespace Tests.WindowsShared
{
    public class RegistryTests
    {
        [Fact]
        public void ValuesRoundTripAndMissingOnesReadAsNothing()
        {
            var key = new RegistryQuery(@"HKCU\Software\\StratusTests\\Registry\");
            var text = new RegistryQuery(@"HKCU\Software\\StratusTests\\Registry\Text");
            var number = new RegistryQuery(@"HKCU\Software\\StratusTests\\Registry\Number");
            RegistryManager.RemoveRegSubkey(key, RegistryView.Default);

            Assert.False(RegistryManager.RegKeyExists(key, RegistryView.Default));
            Assert.Null(RegistryManager.ReadRegValue(text));
            Assert.Equal(0, RegistryManager.ReadRegValueInt(number));

            RegistryManager.WriteRegValue(text, "hello");
            RegistryManager.WriteRegValue(number, 42);

            Assert.True(RegistryManager.RegKeyExists(key, RegistryView.Default));
            Assert.Equal("hello", new RegistryManager(RegistryHive.CurrentUser, RegistryView.Default, @"Software\\StratusTests\\Registry").ReadString("Text"));
            Assert.Equal(42, RegistryManager.ReadRegValueInt(number));
            Assert.Equal("42", RegistryManager.ReadRegValue(number));

            RegistryManager.RemoveRegSubkey(key, RegistryView.Default);
            Assert.False(RegistryManager.RegKeyExists(key, RegistryView.Default));
        }

        [Fact]
        public void LogLevelOverrideIsReadFromTheRegistry()
        {
            var previous = RegistryManager.ReadRegValue(RegistryQueries.RegistryLogLevel);
            try
            {
                RegistryManager.WriteRegValue(RegistryQueries.RegistryLogLevel, "error");
                Assert.True(LogUtil.ReadLogLevelRegistry(out var level));
                Assert.Equal(LogLevel.Error, level);

                RegistryManager.WriteRegValue(RegistryQueries.RegistryLogLevel, "loud");
                Assert.False(LogUtil.ReadLogLevelRegistry(out _));
            }
            finally
            {
                RegistryManager.WriteRegValue(RegistryQueries.RegistryLogLevel, previous ?? "");
            }
        }
    }
}
