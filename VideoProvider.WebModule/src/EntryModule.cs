/*
 * Registers the video feature as a web module: it adds one shared frame-provider registry and the
 * hosted service that fills it at startup, and it adds no middleware.
 */
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;
using Scada.Web.Interfaces;

namespace VideoProvider.WebModule
{
    public class EntryModule : IWebModule
    {
        public EntryModule() { }

        public string Name => "VideoProvider";

        public void Configure(WebApplication app)
        {
        }

        public void ConfigureServices(IServiceCollection services)
        {
            services.AddSingleton<FrameProviderRegistry>();
            services.AddHostedService<VideoBootstrapHostedService>();;
        }
    }
}
