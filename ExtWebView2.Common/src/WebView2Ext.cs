/*
 * Chainable extension methods on CoreWebView2 that attach an interaction handler or turn off
 * context menus, developer tools and browser shortcut keys, plus Win32 imports from kernel32.
 */
using System.Text.Json;
using System.Text.Json.Serialization;
using ExtWebView2.Common.Models;
using Microsoft.Web.WebView2.Core;

namespace ExtWebView2.Common;

public static class WebView2Ext
{
    /// <summary>
    /// Sets the directory Windows searches for DLLs loaded later in the process. With SetLastError
    /// set, the failure code can be read through Marshal.GetLastWin32Error.
    /// </summary>
    [System.Runtime.InteropServices.DllImport("kernel32.dll", SetLastError = true)]
    public static extern bool SetDllDirectory(string lpPathName);

    [System.Runtime.InteropServices.DllImport("kernel32.dll")]
    private static extern uint GetLastError();

    public static CoreWebView2 RegisterHandler(this CoreWebView2 webView, WebView2InteractionHandler handler)
    {
        // Returns the same instance so calls can be chained.
        handler.RegisterToWebView(webView);
        return webView;
    }

    public static CoreWebView2 DisableContextMenu(this CoreWebView2 coreWebView2)
    {
        coreWebView2.Settings.AreDefaultContextMenusEnabled = false;
        return coreWebView2;
    }

    public static CoreWebView2 DisableSpecificKeys(this CoreWebView2 coreWebView2)
    {
        coreWebView2.Settings.AreDevToolsEnabled = false;
        coreWebView2.Settings.AreBrowserAcceleratorKeysEnabled = false;
        return coreWebView2;
    }
}
