/*
 * Describes one docked view that holds either a WinForms child form or a WPF user control,
 * together with its view model, content ID, title, display title, and active and modified state.
 * IsModified cannot be set through the property, so SetIsModified_WPF is the setter this interface
 * offers.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using Scada.Admin.Interfaces;
using System.ComponentModel;
using System.Windows.Controls;

namespace QualeNia.Interfaces;

public interface IXvisualView : INotifyPropertyChanged
{
    string ContentId { get; }

    bool IsActive { get; set; }

    object Control { get; }

    bool IsModified { get; }

    /// <summary>
    /// 绑定WinForm窗口
    /// </summary>
    IChildForm View { get; set; }
    /// <summary>
    /// 绑定 WPF窗口
    /// </summary>
    UserControl ControlWPF { get; set; }

    object ControlViewModel { get; }

    string Title { get; }

    string DisplayTitle { get; }

    void Save();

    void SetIsModified_WPF(bool isModified);
}
