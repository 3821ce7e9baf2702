using CommunityToolkit.Mvvm.ComponentModel;
using System.Collections.ObjectModel;

namespace SelroTor.Models;

/// <summary>
/// A user as the users grid edits it; RolesStrItems names the user's roles.
/// </summary>
public partial class UserModel : ObservableObject
{
    [ObservableProperty]
    private int _ID;

    [ObservableProperty]
    private string _Name;

    [ObservableProperty]
    private string _DisplayName;

    /// <summary>
    /// The stored SHA-256 hash, or the new password typed over it.
    /// </summary>
    [ObservableProperty]
    private string _Password;

    [ObservableProperty]
    private bool _Enabled = true;

    [ObservableProperty]
    private string _Descr;

    [ObservableProperty]
    private int _RoleID;

    [ObservableProperty]
    private ObservableCollection<string> _RolesStrItems = [];

    /// <summary>
    /// Added in the grid and not stored yet.
    /// </summary>
    public bool IsAddNew { get; set; }

    public bool SameAs(UserModel other) =>
        ID == other.ID && Name == other.Name && DisplayName == other.DisplayName && Password == other.Password &&
        Enabled == other.Enabled && Descr == other.Descr && RolesStrItems.SequenceEqual(other.RolesStrItems);
}
