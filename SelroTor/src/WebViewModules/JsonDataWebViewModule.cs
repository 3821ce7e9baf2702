/*
 * Exposes JsonDataDocumentService through WebView2 router routes under /api/JsonData and publishes
 * an Api list describing them. The constructor fills Name and Api, taking titles and descriptions
 * from the language manager's JsonDataWebViewModule section. RegisterRoutes maps each path to a
 * handler that either builds a query from request parameters or takes a deserialised body. Each
 * handler calls the service and returns the outcome wrapped in ApiResult as JSON for the given
 * CoreWebView2.
 */
namespace SelroTor.WebViewModules
{
    using DocumentStorage.Dto;

    using ExtWebView2.Common;
    using ExtWebView2.Common.Models;
    using ExtWebView2.Common.Router;

    using System;
    using System.Collections.Generic;
    using QualeNia.Language;
    using QualeNia.Services;
    using Scada.Web.Services;

    public class JsonDataWebViewModule : IWebViewModule
    {
        private readonly JsonDataDocumentService _dataService;
        public JsonDataWebViewModule(JsonDataDocumentService dataService, ILanguageManager languageManager)
        {

            _dataService = dataService;
            Name = nameof(JsonDataWebViewModule);
            // Each descriptor pairs a Key with the same path and method that RegisterRoutes maps.
            // GET entries describe their parameters from JsonDataQueryDto, and POST entries
            // describe theirs from JsonDataDto.
            Api = new List<ApiDescriptor>()
            {

                new ApiDescriptor()
                {
                    Key = "getJsonDataList",
                    Name = languageManager[$"{nameof(JsonDataWebViewModule)}"]["JsonDataListTitle"],
                    Path = "/api/JsonData/list",
                    Method = "GET",
                    Descr = languageManager[$"{nameof(JsonDataWebViewModule)}"]["JsonDataListDescr"],
                    Properties = ApiPropertyDescriptor.Create(typeof(JsonDataQueryDto)),
                },

                new ApiDescriptor()
                {
                    Key = "getJsonDataDetail",
                    Name = languageManager[$"{nameof(JsonDataWebViewModule)}"]["JsonDataTitle"],
                    Path = "/api/JsonData/item",
                    Method = "GET",
                    Descr = languageManager[$"{nameof(JsonDataWebViewModule)}"]["JsonDataDescr"],
                    Properties = ApiPropertyDescriptor.Create(typeof(JsonDataQueryDto)),

                },
                new ApiDescriptor()
                {
                    Key = "createJsonData",
                    Name = languageManager[$"{nameof(JsonDataWebViewModule)}"]["CreateTitle"],
                    Path = "/api/JsonData/add",
                    Method = "POST",
                    Descr = languageManager[$"{nameof(JsonDataWebViewModule)}"]["CreateDescr"],
                    Properties = ApiPropertyDescriptor.Create(typeof(JsonDataDto)),
                },
                new ApiDescriptor()
                {
                    Key = "updateJsonData",
                    Name = languageManager[$"{nameof(JsonDataWebViewModule)}"]["UpdateTitle"],
                    Path = "/api/JsonData/update",
                    Method = "POST",
                    Descr = languageManager[$"{nameof(JsonDataWebViewModule)}"]["UpdateDescr"],
                    Properties = ApiPropertyDescriptor.Create(typeof(JsonDataDto)),
                },
                new ApiDescriptor()
                {
                    Key = "checkJsonDataExists",
                    Name = languageManager[$"{nameof(JsonDataWebViewModule)}"]["ExistsTitle"],
                    Path = "/api/JsonData/exists",
                    Method = "GET",
                    Descr = languageManager[$"{nameof(JsonDataWebViewModule)}"]["ExistsDescr"],
                    Properties = ApiPropertyDescriptor.Create(typeof(JsonDataQueryDto)),
                }
            };
        }

        public string Name { get; }

        public List<ApiDescriptor> Api { get; }

        public void RegisterRoutes(WebViewRouter router, Microsoft.Web.WebView2.Core.CoreWebView2 core)
        {
            router.MapGet("/api/JsonData/item", input =>
            {
                // A missing key leaves tag or name at its default, so an absent parameter reaches
                // the service as a null field rather than an empty string.
                input.TryGetValue("tag", out var tag);
                input.TryGetValue("name", out var name);
                var query = new JsonDataQueryDto
                {
                    Tag = tag,
                    Name = name
                };
                var result = _dataService.Get(query);
                return WebViewRouteResult.Json(core, ApiResult.Success(result));
            });

            router.MapGet("/api/JsonData/list", input =>
            {
                try
                {
                    input.TryGetValue("tag", out var tag);
                    input.TryGetValue("name", out var name);
                    var query = new JsonDataQueryDto
                    {
                        Tag = tag,
                        Name = name
                    };
                    // GetList takes name first and tag second. For example, a request with only
                    // tag=A calls GetList(null, "A").
                    var result = _dataService.GetList(query.Name, query.Tag);
                    return WebViewRouteResult.Json(core, ApiResult.Success(result));
                }
                catch (Exception ex)
                {
                    // A service failure becomes a Fail result carrying the exception message, so
                    // the page still receives JSON.
                    return WebViewRouteResult.Json(core, ApiResult.Fail(ex.Message));
                }
            });

            router.MapPost<JsonDataDto>("/api/JsonData/add", input =>
            {
                try
                {
                    // A body that deserialises to null is rejected before the service is called.
                    if (input is null) return WebViewRouteResult.Json(core, ApiResult.Fail("Input is null."));
                    _dataService.Create(input);
                    return WebViewRouteResult.Json(core, ApiResult.Success());
                }
                catch (Exception ex)
                {
                    return WebViewRouteResult.Json(core, ApiResult.Fail(ex.Message));
                }

            });
            router.MapPost<JsonDataDto>("/api/JsonData/update", input =>
            {
                try
                {
                    if (input is null) return WebViewRouteResult.Json(core, ApiResult.Fail("Input is null."));
                    _dataService.Update(input);
                    return WebViewRouteResult.Json(core, ApiResult.Success());
                }
                catch (Exception ex)
                {
                    return WebViewRouteResult.Json(core, ApiResult.Fail(ex.Message));
                }

            });

            router.MapPost<JsonDataQueryDto>("/api/JsonData/delete", input =>
            {
                // The delete body is a JsonDataQueryDto, which holds the same tag and name pair
                // that the GET routes read from parameters.
                _dataService.Delete(input);
                return WebViewRouteResult.Json(core, ApiResult.Success());
            });

            router.MapGet("/api/JsonData/exists", input =>
            {
                input.TryGetValue("tag", out var tag);
                input.TryGetValue("name", out var name);
                var query = new JsonDataQueryDto
                {
                    Tag = tag,
                    Name = name
                };
                // The service's answer is always wrapped in a success result, so a false answer
                // still arrives as Success and the page reads the outcome from the data.
                var result = _dataService.Exists(query);
                return WebViewRouteResult.Json(core, ApiResult.Success(result));
            });
        }
    }
}
