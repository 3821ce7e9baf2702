// Stand-in for the base SCADA platform: the language the applications use.
using System.Globalization;
using System.Xml.Linq;

namespace Scada.Lang
{
    public static class Locale
    {
        /// <summary>
        /// The culture of the user interface.
        /// </summary>
        public static CultureInfo Culture { get; set; } = CultureInfo.CurrentUICulture;

        public static bool IsRussian => Culture.TwoLetterISOLanguageName == "ru";

        private static readonly Dictionary<string, Dictionary<string, string>> dictionaries = [];
        private static string loadedCulture;

        /// <summary>
        /// Gets the phrases of a dictionary from the Lang/*.{culture}.xml files beside the program;
        /// an unknown dictionary gives an empty one. The files are read once per culture.
        /// </summary>
        public static Dictionary<string, string> LoadResourceDictionary(string dicName)
        {
            lock (dictionaries)
            {
                if (loadedCulture != Culture.Name)
                    LoadDictionaries();

                return dictionaries.TryGetValue(dicName, out Dictionary<string, string> dict) ? dict : [];
            }
        }

        /// <summary>
        /// Gets the phrase, or the key when the dictionary lacks it.
        /// </summary>
        public static string GetPhrase(Dictionary<string, string> dict, string key) =>
            dict != null && dict.TryGetValue(key, out string phrase) ? phrase : key;

        public static string Get(string dicName, string key) => GetPhrase(LoadResourceDictionary(dicName), key);

        /// <summary>
        /// Reads the dictionaries of the culture: <Dictionaries><Dictionary key="..."><Phrase key="...">.
        /// </summary>
        private static void LoadDictionaries()
        {
            dictionaries.Clear();
            loadedCulture = Culture.Name;
            string langDir = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Lang");

            if (!Directory.Exists(langDir))
                return;

            foreach (string fileName in Directory.GetFiles(langDir, "*." + loadedCulture + ".xml"))
            {
                foreach (XElement dictElem in XDocument.Load(fileName).Root.Elements("Dictionary"))
                {
                    Dictionary<string, string> dict = [];

                    foreach (XElement phraseElem in dictElem.Elements("Phrase"))
                        dict[(string)phraseElem.Attribute("key")] = phraseElem.Value;

                    dictionaries[(string)dictElem.Attribute("key")] = dict;
                }
            }
        }
    }
}
