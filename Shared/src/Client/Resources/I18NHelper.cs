using System.Collections.Generic;
using System.IO;
using Shared.Utility.Json;

namespace Shared.Client.Resources
{
    /// <summary>
    /// The user-facing texts. Each language is one table of keys, Texts/{language}.json, built
    /// into the assembly; English is the fallback.
    /// </summary>
    public static class I18NHelper
    {
        private const string DefaultLanguage = "en";
        private static Dictionary<string, string> _texts = Load(DefaultLanguage);

        /// <summary>
        /// Chooses the language of a locale such as "en-US"; one without a table keeps English.
        /// </summary>
        public static void SetLanguageFromLocale(string locale)
        {
            var language = string.IsNullOrEmpty(locale) ? DefaultLanguage : locale.Split('-', '_')[0].ToLowerInvariant();
            _texts = Load(language) ?? Load(DefaultLanguage);
        }

        /// <summary>
        /// The text of a key; an unknown key is returned as it is.
        /// </summary>
        public static string Localize(string key)
        {
            return _texts.TryGetValue(key, out var text) ? text : key;
        }

        private static Dictionary<string, string> Load(string language)
        {
            using (var stream = typeof(I18NHelper).Assembly.GetManifestResourceStream($"Shared.Client.Resources.Texts.{language}.json"))
            {
                if (stream == null)
                {
                    return null;
                }
                using (var reader = new StreamReader(stream))
                {
                    return Serializer.ToObject<Dictionary<string, string>>(reader.ReadToEnd());
                }
            }
        }
    }
}
