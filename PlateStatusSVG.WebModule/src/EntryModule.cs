/*
 * Plugs the PlateStatusSVG module into the web host and registers the memory cache that the plate
 * status controller's constructor requires.
 */
using Scada.Web.Interfaces;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.AspNetCore.Builder;

namespace PlateStatusSVG.WebModule;

public class EntryModule : IWebModule
{
    public string Name => "PlateStatusSVG";

    public void ConfigureServices(IServiceCollection services)
    {
        services.AddMemoryCache();
    }
    public void Configure(WebApplication app)
    {
    }
}
