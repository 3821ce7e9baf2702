/*
 * A named table of localized phrases whose indexer falls back to the key in square brackets when a
 * phrase is missing.
 */
namespace QualeNia.Language;

public class LanguageDictionary(string dictionaryKey, Dictionary<string, string> resources)
    : ILanguageDictionary
{
    public string DictionaryKey { get; set; } = dictionaryKey;
    public Dictionary<string, string> Resources { get; set; } = resources;

    public string this[string key]
    {
        get
        {
            if (Resources.TryGetValue(key, out var value))
            {
                return value;
            }
            else
            {
                // For example, a missing key "Save" yields "[Save]".
                return "[" + key + "]";
            }
        }
    }
}
