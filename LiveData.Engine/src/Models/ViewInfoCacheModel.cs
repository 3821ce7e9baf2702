/*
 * Cached per-view record pairing an int array with a ChannelInfo dictionary keyed by int, plus a
 * settable CnlsId.
 */
using Scada.Web.Records;

namespace LiveData.Engine.Models;

public class ViewInfoCacheModel
{
    private readonly int[] _dataPoint;
    private readonly IReadOnlyDictionary<int, ChannelInfo> _cnls;
    public ViewInfoCacheModel(int[] dataPoint, IReadOnlyDictionary<int, ChannelInfo> cnls)
    {
        _dataPoint = dataPoint;
        _cnls = cnls;
    }

    /// <summary>
    /// Returns the same array passed to the constructor, so element changes are seen by every
    /// holder.
    /// </summary>
    public int[] DataPoint => _dataPoint;
    public IReadOnlyDictionary<int, ChannelInfo> Cnls => _cnls;
    
    public long CnlsId { get; set; }
    
}
