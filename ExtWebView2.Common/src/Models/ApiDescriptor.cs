/*
 * Data shapes that describe an API endpoint (key, description, name, path, and HTTP method
 * defaulting to GET) and the camel-cased property names it exposes.
 */
namespace ExtWebView2.Common.Models;

public class ApiDescriptor
{
    public string Key { get; set; }
    public string? Descr { get; set; }

    public string Name { get; set; } = string.Empty;

    public string Path { get; set; } = string.Empty;

    public string Method { get; set; } = "GET";

    public List<ApiPropertyDescriptor> Properties { get; set; } = new();
}

public class ApiPropertyDescriptor
{
    public string Name { get; set; } = string.Empty;
    
    /// <summary>
    /// Lists the type's public properties by reflection and camel-cases each name with
    /// StringExt.ToCamelCase, so UserName becomes userName.
    /// </summary>
    public static List<ApiPropertyDescriptor> Create(Type type)
    {
        return type.GetProperties().Select(x => new ApiPropertyDescriptor
        {
            Name = x.Name.ToCamelCase()
        }).ToList();
    }
}
