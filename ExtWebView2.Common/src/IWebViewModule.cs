using ExtWebView2.Common.Models;
using ExtWebView2.Common.Router;
using Microsoft.Web.WebView2.Core;
using System.Collections.Generic;

namespace ExtWebView2.Common;

/// <summary>
/// Interface WebView2 modules.
/// <para>Интерфейс модулей WebView2.</para>
/// </summary>
public interface IWebViewModule
{
    /// <summary>
    /// Gets the module name.
    /// <para>Получает имя модуля.</para>
    /// </summary>
    string Name { get; }

    /// <summary>
    /// Gets the API descriptions of the module.
    /// <para>Получает описания API модуля.</para>
    /// </summary>
    List<ApiDescriptor> Api { get; }

    /// <summary>
    /// Register routes with router.
    /// <para>Регистрирует маршруты в маршрутизаторе.</para>
    /// </summary>
    void RegisterRoutes(WebViewRouter router, CoreWebView2 core);
}
