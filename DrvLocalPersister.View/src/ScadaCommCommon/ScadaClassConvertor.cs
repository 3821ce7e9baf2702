using CsvHelper.Configuration;
using DrvLocalPersister.Shared;

namespace ScadaCommCommon;

/// <summary>
/// Maps between the driver's classes and their file forms.
/// </summary>
public static class ScadaClassConvertor
{
    /// <summary>
    /// The CSV columns of a data point, as the template and export write them and the import reads
    /// them; the validation state of a point is not a column.
    /// </summary>
    public class DataPointMap : ClassMap<DataPoint>
    {
        public DataPointMap()
        {
            Map(m => m.Id);
            Map(m => m.Name);
            Map(m => m.DataType);
            Map(m => m.Value);
            Map(m => m.Default);
            Map(m => m.LastUpdate);
            Map(m => m.IsActive);
            Map(m => m.Description);
        }
    }
}
