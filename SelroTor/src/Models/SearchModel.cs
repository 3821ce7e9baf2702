/*
 * Holds observable search text and its watermark for binding a search box.
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace SelroTor.Models;

public partial class SearchModel:ObservableObject
{
    [ObservableProperty]
    private string _SearchText;
    [ObservableProperty]
    private string _Watermark;
}
