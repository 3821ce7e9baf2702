/*
 * Contract for loading resources and looking up dictionaries, or single strings, by dictionary
 * key.
 */
using DryIoc;
using System.Resources;

namespace QualeNia.Language;

public interface ILanguageManager
{
    string this[string dicKey, string key] { get; }
    void LoadAllResources();
    ILanguageDictionary this[string dicKey] { get; }
}
