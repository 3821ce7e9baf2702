/*
 * Makes sure an Application object exists and merges this assembly's AppResources.xaml dictionary
 * into its resources. A Lazy does this work once per process, the first time MakeSureInitialized
 * is called.
 */
using System.Reflection;

namespace Scada.Admin.WPF;

/// <summary>
/// WPF 应用初始化
/// </summary>
public class WpfAppInitializer
{
    /// <summary>
    /// 全局资源字典的路径
    /// </summary>
    private static string AppResourcePath =>
        @$"/{Assembly.GetExecutingAssembly().GetName().Name};component/WPF/Resources/AppResources.xaml";

    /// <summary>
    /// 加载全局资源
    /// </summary>
    private static void LoadResources()
    {
        // The relative path is built from this assembly's name, so the dictionary still resolves
        // when a different assembly hosts the application.
        var resourceDict = new System.Windows.ResourceDictionary() { Source = new Uri(AppResourcePath, UriKind.Relative) };
        System.Windows.Application.Current.Resources.MergedDictionaries.Add(resourceDict);
    }

    /// <summary>
    /// Lazy's default thread-safe mode runs this body once, even if the first calls happen at the
    /// same time.
    /// </summary>
    private static readonly Lazy<bool> lazyInitializer = new(() =>
    {
        //这句在HandyControl的文档中有，或许必要。
        if (System.Windows.Application.Current is null)
            _ = new System.Windows.Application();

        LoadResources();
        return true;
    });

    public static bool MakeSureInitialized()
    {
        // This always returns true. If the body throws, Lazy caches the exception and throws it
        // again on every call.
        return lazyInitializer.Value;
    }
}
