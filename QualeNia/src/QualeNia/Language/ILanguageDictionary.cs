/*
 * Contract for a named dictionary that returns a string per key.
 */
using System.Resources;

namespace QualeNia.Language;

public interface ILanguageDictionary
{
    string DictionaryKey { get; set; }
    string this[string key]
    {
        get;
    }
}
