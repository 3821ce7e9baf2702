using acp_idl.PlcAccess;
using Scada.Comm.Drivers.DrvAcp.Common;

namespace DrvAcp.Tests;

/// <summary>
/// The shipped device config as the admin's ACP view reads it: its channel prototypes leave out
/// root and member nodes, so a read config without a node type must count as a variable.
/// </summary>
public class AcpDeviceConfigTests
{
    [Fact]
    public void ReadConfigsWithoutNodeType_AreVariables()
    {
        var config = new AcpDeviceConfig();
        Assert.True(config.Load(Path.Combine(AppContext.BaseDirectory, "Config", AcpDeviceConfig.GetFileName(25)), out string errMsg), errMsg);
        Assert.NotEmpty(config.ReadConfigs);
        Assert.All(config.ReadConfigs, readConfig => Assert.Equal(VarQueryNodeType.Leaf, readConfig.QueryNodeType));
    }

    [Fact]
    public void ArrayTypeNameConversions_KeepTypesTheyDoNotList_AndRepeatSafely()
    {
        var write = new WriteConfig { IsArray = true, DataType = "BYTE" };
        Assert.Equal("BYTE", write.GetArrayTypeNameAndArray());
        Assert.Equal("BYTE", write.GetDataTypeByArray());
        Assert.Equal("BYTE", new ReadConfig { IsArray = true, DataType = "BYTE" }.GetArrayTypeNameAndArray());

        write.DataType = "INT";
        write.GetArrayTypeNameAndArray();
        Assert.Equal("ARRAY_INT", write.GetArrayTypeNameAndArray());
        write.GetDataTypeByArray();
        Assert.Equal("INT", write.GetDataTypeByArray());
    }
}
