/*
 * Renders plate status diagrams in two steps that share state through svgCache. The POST route
 * builds SVG text from the posted input and stores it under a fresh random id for one minute. It
 * returns that id together with the builder's centre coordinates and graphic number. The GET
 * routes then look the id up and return the SVG itself, so a client must fetch it within that
 * minute or it receives a failure result.
 */
using System;
using System.Collections.Generic;
using ExtWebView2.Common;
using ExtWebView2.Common.Extensions;
using ExtWebView2.Common.Models;
using ExtWebView2.Common.Router;
using Microsoft.Web.WebView2.Core;
using PlateStatus;
using PlateStatus.Common;
using PlateStatusCore.SVGLogic;
using Scada.Extension.Converters;
using System.Text.Json;
using QualeNia.Language;

public class PlateStatusWebViewModule : IWebViewModule
{
    private readonly ILanguageManager _languageManager;
    /// <summary>
    /// Holds rendered SVG keyed by diagram id; the render route writes to it and GetSvgResponse
    /// reads from it, so it is the only link between the two calls.
    /// </summary>
    private TimedCache<string, string> svgCache;
    private JsonSerializerOptions jsonSerializerOptions;

    public List<ApiDescriptor> Api { get; }
    
    public PlateStatusWebViewModule(ILanguageManager languageManager)
    {
        _languageManager = languageManager;
        svgCache = new TimedCache<string, string>();
        // Describes the render endpoint for discovery; its path must match the one mapped in
        // RegisterRoutes, and its property list is derived from PlateRenderInput.
        Api = new List<ApiDescriptor>
        {
            new ApiDescriptor()
            {
                // Ключ
                Key = "plateStatusRender",
                // Имя
                Name = _languageManager[nameof(PlateStatusModule)]["RenderTitle"],
                // Путь
                Path = "/api/PlateStatus/render",
                // Метод
                Method = "POST",
                // Описание
                Descr = _languageManager[nameof(PlateStatusModule)]["RenderDescr"],
                // Коллекция свойств
                Properties = ApiPropertyDescriptor.Create(typeof(PlateRenderInput))
            }
        };
        jsonSerializerOptions =
            new JsonSerializerOptions { PropertyNameCaseInsensitive = true };
        jsonSerializerOptions.Converters.Add(new LocalDateTimeConverter());
        jsonSerializerOptions.Converters.Add(new DoubleNaNNullConverter());
        jsonSerializerOptions.Converters.Add(new FlexibleEnumJsonConverterFactory());
        jsonSerializerOptions.Converters.Add(new FlexibleBoolJsonConverter());
        jsonSerializerOptions.Converters.Add(new FlexibleArrayJsonConverterFactory());
    }

    public string Name => "PlateStatusSVG";

    public void RegisterRoutes(WebViewRouter router, CoreWebView2 core)
    {
        router.MapPost<PlateRenderInput>(
            "/api/PlateStatus/render",
            input =>
            {
                // A null input means no usable body was bound, so it is rejected as JSON before it
                // reaches the builder.
                if (input is null) return WebViewRouteResult.Json(core, ApiResult.Fail("Invalid or empty input."));

                var builder = new PlateStatusBuilder(input);
                // CenterX, CenterY and GraphicNum are read from the builder only after Build has
                // run.
                string svgText = builder.Build();

                // 2. Генерируем уникальный ID и кладем в кэш на 1 минуту
                string diagId = Guid.NewGuid().ToString("N");
                svgCache.Set(diagId, svgText, TimeSpan.FromMinutes(1));

                var result = new RenderResult()
                {
                    Id = diagId,
                    CenterX = builder.CenterX,
                    CenterY = builder.CenterY,
                    Num = builder.GraphicNum
                };
                return WebViewRouteResult.Json(core, result);
            });

        router.MapGet(
            "/api/PlateStatus/svg/{id}", routeParams =>
            {
                return GetSvgResponse(core, routeParams);
            });

        // Same handler without the path segment; it succeeds only if routeParams still carries an
        // "id" entry.
        router.MapGet(
            "/api/PlateStatus/svg", routeParams =>
            {
                return GetSvgResponse(core, routeParams);
            });
    }

    /// <summary>
    /// Returns the cached SVG when the id is present and not expired; a missing, unknown or expired
    /// id all produce the same failure JSON.
    /// </summary>
    private CoreWebView2WebResourceResponse GetSvgResponse(CoreWebView2 core,
        Dictionary<string, string> routeParams)
    {
        // Извлекаем ID диаграммы из URL (например, из /api/PlateStatus/svg/8f7b2a)
        if (routeParams.TryGetValue("id", out var diagId) &&
            svgCache.TryGet(diagId, out var svgText))
        {
            return WebViewRouteResult.Svg(core, svgText!, diagId);
        }

        return WebViewRouteResult.Json(core, ApiResult.Fail("SVG not found or expired"));
    }
}
