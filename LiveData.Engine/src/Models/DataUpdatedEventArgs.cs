/*
 * Event data for one view's update: the data, a diff and the previous data id.
 */
namespace LiveData.Engine.Models;

public class DataUpdatedEventArgs : EventArgs
{
    /// <summary>
    /// 当前数据Id
    /// </summary>
    public Guid CurrentId { get; }
    public string ViewId { get; }
    public DataMessage Data { get; }
    public DataMessage Diff { get; }
    public Guid LastDataId { get; }
    // 当前数据Id，为方便使用单独创建字段
    public Guid CurrentDataId => Data.Id;
    /// <summary>
    /// The constructor reads data.Id, so null data throws. CurrentId keeps the id from
    /// construction, while CurrentDataId reads Data.Id on each access.
    /// </summary>
    public DataUpdatedEventArgs(string viewId, DataMessage data, DataMessage diff, Guid lastDataId)
    {
        ViewId = viewId;
        Data = data;
        Diff = diff;
        LastDataId = lastDataId;
        CurrentId = data.Id;
    }
}
