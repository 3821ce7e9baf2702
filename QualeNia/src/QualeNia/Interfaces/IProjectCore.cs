/*
 * Opens a project from a file name and closes it, reporting through an out flag whether closing
 * was cancelled. It exposes the current project with change notification.
 */
using Scada.Admin.Project;
using Scada.Forms;
using System.ComponentModel;
using System.Windows.Controls;

namespace QualeNia.Interfaces;

public interface IProjectCore : INotifyPropertyChanged
{
    void CloseProject(out bool cancel);

    void OpenProject(string fileName);

    /// <summary>
    /// 项目是否已经打开
    /// </summary>
    bool HasOpenedProject { get; }
    /// <summary>
    /// 当前打开的项目
    /// </summary>
    ScadaProject CurrentProject { get; }

}
