/*
 * Maps /api/JsonSchema routes on the WebView2 router to JsonSchemaDocumentService for listing,
 * lookup by Guid, insert, update, delete, paging and name checks. Each route answers with an
 * ApiResult serialised as JSON. Its Api list is left empty, so it describes none of these routes.
 */
namespace SelroTor.WebViewModules
{
    using DocumentStorage.Page;
    using DocumentStorage.Documents;
    using ExtWebView2.Common;
    using ExtWebView2.Common.Models;
    using ExtWebView2.Common.Router;

    using System;
    using System.Collections.Generic;
    using QualeNia.Language;
    using QualeNia.Services;
    using Scada.Web.Services;
    using System.Linq;
    public class JsonSchemaWebViewModule : IWebViewModule
    {
        private readonly JsonSchemaDocumentService _dataService;
        public JsonSchemaWebViewModule(JsonSchemaDocumentService dataService, ILanguageManager languageManager)
        {
            this._dataService = dataService;
            Name = nameof(JsonSchemaWebViewModule);
            Api = new List<ApiDescriptor>()
            {
            };
        }

        public string Name { get; }

        public List<ApiDescriptor> Api { get; }

        public void RegisterRoutes(WebViewRouter router, Microsoft.Web.WebView2.Core.CoreWebView2 core)
        {
            // GET: 获取所有
            router.MapGet("/api/JsonSchema", _ =>
            {
                var data = _dataService.GetAll();
                return WebViewRouteResult.Json(core, ApiResult.Success(data));
            });

            router.MapGet("/api/JsonSchema/list", input =>
            {
                // Documents are reduced to Id and Name pairs and returned as a list. ToDictionary
                // throws ArgumentException if two documents share an Id.
                var list = _dataService.GetAll().ToDictionary(x => x.Id, x => x.Name).ToList();
                return WebViewRouteResult.Json(core, ApiResult.Success(list));
            });
            // GET: 按ID查询
            router.MapGet("/api/JsonSchema/getbyid", routeParams =>
            {
                // The id must be present and parse as a Guid. For example, id=abc gives Invalid
                // ID., while a well-formed Guid with no stored document gives Not found.
                if (routeParams.TryGetValue("id", out var id) && Guid.TryParse(id, out var guid))
                {
                    var doc = _dataService.GetById(guid);
                    if (doc == null) return WebViewRouteResult.Json(core, ApiResult.Fail("Not found."));
                    return WebViewRouteResult.Json(core, ApiResult.Success(doc));
                }
                return WebViewRouteResult.Json(core, ApiResult.Fail("Invalid ID."));
            });

            // POST: 插入文档
            router.MapPost<JsonSchemaDocument>("/api/JsonSchema", input =>
            {
                if (input is null)
                    return WebViewRouteResult.Json(core, ApiResult.Fail("Input is null."));

                _dataService.Insert(input);
                // The success result echoes the same object that was passed to Insert.
                return WebViewRouteResult.Json(core, ApiResult.Success(input));
            });

            // POST: 更新文档
            router.MapPost<JsonSchemaDocument>("/api/JsonSchema/update", input =>
            {
                // Guid.Empty is treated the same as a null body.
                if (input is null || input.Id == Guid.Empty)
                    return WebViewRouteResult.Json(core, ApiResult.Fail("Invalid input."));

                _dataService.Update(input);
                return WebViewRouteResult.Json(core, ApiResult.Success(input));
            });

            // POST: 删除文档（通过ID）
            router.MapPost<Guid>("/api/JsonSchema/delete", id =>
            {
                // The body is deserialised to a Guid, and the service's bool chooses between
                // Success with Deleted and Fail with Not found.
                bool result = _dataService.Delete(id);
                return WebViewRouteResult.Json(core, result ? ApiResult.Success("Deleted") : ApiResult.Fail("Not found."));
            });

            // POST: 分页查询（传入 PageQueryParams 对象）
            router.MapPost<PageQueryParams>("/api/JsonSchema/paged", input =>
            {
                var pagedResult = _dataService.GetPaged(input);
                return WebViewRouteResult.Json(core, ApiResult.Success(pagedResult));
            });

            // POST: 检查名称是否存在（请求体传字符串）
            router.MapPost<string>("/api/JsonSchema/exists", input =>
            {
                // Null, empty and whitespace-only names are refused before the service is queried.
                if (string.IsNullOrWhiteSpace(input))
                    return WebViewRouteResult.Json(core, ApiResult.Fail("Name is required."));

                var exists = _dataService.ExistsByName(input);
                return WebViewRouteResult.Json(core, ApiResult.Success(exists));
            });
        }
    }
}
