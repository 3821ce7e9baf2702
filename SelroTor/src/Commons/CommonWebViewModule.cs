/*
 * Describes a web-view module named "CommonWebViewModule" that publishes one API entry: a GET on
 * /api/EventLog. The entry's title and description come from the language manager, and its
 * property list is built from the QueryEventLogRequest type.
 */
using ExtWebView2.Common;
using ExtWebView2.Common.Models;
using System.Collections.Generic;
using QualeNia.Language;

namespace SelroTor.Commons
{
    public class CommonWebViewModule : IWebViewModule
    {
        public CommonWebViewModule(ILanguageManager languageManager)
        {
            this.Name = "CommonWebViewModule";
            // The descriptor list is built once in the constructor, so its title and description
            // hold the language strings read at construction time.
            this.Api = new List<ApiDescriptor>()
            {
                new ExtWebView2.Common.Models.ApiDescriptor()
                {
                    Key = "getEventlogPageList",
                    Name = languageManager["CommonWebViewModule"]["GetEventlogPageListTitle"],
                    Path = "/api/EventLog",
                    Method = "GET",
                    Descr = languageManager["CommonWebViewModule"]["GetEventlogPageListDescr"],
                    Properties = ExtWebView2.Common.Models.ApiPropertyDescriptor.Create(typeof(Scada.Data.Models.EventLogDomain.QueryEventLogRequest))
                }
            };
        }

        public string Name { get; }

        public List<ApiDescriptor> Api { get; }

        public void RegisterRoutes(ExtWebView2.Common.Router.WebViewRouter router, Microsoft.Web.WebView2.Core.CoreWebView2 core)
        {

        }
    }
}
