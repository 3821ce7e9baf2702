namespace LiveData.Engine.Models;

/// <summary>
/// Values of a view's channels keyed by channel number; every message has its own Id.
/// </summary>
public class DataMessage
{
    public Guid Id { get; set; } = Guid.NewGuid();
    public Dictionary<string, DataItem> Data { get; set; } = [];
}

/// <summary>
/// A channel's value (a number, an array or a text) and status.
/// </summary>
public class DataItem
{
    public object Value { get; set; }
    public int State { get; set; }
}
