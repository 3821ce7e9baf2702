/*
 * Checks ConvertToItem, which turns a JSON element into a requested type and also reads numbers
 * and bools from strings; it throws JsonElementConvertException carrying the target type when a
 * value does not fit.
 */
using System.Text.Json;
using Scada.Comm.Extensions;

namespace Scada.Comm.Tests;

public class JsonElementExtensionTests
{
    private static object Convert(string json, Type type) => JsonDocument.Parse(json).RootElement.ConvertToItem(type);

    public record Point(int X, string Name);

    [Fact]
    public void ConvertsScalarsArraysAndObjects()
    {
        Assert.Equal(12, Convert("12", typeof(int)));
        Assert.Equal(12, Convert("\"12\"", typeof(int)));
        Assert.Equal(true, Convert("1", typeof(bool)));
        Assert.Equal(true, Convert("\"1\"", typeof(bool)));
        Assert.Equal(2.5, Convert("\"2.5\"", typeof(double)));
        Assert.Equal(new[] { 1, 2, 3 }, Convert("[1,\"2\",3]", typeof(int[])));
        // A comma-separated string also fills an array, with blank entries skipped: "1.5, ,2"
        // gives 1.5 and 2.
        Assert.Equal(new[] { 1.5, 2.0 }, Convert("\"1.5, ,2\"", typeof(double[])));
        Assert.Equal(new Point(3, "a"), Convert("{\"X\":3,\"Name\":\"a\"}", typeof(Point)));
    }

    [Fact]
    public void ValuesThatDoNotFit_Throw()
    {
        var ex = Assert.Throws<JsonElementConvertException>(() => Convert("1.5", typeof(bool)));
        Assert.Equal(typeof(bool), ex.TargetType);
        Assert.Throws<JsonElementConvertException>(() => Convert("[1,\"x\"]", typeof(int[])));
        // A single number is not wrapped into an array.
        Assert.Throws<JsonElementConvertException>(() => Convert("5", typeof(int[])));
    }
}
