/*
 * Code-behind for the local data grid control; it only initialises its XAML-defined components.
 */
using System.Windows.Controls;

namespace DrvLocalPersister.View.Views;

/// <summary>
/// LocalDataGridView.xaml 的交互逻辑
/// </summary>
public partial class LocalDataGridView : UserControl
{
    public LocalDataGridView()
    {
        InitializeComponent();
    }
}
