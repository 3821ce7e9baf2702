using Microsoft.Web.WebView2.Core;
using System.Collections.Concurrent;
using System.Collections.Generic;

namespace ExtWebView2.Common.Router;

/// <summary>
/// Handle GET request.
/// <para>Обработать GET-запрос.</para>
/// </summary>
public delegate CoreWebView2WebResourceResponse WebGetHandler(Dictionary<string, string> queryParams);

/// <summary>
/// Handle POST request. T - type of the result object.
/// <para>Обработать POST-запрос. T - тип экземпляра объекта со значениями параметров.</para>
/// </summary>
public delegate CoreWebView2WebResourceResponse WebPostHandler<T>(T body);

/// <summary>
/// Handle GET/POST request.
/// <para>Обработать GET/POST-запрос.</para>
/// </summary>
public delegate CoreWebView2WebResourceResponse WebRouteHandler(CoreWebView2WebResourceRequestedEventArgs e);
