using QualeNia.AutoRegister;
using QualeNia.AutoRegister.Attributes;
using System.Collections.ObjectModel;
using System.Windows.Controls;

namespace SelroTor.ViewModels.SystemConfig;

/// <summary>
/// Which columns of a grid are shown: the grid binds ShownColumns, the check combo box checks the
/// columns of AllColumns in SelectedColumns.
/// </summary>
[RegisterAsService(Lifetime.Transient)]
public class DataGridShowViewModel : ViewModelBase
{
    public DataGridShowViewModel()
    {
        SelectedColumns.CollectionChanged += (_, _) => ShowSelected();
    }

    public ObservableCollection<DataGridColumn> AllColumns { get; } = [];

    public ObservableCollection<object> SelectedColumns { get; } = [];

    public ObservableCollection<DataGridColumn> ShownColumns { get; } = [];

    /// <summary>
    /// Sets the grid's columns, all shown.
    /// </summary>
    public void SetColumns(IEnumerable<DataGridColumn> columns)
    {
        AllColumns.Clear();
        AllColumns.AddRange(columns);
        SelectedColumns.Clear();
        SelectedColumns.AddRange(AllColumns);
    }

    /// <summary>
    /// Refills the shown columns in the grid's order; the grid drops its columns on the reset and
    /// takes copies of the added ones.
    /// </summary>
    private void ShowSelected()
    {
        ShownColumns.Clear();
        foreach (var column in AllColumns.Where(SelectedColumns.Contains))
            ShownColumns.Add(column);
    }
}
