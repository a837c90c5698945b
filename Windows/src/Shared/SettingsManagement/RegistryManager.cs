using Microsoft.Win32;

namespace Windows.Shared.SettingsManagement
{
    /// <summary>
    /// Reads and writes registry values, by query (static) or under one key (instance).
    /// </summary>
    public class RegistryManager
    {
        private readonly RegistryHive _hive;
        private readonly RegistryView _view;
        private readonly string _subKey;

        public RegistryManager(RegistryHive hive, RegistryView view, string subKey)
        {
            _hive = hive;
            _view = view;
            _subKey = new RegistryQuery("HKLM\\" + subKey + "\\").SubKey;
        }

        /// <summary>
        /// Null when the key or the value is missing; any other kind of value as text.
        /// </summary>
        public string ReadString(string name)
        {
            using (var baseKey = RegistryKey.OpenBaseKey(_hive, _view))
            using (var key = baseKey.OpenSubKey(_subKey))
            {
                return key?.GetValue(name)?.ToString();
            }
        }

        public static string ReadRegValue(RegistryQuery query, RegistryView view = RegistryView.Default)
        {
            return new RegistryManager(query.Hive, view, query.SubKey).ReadString(query.ValueName);
        }

        /// <summary>
        /// 0 when the value is missing or not a number.
        /// </summary>
        public static int ReadRegValueInt(RegistryQuery query, RegistryView view = RegistryView.Default)
        {
            return int.TryParse(ReadRegValue(query, view), out var value) ? value : 0;
        }

        public static void WriteRegValue(RegistryQuery query, int value, RegistryView view = RegistryView.Default)
        {
            WriteRegValue(query, value, RegistryValueKind.DWord, view);
        }

        public static void WriteRegValue(RegistryQuery query, string value, RegistryView view = RegistryView.Default)
        {
            WriteRegValue(query, value, RegistryValueKind.String, view);
        }

        private static void WriteRegValue(RegistryQuery query, object value, RegistryValueKind kind, RegistryView view)
        {
            using (var baseKey = RegistryKey.OpenBaseKey(query.Hive, view))
            using (var key = baseKey.CreateSubKey(query.SubKey))
            {
                key.SetValue(query.ValueName, value, kind);
            }
        }

        public static bool RegKeyExists(RegistryQuery query, RegistryView view)
        {
            using (var baseKey = RegistryKey.OpenBaseKey(query.Hive, view))
            using (var key = baseKey.OpenSubKey(query.KeyPath))
            {
                return key != null;
            }
        }

        public static void RemoveRegSubkey(RegistryQuery query, RegistryView view)
        {
            using (var baseKey = RegistryKey.OpenBaseKey(query.Hive, view))
            {
                baseKey.DeleteSubKeyTree(query.KeyPath, false);
            }
        }
    }
}
