/*
 * Manages docked document views and tool panes in a WPF shell that hosts both WinForms child forms
 * and WPF controls. Views sit in an observable Documents collection, so bound UI is notified of
 * additions and removals. They can be added, activated, switched to or closed either by content ID
 * or by form. The close methods report through an out flag whether closing was cancelled.
 */
using Scada.Admin.Interfaces;
using Scada.Forms;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;

namespace QualeNia.Interfaces;

public interface IDockManager
{
    ObservableCollection<IXvisualView> Documents { get; }

    void AddView(object control, string title, string contentId, object icon = null);

    IChildForm ActiveForm { get; }

    IEnumerable<IChildForm> ChildForms { get; }

    void ActivateView(string contentId);

    void ActivateView(IChildForm form);

    void CloseView(string contentId, out bool cancel);

    void CloseView(IChildForm form, out bool cancel);

    void CloseAllViews(out bool cancel);

    void CloseViewAllButActive();

    bool HasView(string Id);

    void CloseStartPage();

    void SaveAll();

    void AddTool(UIElement content, string title);

    void AddTool<T>(string title) where T : UIElement;

    /// <summary>
    /// getContent supplies the view to show under key, and its result must be an IChildForm.
    /// </summary>
    void SwitchOrActiveWinform<T>(string key, Func<T> getContent, string title = null) where T : IChildForm;

    void SwitchOrActiveWPF<T>(string key, Func<T> getContent, string title) where T : FrameworkElement;

    void SwitchOrActiveWPF(string key, Type viewType, string title = null, params object[] parameters);

    UserControl GetViewByPrism(string title, string _ContentId, TreeNodeTag treeNode);



}
