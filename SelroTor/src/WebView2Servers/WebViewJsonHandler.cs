/*
 * Carries JSON between the host and a WebView2 page. The Set, Save and Preview methods post a
 * payload tagged with their own method name. The two [WebMessageMethod] methods raise
 * WebSaveEventHandler with the received JSON string or WebInitEventHandler with the init flag.
 */
namespace SelroTor.WebView2Servers;

using ExtWebView2.Common;
using ExtWebView2.Common.Attributes;
using ExtWebView2.Common.Router;

using Microsoft.Web.WebView2.Core;

using System;

class WebViewJsonHandler : WebView2InteractionHandler
{

    public EventHandler<string> WebSaveEventHandler;
    public EventHandler<bool> WebInitEventHandler;
    public void SetJsonSchemaToWeb(string jsonStr)
    {
        PostMessage(jsonStr, nameof(SetJsonSchemaToWeb));

    }
    public void SetJsonDataToWeb(string jsonData)
    {
        PostMessage(jsonData, nameof(SetJsonDataToWeb));
    }
    public void SaveJsonSchemaToWeb()
    {
        // The payload is only true, so the message name alone carries the request.
        PostMessage(true, nameof(SaveJsonSchemaToWeb));
    }
    public void PreviewJsonSchemaToWeb()
    {
        PostMessage(true, nameof(PreviewJsonSchemaToWeb));
    }
    [WebMessageMethod]
    public void OnSaveJsonSchemaFromWeb(string jsonStr)
    {
        WebSaveEventHandler?.Invoke(this, jsonStr);
    }
    [WebMessageMethod]
    public void OnInitJsonSchemaFromWeb(bool isInit)
    {
        WebInitEventHandler?.Invoke(this, isInit);

    }
}
