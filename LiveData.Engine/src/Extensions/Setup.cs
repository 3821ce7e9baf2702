/*
 * Registers the live data engine's services as singletons and sets up the WebSocket middleware its
 * controllers depend on. AddLiveDataEngine calls the settings delegate once. UseLiveDataEngine
 * then resolves that same settings instance to set the keep-alive interval. The logout-service and
 * hosted-service entries resolve through the interface registrations, so they share the manager
 * and provider instances.
 */
using FluentScheduler;
using LiveData.Engine.Interfaces;
using LiveData.Engine.Models;
using LiveData.Engine.Services;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;

namespace LiveData.Engine.Extensions;

public static class Setup
{
    public static IServiceCollection AddLiveDataEngine(this IServiceCollection services, Func<LiveDataSettings> getConfig)
    {
        var config = getConfig();
        services.AddSingleton(config);
        // With Ignore, an exception thrown by a background service such as the event log provider
        // does not stop the host.
        services.Configure<Microsoft.Extensions.Hosting.HostOptions>(o => o.BackgroundServiceExceptionBehavior = Microsoft.Extensions.Hosting.BackgroundServiceExceptionBehavior.Ignore);
        services.AddSingleton<ChannelInfoCache>();
        services.AddSingleton<IConnectionManager, ConnectionManager>();
        services.AddSingleton<IDataProvider, DataProvider>();
        services.AddSingleton<ISubscriptionManager, SubscriptionManager>();
        services.AddSingleton<IEventlogSubscriptionManager, EventlogSubscriptionManager>();
        // Both managers are registered as the logout service, so resolving an IEnumerable of it
        // yields both. The cast throws at resolution if a manager does not implement it.
        services.AddSingleton<ScadaWeb.Abstractions.LiveData.ISessionLogoutService>(sp => (ScadaWeb.Abstractions.LiveData.ISessionLogoutService)sp.GetRequiredService<ISubscriptionManager>());
        services.AddSingleton<ScadaWeb.Abstractions.LiveData.ISessionLogoutService>(sp => (ScadaWeb.Abstractions.LiveData.ISessionLogoutService)sp.GetRequiredService<IEventlogSubscriptionManager>());
        services.AddSingleton<IEventLogProvider, EventlogProvider>();
        services.AddHostedService(sp => (EventlogProvider)sp.GetRequiredService<IEventLogProvider>());
        return services;
    }

    /// <summary>
    /// Configures the application to use the LiveDataEngine services.
    /// </summary>
    /// <param name="builder">The application builder instance.</param>
    /// <returns>The application builder instance for chaining.</returns>
    public static IApplicationBuilder UseLiveDataEngine(this IApplicationBuilder builder)
    {
        // 初始化任务框架
        JobManager.Initialize();
        // 初始化连接配置
        var config = builder.ApplicationServices.GetRequiredService<LiveDataSettings>();
        // With the default TimeoutMs of 60000, a keep-alive goes out every 60 seconds.
        var webSocketOptions = new WebSocketOptions
        {
            KeepAliveInterval = TimeSpan.FromMilliseconds(config.TimeoutMs)
        };
        builder.UseWebSockets(webSocketOptions);
        return builder;
    }
}
