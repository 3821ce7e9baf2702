/*
 * Tree node for a file, with the FileInfo, a display title and a check flag as observable
 * properties, and child nodes in a collection.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using SelroTor.ViewModels;
using System.Collections.ObjectModel;
using System.IO;
using System.Windows;

namespace ScadaAdminPresentation.Models;

public partial class AssetsNode : ViewModelBase
{
    public AssetsNode(FileInfo fileInfo)
    {
        FileInfo = fileInfo;
        // Title is copied once from the file name, for example "log.txt", so assigning a different
        // FileInfo later leaves the title unchanged.
        Title = fileInfo.Name;
    }

    public ObservableCollection<AssetsNode> Children { get; set; }

    [ObservableProperty]
    private FileInfo fileInfo;

    [ObservableProperty]
    private string title;

    [ObservableProperty]
    private bool isChecked;
}
