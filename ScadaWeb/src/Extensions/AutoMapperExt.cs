/*
 * Registers AutoMapper on the service collection and returns that collection so calls can be
 * chained.
 */
namespace Scada.Web.Extensions;

public static class AutoMapperExt
{
    /// <summary>
    /// 扩展IServiceCollection以添加AutoMapper配置。
    /// </summary>
    /// <param name="service">要扩展的IServiceCollection实例。</param>
    /// <returns>扩展后的IServiceCollection实例。</returns>
    public static IServiceCollection AddAutoMapper(this IServiceCollection service)
    {
        // Only assemblies already loaded into the app domain at this moment are scanned for
        // mapping profiles.
        service.AddAutoMapper(AppDomain.CurrentDomain.GetAssemblies());

        return service;
    }
}
