// Stand-in for the base SCADA platform's admin program: the project's configuration database, kept in
// ConfigDatabase.json in the format the web reads, with the tables the admin adds.
using System.Text.Json;
using System.Text.Json.Nodes;
using Scada.Data.Entities;
using Scada.Data.Tables;

namespace Scada.Admin.Project
{
    public class ConfigDatabase
    {
        public const string DefaultFileName = "ConfigDatabase.json";

        public BaseTable<Cnl> CnlTable { get; set; } = [];
        public BaseTable<CnlType> CnlTypeTable { get; set; } = [];
        public BaseTable<DataType> DataTypeTable { get; set; } = [];
        public BaseTable<DevType> DevTypeTable { get; set; } = [];

        public static ConfigDatabase Load(string fileName) =>
            JsonSerializer.Deserialize<ConfigDatabase>(File.ReadAllText(fileName));

        /// <summary>
        /// Writes the channel table into the file, keeping its other tables, such as the web's views and rights.
        /// </summary>
        public void SaveCnlTable(string fileName)
        {
            JsonObject root = JsonNode.Parse(File.ReadAllText(fileName)).AsObject();
            root[nameof(CnlTable)] = JsonSerializer.SerializeToNode(CnlTable);
            File.WriteAllText(fileName, root.ToJsonString(new JsonSerializerOptions { WriteIndented = true }));
        }
    }
}

namespace Scada.Data.Tables
{
    /// <summary>
    /// The rows of a table of the configuration database.
    /// </summary>
    public class BaseTable<T> : List<T>
    {
        public IEnumerable<T> Enumerate() => this;

        /// <summary>
        /// Maps each row's key to its value; with ignoreDuplicates a repeated key keeps the first
        /// row's value, without it a repeated key throws.
        /// </summary>
        public Dictionary<TKey, TValue> ToMapping<TKey, TValue>(Func<T, TKey> keySelector, Func<T, TValue> valueSelector,
            bool ignoreDuplicates)
        {
            Dictionary<TKey, TValue> mapping = [];

            foreach (T row in this)
            {
                if (!ignoreDuplicates)
                    mapping.Add(keySelector(row), valueSelector(row));
                else
                    mapping.TryAdd(keySelector(row), valueSelector(row));
            }

            return mapping;
        }
    }
}

namespace Scada.Data.Entities
{
    public class CnlType
    {
        public int CnlTypeID { get; set; }
        public string Name { get; set; }
    }

    public class DataType
    {
        public int DataTypeID { get; set; }
        public string Name { get; set; }
    }

    /// <summary>
    /// A device type; Driver is the code of its driver, whose admin side is {Driver}.View.dll.
    /// Allow and Order choose and sort the types the admin offers.
    /// </summary>
    public class DevType
    {
        public int DevTypeID { get; set; }
        public string Name { get; set; }
        public string Driver { get; set; }
        public bool Allow { get; set; }
        public int Order { get; set; }
    }
}
