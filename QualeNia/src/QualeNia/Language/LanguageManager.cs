/*
 * Loads phrase dictionaries for the current culture from XML files in a Lang folder beside the
 * application, storing each by key and registering it with the container under that key. Lookups
 * fall back to bracketed keys or an empty dictionary until LoadAllResources has run.
 */
using DryIoc;
using System.IO;
using System.Xml.Linq;
using QualeNia.Providers;

namespace QualeNia.Language;

public class LanguageManager(IStatusProvider statusProvider, IContainer container) : ILanguageManager
{
    /// <summary>
    /// The map is static, so every instance shares what any instance loaded.
    /// </summary>
    private static Dictionary<string, LanguageDictionary> _resources = [];
    private readonly IStatusProvider statusProvider = statusProvider;
    private readonly IContainer container = container;

    public string this[string dicKey, string key]
    {
        get
        {
            if (!_resources.TryGetValue(dicKey, out LanguageDictionary? value))
            {
                return "[" + key + "]";
            }
            else
            {
                return value[key];
            }
        }
    }

    public ILanguageDictionary this[string dicKey]
    {
        get
        {
            if (!_resources.TryGetValue(dicKey, out LanguageDictionary? value))
            {
                return new LanguageDictionary("Empty", []);
            }
            else
            {
                return value;
            }
        }
    }
    
    public void LoadAllResources()
    {
        DirectoryInfo root = new(AppDomain.CurrentDomain.BaseDirectory);
        // The folder name is matched case-insensitively.
        string? folderPath = root.GetDirectories().FirstOrDefault(d => string.Equals(d.Name, "Lang", StringComparison.OrdinalIgnoreCase))?.FullName;

        // With Culture "en-US" the pattern is "*.en-US.xml", so only files for that culture load.
        foreach (var f in Directory.GetFiles(folderPath!, "*."+ statusProvider.Culture+".xml"))
        {
            XDocument document = XDocument.Load(f);
            foreach (var ele in document.Descendants("Dictionary"))
            {
                var dicKey = ele.Attribute("key")?.Value;
                // Dictionary elements without a key attribute are skipped.
                if (string.IsNullOrEmpty(dicKey))
                {
                    continue;
                }
                Dictionary<string, string> dic = [];
                foreach (var item in ele.Descendants("Phrase"))
                {
                    var phraseKey = item.Attribute("key")?.Value;
                    var value = item.Value;
                    // A repeated phrase key keeps the last value read.
                    dic[phraseKey!] = value;
                }
                // A dictionary key seen again, in the same or a later file, replaces the earlier
                // table in the map.
                _resources[dicKey] = new LanguageDictionary(dicKey, dic);
                container.RegisterInstance<ILanguageDictionary>(_resources[dicKey],serviceKey: dicKey);
            }
           
        }
    }
}
