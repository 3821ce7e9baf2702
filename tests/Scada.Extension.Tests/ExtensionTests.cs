/*
 * Checks the JSON converters together on one DTO in strict, loose and invalid forms. It also
 * checks the loader that finds concrete module types in DLLs matching a file pattern, using a
 * module assembly compiled during the test.
 */
using System.Text.Json;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Scada.Extension.Converters;

namespace Scada.Extension.Tests;

/// <summary>
/// Public so the compiled test module can implement it through its reference to the test assembly.
/// </summary>
public interface ITestModule;

public class ExtensionTests
{
    public class Dto
    {
        public DateTime Time { get; set; }
        public double Value { get; set; }
        public DayOfWeek Day { get; set; }
        public bool Flag { get; set; }
        public List<int> States { get; set; }
        public string[] Names { get; set; }
    }

    private static readonly JsonSerializerOptions Options = new()
    {
        PropertyNameCaseInsensitive = true,
        Converters = { new LocalDateTimeConverter(), new DoubleNaNNullConverter(), new FlexibleEnumJsonConverterFactory(),
            new FlexibleBoolJsonConverter(), new FlexibleArrayJsonConverterFactory() }
    };

    private static Dto Read(string json) => JsonSerializer.Deserialize<Dto>(json, Options);

    [Fact]
    public void Converters_ReadStrictInput()
    {
        var d = Read("""{"time":"2025-01-02T03:04:05Z","value":1.5,"day":2,"flag":true,"states":[1,2],"names":["a","b"]}""");
        // A time with a Z offset is shifted to local time and marked Local.
        Assert.Equal(new DateTime(2025, 1, 2, 3, 4, 5, DateTimeKind.Utc).ToLocalTime(), d.Time);
        Assert.Equal((DateTimeKind.Local, 1.5, DayOfWeek.Tuesday, true), (d.Time.Kind, d.Value, d.Day, d.Flag));
        Assert.Equal([1, 2], d.States);
        Assert.Equal(["a", "b"], d.Names);
    }

    [Fact]
    public void Converters_ReadLooseInput()
    {
        // Loose input: a time without an offset is kept as is and marked Local, null becomes NaN,
        // enum names match in any case, "1" reads as true, and a lone value becomes a one-item
        // list or array.
        var d = Read("""{"time":"2025-01-02 03:04:05","value":null,"day":"tuesday","flag":"1","states":3,"names":"a"}""");
        Assert.Equal((new DateTime(2025, 1, 2, 3, 4, 5), DateTimeKind.Local), (d.Time, d.Time.Kind));
        Assert.Equal((double.NaN, DayOfWeek.Tuesday, true), (d.Value, d.Day, d.Flag));
        Assert.Equal([3], d.States);
        Assert.Equal(["a"], d.Names);
        d = Read("""{"value":"2.5","day":"5","flag":"FALSE"}""");
        Assert.Equal((2.5, DayOfWeek.Friday, false), (d.Value, d.Day, d.Flag));
        // Writing turns NaN back into null and leaves lists as arrays.
        Assert.Equal("""{"v":null,"s":[1]}""", JsonSerializer.Serialize(new { v = double.NaN, s = new List<int> { 1 } }, Options));
    }

    [Theory]
    [InlineData("""{"time":"soon"}""")]
    [InlineData("""{"value":"abc"}""")]
    [InlineData("""{"day":"Someday"}""")]
    [InlineData("""{"flag":"yes"}""")]
    [InlineData("""{"states":{"a":1}}""")]
    public void Converters_RejectBadInput(string json) => Assert.Throws<JsonException>(() => Read(json));

    [Fact]
    public void ModuleLoader_FindsModulesInIdeModuleDlls()
    {
        string dir = Directory.CreateTempSubdirectory().FullName;
        // A folder that does not exist yields no types rather than an error.
        Assert.Empty(InterfaceModuleLoader<ITestModule>.Create().LoadModuleTypes(Path.Combine(dir, "none"), "*.IDEModule.dll").LoadFromAppDomain());

        // The compiler gets every trusted platform assembly as a reference, and the successful
        // compile shows this includes the test assembly and so ITestModule.
        var refs = ((string)AppContext.GetData("TRUSTED_PLATFORM_ASSEMBLIES")).Split(Path.PathSeparator)
            .Select(p => MetadataReference.CreateFromFile(p));
        var code = CSharpSyntaxTree.ParseText("public class TestModule : Scada.Extension.Tests.ITestModule { } abstract class Other : Scada.Extension.Tests.ITestModule { }");
        Assert.True(CSharpCompilation.Create("Test.IDEModule", [code], refs, new(OutputKind.DynamicallyLinkedLibrary))
            .Emit(Path.Combine(dir, "Test.IDEModule.dll")).Success);

        var types = InterfaceModuleLoader<ITestModule>.Create().LoadModuleTypes(dir, "*.IDEModule.dll").LoadFromAppDomain();
        // Only TestModule is found; Other, which is abstract and not public, is left out.
        Assert.Equal("TestModule", Assert.Single(types).FullName);
    }
}
