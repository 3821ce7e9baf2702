using DryIoc;
using QualeNia.AutoRegister;
using QualeNia.AutoRegister.Attributes;
using SelroTor.Models;
using SelroTor.ViewModels.Dialogs;
using SelroTor.Views.Dialogs;
using System.Windows;

namespace SelroTor.ViewManagers;

/// <summary>
/// Shows the IDE's modal windows over the main window: the editing windows, resolved from the
/// container so that their registration binds their view models, and the IDE dialog.
/// </summary>
[RegisterAsService(Lifetime.Singleton)]
public class WindowManager
{
    private readonly IContainer container;

    public WindowManager(IContainer container)
    {
        this.container = container;
    }

    /// <summary>
    /// Lets init fill the window's view model before the window shows, and returns the view model
    /// once the window has closed.
    /// </summary>
    public TViewModel ShowDialog<TView, TViewModel>(Action<TViewModel> init) where TView : Window
    {
        var window = container.Resolve<TView>();
        var viewModel = (TViewModel)window.DataContext;
        init(viewModel);
        SetOwner(window);
        window.ShowDialog();
        return viewModel;
    }

    /// <summary>
    /// Shows the text with the buttons of the type and returns the button chosen; closing the
    /// dialog otherwise counts as its last button.
    /// </summary>
    public MessageViewResult ShowMessage(string content, string title, MessageViewType viewType = MessageViewType.YesType)
    {
        var viewModel = new IDEDialogViewModel(content, title, viewType);
        var window = new Window
        {
            Content = new IDEDialogView { DataContext = viewModel },
            Title = title,
            SizeToContent = SizeToContent.WidthAndHeight,
            ResizeMode = ResizeMode.NoResize
        };
        viewModel.CloseEvent += (_, _) => window.Close();
        SetOwner(window);
        window.ShowDialog();
        return viewModel.Result;
    }

    private static void SetOwner(Window window)
    {
        Window mainWindow = Application.Current?.MainWindow;
        if (mainWindow != null && mainWindow != window && mainWindow.IsLoaded)
        {
            window.Owner = mainWindow;
            window.WindowStartupLocation = WindowStartupLocation.CenterOwner;
        }
        else
        {
            window.WindowStartupLocation = WindowStartupLocation.CenterScreen;
        }
    }
}
