/*
 * Loads translation JSON files embedded in the assembly into Jotunn's localization, one per listed
 * language, and Get localizes a token for the current interface language.
 */
using System.IO;
using System.Reflection;
using Jotunn.Entities;
using Jotunn.Managers;

namespace TalveBex
{
    /// <summary>
    /// Переводы из встроенных в мод файлов Translations/&lt;Язык&gt;/strings.json.
    /// </summary>
    internal static class Translations
    {
        /// <summary>
        /// Each name is both the language passed to AddJsonFile and a folder segment in the
        /// resource name.
        /// </summary>
        private static readonly string[] Languages = { "English", "Russian", "German" };

        /// <summary>
        /// Перевод $слово для текущего языка интерфейса.
        /// </summary>
        public static string Get(string text) => Localization.instance.Localize(text);

        public static void Load()
        {
            CustomLocalization localization = LocalizationManager.Instance.GetLocalization();
            Assembly assembly = Assembly.GetExecutingAssembly();
            string prefix = assembly.GetName().Name;
            foreach (string language in Languages)
            {
                // Example: for an assembly named Mod and Russian this is
                // "Mod.Translations.Russian.strings.json".
                string resource = prefix + ".Translations." + language + ".strings.json";
                using (Stream stream = assembly.GetManifestResourceStream(resource))
                {
                    if (stream == null)
                    {
                        // A missing language is logged and skipped, so the other languages still
                        // load.
                        Jotunn.Logger.LogWarning("Не нашёл перевод " + resource);
                        continue;
                    }
                    using (StreamReader reader = new StreamReader(stream))
                    {
                        localization.AddJsonFile(language, reader.ReadToEnd());
                    }
                }
            }
        }
    }
}
