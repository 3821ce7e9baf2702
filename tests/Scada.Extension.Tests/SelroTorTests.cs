/*
 * Checks that a page model shows the asked page of a list, and that the schema normalizer converts
 * a string to an integer through a $ref definition.
 */
using SelroTor.Commons;
using SelroTor.Models;

namespace Scada.Extension.Tests;

public class SelroTorTests
{
    [Fact]
    public void Page_LoadedAtAnotherSize_ShowsTheAskedPage()
    {
        var page = new PageModel<int>();
        page.Load(Enumerable.Range(1, 25), 2, 5);
        Assert.Equal(2, page.CurrentPage);
        // Page 2 at size 5 covers items 6 to 10.
        Assert.Equal([6, 7, 8, 9, 10], page.CurrentPageItems);
    }

    [Fact]
    public void Normalizer_ConvertsValuesOfReferencedDefinitions()
    {
        string schema = """
            {"type":"object","properties":{"item":{"$ref":"#/definitions/Item"}},
             "definitions":{"Item":{"type":"object","properties":{"count":{"type":"integer"}}}}}
            """;
        string error = "";
        Assert.True(JsonSchemaValidator.NormalizerValidate("""{"item":{"count":"5"}}""", schema, ref error), error);
    }
}
