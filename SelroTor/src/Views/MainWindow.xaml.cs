/*
 * Main application window, registered as the view for MainWindowViewModel, with handlers for
 * custom caption buttons. Close runs the command center's ExitCommand, while restore, maximize and
 * minimize call the WPF SystemCommands helpers directly. On each window state change, the root
 * grid's bottom margin is reset. When maximized, the margin equals the strip of the monitor
 * outside its working area, converted from device pixels to WPF units with the window's DPI scale.
 */
using CommunityToolkit.Mvvm.Messaging;
using System;
using System.CodeDom.Compiler;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using System.Windows.Interop;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using QualeNia.AutoRegister.Attributes;
using QualeNia.Commands;
using SelroTor.Commands.ViewModel;
using SelroTor.ViewModels;
using Screen = System.Windows.Forms.Screen;

namespace SelroTor.Views;

[RegisterAsView(typeof(MainWindowViewModel))]
/// <summary>
/// MainWindow.xaml 的交互逻辑
/// </summary>
public partial class MainWindow : Window
{
    private readonly IMessenger _messenger;
    private readonly ICommandCenter _commandCenter;
    public MainWindow(IMessenger messenger, ICommandCenter commandCenter)
    {
        _messenger=messenger;
        _commandCenter = commandCenter;
        InitializeComponent();
        // Set after InitializeComponent, so this icon replaces any icon given in the XAML.
        this.Icon = new BitmapImage(new Uri("pack://application:,,,/favicon.ico"));
        this.StateChanged += UpdatePadding;
    }

    private void UpdatePadding(object sender, EventArgs e)
    {
        if (this.WindowState == WindowState.Maximized)
        {
            // Screen.FromHandle picks the monitor holding the window, so with several monitors the
            // margin follows the one the window is maximized on.
            var screen = Screen.FromHandle(new WindowInteropHelper(this).Handle);
            // Screen sizes are in device pixels; a bounds height of 1080 and a working-area height
            // of 1032 give 48.
            int taskbarHeightPhysical = screen.Bounds.Height - screen.WorkingArea.Height;
            double scaleFactor = GetDpiScale();
            // At a 150% setting the scale is 1.5, so 48 pixels become a 32-unit margin.
            double taskbarHeightLogical = taskbarHeightPhysical / scaleFactor;

            // 给 Grid.Margin 底部留出空间，不遮挡任务栏
            this.MainRoot.Margin = new Thickness(0, 0, 0, taskbarHeightLogical);
        }
        else
        {
            this.MainRoot.Margin = new Thickness(0);
        }
    }
    private double GetDpiScale()
    {
        var source = PresentationSource.FromVisual(this);
        if (source?.CompositionTarget != null)
        {
            return source.CompositionTarget.TransformToDevice.M11;
        }
        return 1.0;
    }

    private void DockingManager_AnchorableClosed(object sender, AvalonDock.AnchorableClosedEventArgs e)
    {

    }

    private void close_Click(object sender, RoutedEventArgs e)
    {
        _commandCenter.GetCommand<ExitCommand>().Execute(null);
    }

    private void restore_Click(object sender,RoutedEventArgs e)
    {
        SystemCommands.RestoreWindow(this);
    }
    private void max_Click(object sender, RoutedEventArgs e)
    {
        SystemCommands.MaximizeWindow(this);
    }
    private void min_Click(object sender, RoutedEventArgs e)
    {
        SystemCommands.MinimizeWindow(this);
    }
}
