using System.Collections.ObjectModel;
using Scada.Data.Entities;
using Scada.Web.Records;

namespace LiveData.Engine;

/// <summary>
/// The channel table read once as records keyed by channel number, one record for each number a
/// channel takes.
/// </summary>
public class ChannelInfoCache
{
    public ChannelInfoCache(IWebContext webContext)
    {
        Channels = webContext.ConfigDatabase.CnlTable
            .SelectMany(cnl => Enumerable.Range(0, Math.Max(cnl.DataLen ?? 1, 1)).Select(i => new ChannelInfo
            {
                Number = cnl.CnlNum + i,
                StartNumber = cnl.CnlNum,
                DataType = cnl.DataTypeID ?? 0,
                DataLength = Math.Max(cnl.DataLen ?? 1, 1)
            }))
            .ToDictionary(c => c.Number)
            .AsReadOnly();
    }

    public ReadOnlyDictionary<int, ChannelInfo> Channels { get; }
}
