/*
 * A process-wide, lazily created factory that hands out WebView2 controls whose core is already
 * initialised. Creating the singleton points the native loader at the runtimes folder for the
 * process architecture. InitializeNextWebView starts building one control in the background.
 * GetAsync takes that pending task, or starts a new one if none exists, and at once queues the
 * next, so later calls usually get a control that started warming during the previous wait.
 */
using Microsoft.Web.WebView2.Core;
using Microsoft.Web.WebView2.WinForms;
using ExtWebView2.Common;
using System.IO;
using System.Runtime.InteropServices;
using Control = System.Windows.Forms.Control;

public class WebView2Factory
{
    public static WebView2Factory Instance => _lazy.Value;
    /// <summary>
    /// Holds at most one pending creation; each InitializeNextWebView call replaces it rather than
    /// queuing.
    /// </summary>
    private Task<WebView2> _nextWebViewTask;
    private readonly object _lock = new object();

    private WebView2Factory()
    {
        SetWebView2LoaderPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "runtimes"));
    }

    public void InitializeNextWebView()
    {
        _nextWebViewTask = CreateWebViewAsync();
    }

    private async Task<WebView2> CreateWebViewAsync()
    {
        // Fill docking makes the control cover the form it is added to. After the await, the
        // returned control's CoreWebView2 is ready.
        WebView2 webView = new WebView2
        {
            Dock = DockStyle.Fill
        };
        await webView.EnsureCoreWebView2Async();
        return webView;
    }

    /// <summary>
    /// Takes the pending control and starts the next one inside the same lock, so two callers never
    /// receive the same task. Without a pending control (no warm-up yet) one is created now.
    /// </summary>
    public async Task<WebView2> GetAsync()
    {
        Task<WebView2> task;
        lock (_lock)
        {
            task = _nextWebViewTask ?? CreateWebViewAsync();
            InitializeNextWebView();
        }
        return await task;
    }
    /// <summary>
    /// Uses runtimes\win-x64\native, win-x86\native or win-arm64\native under the given path, e.g.
    /// C:\App\runtimes\win-x64\native in a 64-bit x86 process. Any other architecture, or a missing
    /// folder, throws FileNotFoundException.
    /// </summary>
    public static void SetWebView2LoaderPath(string runTimePath)
    {
        string runtimesFolderPath = null;

        switch (RuntimeInformation.ProcessArchitecture)
        {
            case Architecture.X64:
                runtimesFolderPath = Path.Combine(runTimePath, "win-x64", "native");
                break;
            case Architecture.X86:
                runtimesFolderPath = Path.Combine(runTimePath, "win-x86", "native");
                break;
            case Architecture.Arm64:
                runtimesFolderPath = Path.Combine(runTimePath, "win-arm64", "native");
                break;
        }

        if (Directory.Exists(runtimesFolderPath))
        {
            WebView2Ext.SetDllDirectory(runtimesFolderPath);
        }
        else
        {
            throw new FileNotFoundException($"Unable to found runtimes floder for WebView2Loader.dll ");
        }
    }
    /// <summary>
    /// Lazy with default thread safety runs the constructor once, on the first access to Instance.
    /// </summary>
    private static Lazy<WebView2Factory> _lazy = new(() => new WebView2Factory());
}
