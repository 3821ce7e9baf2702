using Autofac;
using Bridavel.EventCenter;
using Scada;
using Scada.Data.Models;
using Scada.Log;
using Scada.Server;
using Scada.Server.Config;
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

    /// <summary>
    /// Server directories below a new temporary folder; the data directory is its Data folder.
    /// </summary>
    public static ServerDirs TempDirs()
    {
        var dirs = new ServerDirs();
        dirs.Init(Path.Combine(Path.GetTempPath(), "bridavel-" + Guid.NewGuid().ToString("N"), "Instance"));
        return dirs;
    }

    /// <summary>
    /// A container with the event center of project "prj" and what it takes from the server.
    /// </summary>
    public static IContainer ServerContainer(ServerDirs dirs)
    {
        var builder = new ContainerBuilder().AddEventCenter();
        builder.RegisterInstance(dirs);
        builder.RegisterInstance(new ServerConfig { GeneralOptions = { ProjectName = "prj" } });
        builder.RegisterInstance(new LogFile()).As<ILog>();
        return builder.Build();
    }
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
