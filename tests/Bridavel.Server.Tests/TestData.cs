using Scada;
using Scada.Data.Models;
using Scada.Server;
using Scada.Server.Interfaces;
using Scada.Server.Models;
using Scada.Transport;

namespace Bridavel.Server.Tests;

/// <summary>
/// Channel values and a server context for the server-side tests.
/// </summary>
internal static class TestData
{
    public static CnlData Value(object value) => new(0, 1, Payload.Create(value));

    public static CnlDataItem Item(int cnlNum, object value) => new() { CnlNum = cnlNum.ToString(), Data = Value(value) };

    public static Slice Slice(DateTime time, params (int CnlNum, object Value)[] values) =>
        new(time, values.Select(v => v.CnlNum).ToArray(), values.Select(v => Value(v.Value)).ToArray());
}

/// <summary>
/// Server context over the test output directory, whose Config folder holds the shipped files.
/// </summary>
internal class TestServerContext : IServerContext
{
    public TestServerContext(params (int CnlNum, string Name)[] cnls)
    {
        AppDirs.Init(AppContext.BaseDirectory);
        ConfigDatabase.CnlTable = cnls.Select(c => new Scada.Data.Entities.Cnl { CnlNum = c.CnlNum, Name = c.Name }).ToList();
    }

    public Dictionary<int, CnlData> CurrentData { get; } = [];
    public AppDirs AppDirs { get; } = new ServerDirs();
    public ConfigDatabase ConfigDatabase { get; } = new();
    public CnlData GetCurrentData(int cnlNum) => CurrentData.GetValueOrDefault(cnlNum);
}
