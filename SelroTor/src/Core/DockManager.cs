/*
 * Keeps the dock's two observable lists of views, documents and tool panes, plus the active
 * document. Callers open views through AddView or through the SwitchOrActive methods, which first
 * look for an existing view by content id and activate it instead of creating a second one. Every
 * close goes through the private Close method, which asks the view model's guard, offers to save a
 * modified view, removes the view, closes its form, disposes its view model and announces the
 * close on the messenger.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Messaging;
using DryIoc;
using QualeNia.AutoRegister;
using QualeNia.AutoRegister.Attributes;
using QualeNia.Interfaces;
using QualeNia.Language;
using Scada.Admin.Interfaces;
using Scada.Forms;
using SelroTor.Models;
using SelroTor.ViewManagers;
using SelroTor.ViewModels.Messages.DocumentMessage;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using Form = System.Windows.Forms.Form;

namespace SelroTor.Core;

/// <summary>
/// The documents and tool panes of the main window's dock, which binds to Documents, Tools and
/// ActiveDocument. Views are keyed by their content id.
/// </summary>
[RegisterAsService(Lifetime.Singleton, typeof(IDockManager))]
public partial class DockManager : ObservableObject, IDockManager
{
    /// <summary>
    /// The content id of the start page.
    /// </summary>
    public const string StartPageId = "StartPage";

    private readonly IContainer container;
    private readonly IMessenger messenger;
    private readonly WindowManager windowManager;
    private readonly ILanguageDictionary lang;

    /// <summary>
    /// Setting ActiveDocument runs OnActiveDocumentChanged, which keeps each view's IsActive flag
    /// in step with it.
    /// </summary>
    [ObservableProperty]
    private IXvisualView _ActiveDocument;

    public DockManager(IContainer container, IMessenger messenger, WindowManager windowManager, ILanguageManager languageManager)
    {
        this.container = container;
        this.messenger = messenger;
        this.windowManager = windowManager;
        lang = languageManager["SelroTor"];
    }

    public ObservableCollection<IXvisualView> Documents { get; } = [];

    /// <summary>
    /// The tool panes beside the documents, such as the project tree.
    /// </summary>
    public ObservableCollection<IXvisualView> Tools { get; } = [];

    public IChildForm ActiveForm => ActiveDocument?.View;

    /// <summary>
    /// Only child-form documents appear here; WPF documents have no View and are skipped. The
    /// result is a copied list, not a live view of Documents.
    /// </summary>
    public IEnumerable<IChildForm> ChildForms => Documents.Where(d => d.View != null).Select(d => d.View).ToList();

    public void AddView(object control, string title, string contentId, object icon = null)
    {
        // No duplicate check is made here, and lookups by content id find the first match. Callers
        // that want one view per key use the SwitchOrActive methods.
        var document = new XvisualView(this, contentId, title, control, icon);
        Documents.Add(document);
        ActiveDocument = document;
    }

    public void ActivateView(string contentId)
    {
        var document = Documents.FirstOrDefault(d => d.ContentId == contentId);
        if (document != null)
            ActiveDocument = document;
    }

    public void ActivateView(IChildForm form)
    {
        var document = Documents.FirstOrDefault(d => d.View == form);
        if (document != null)
            ActiveDocument = document;
    }

    public void CloseView(string contentId, out bool cancel)
    {
        cancel = false;
        // Documents are searched before tools, so a tool is closed only when no document has the
        // same content id.
        var view = Documents.FirstOrDefault(d => d.ContentId == contentId) ?? Tools.FirstOrDefault(d => d.ContentId == contentId);
        if (view != null)
            Close(view, out cancel);
    }

    public void CloseView(IChildForm form, out bool cancel)
    {
        cancel = false;
        var document = Documents.FirstOrDefault(d => d.View == form);
        if (document != null)
            Close(document, out cancel);
    }

    public void CloseAllViews(out bool cancel)
    {
        cancel = false;
        // The loop runs over a copy because Close removes the document from Documents. The first
        // refusal stops the loop, so documents already closed stay closed and the rest stay open.
        foreach (var document in Documents.ToList())
        {
            Close(document, out cancel);
            if (cancel)
                return;
        }
    }

    public void CloseViewAllButActive()
    {
        // The active document is read when the copy is made. A refusal stops the loop, but it is
        // not reported to the caller.
        foreach (var document in Documents.Where(d => d != ActiveDocument).ToList())
        {
            Close(document, out bool cancel);
            if (cancel)
                return;
        }
    }

    /// <summary>
    /// Only documents are checked, not tools.
    /// </summary>
    public bool HasView(string Id) => Documents.Any(d => d.ContentId == Id);

    public void CloseStartPage() => CloseView(StartPageId, out _);

    public void SaveAll()
    {
        // XvisualView.Save saves only child forms, so a modified WPF document is left to its own
        // view model.
        foreach (var document in Documents.Where(d => d.IsModified))
            document.Save();
    }

    /// <summary>
    /// A tool's title doubles as its content id, so CloseView finds a tool by its title.
    /// </summary>
    public void AddTool(UIElement content, string title) => Tools.Add(new XvisualView(this, title, title, content));

    public void AddTool<T>(string title) where T : UIElement => AddTool(container.Resolve<T>(), title);

    public void SwitchOrActiveWinform<T>(string key, Func<T> getContent, string title = null) where T : IChildForm
    {
        // When the key is already open, getContent is not called at all.
        if (HasView(key))
        {
            ActivateView(key);
            return;
        }
        T form = getContent();
        // A null form adds nothing. The title is the given one, else the form's own Title, else
        // the key. For example, key "Channels" with no title and a plain child form gives the
        // title "Channels".
        if (form != null)
            AddView(form, title ?? (form as IDocumentForm)?.Title ?? key, key);
    }

    public void SwitchOrActiveWPF<T>(string key, Func<T> getContent, string title) where T : FrameworkElement
    {
        if (HasView(key))
            ActivateView(key);
        else
            AddView(getContent(), title, key);
    }

    /// <summary>
    /// Resolves the view from the container, so its registration binds its view model, and hands
    /// the parameters to a view model that takes them (IViewModelParams).
    /// </summary>
    public void SwitchOrActiveWPF(string key, Type viewType, string title = null, params object[] parameters)
    {
        SwitchOrActiveWPF(key, () =>
        {
            var view = (FrameworkElement)container.Resolve(viewType);
            // The parameters are set before the view is added to the dock.
            if (view.DataContext is IViewModelParams viewModelParams)
                viewModelParams.Params = parameters;
            return view;
        }, title ?? key);
    }

    /// <summary>
    /// Opens the view whose type the tree node's tag holds, with the tag as its parameter, and
    /// returns it.
    /// </summary>
    public UserControl GetViewByPrism(string title, string _ContentId, TreeNodeTag treeNode)
    {
        SwitchOrActiveWPF(_ContentId, (Type)treeNode.RelatedObject, title, treeNode);
        // ControlWPF is null when the resolved view is not a UserControl.
        return Documents.First(d => d.ContentId == _ContentId).ControlWPF;
    }

    /// <summary>
    /// A view model guarding its closing (ICloseGuard) may refuse; a modified child form asks
    /// whether to save first. Cancel is set when the view stays open.
    /// </summary>
    private void Close(IXvisualView view, out bool cancel)
    {
        cancel = false;
        // The closing message goes out before the guard is asked, so it is sent even when the
        // close is then refused.
        messenger.Send(new DocumentClosingMessage(view.ContentId));

        if (view.ControlViewModel is ICloseGuard closeGuard)
        {
            var (canClose, message) = closeGuard.CanClose();
            if (!canClose)
            {
                if (!string.IsNullOrEmpty(message))
                    windowManager.ShowMessage(message, view.Title);
                cancel = true;
                return;
            }
        }

        if (view.IsModified)
        {
            // Cancel keeps the view open, Yes saves and then closes, and No closes without saving.
            var result = windowManager.ShowMessage(string.Format(lang["SaveChangesOf"], view.Title), view.Title, MessageViewType.YesNoCancelType);
            if (result == MessageViewResult.CancelResult)
            {
                cancel = true;
                return;
            }
            if (result == MessageViewResult.YesResult)
                view.Save();
        }

        // A view that is not a document is removed from the tools.
        if (!Documents.Remove(view))
            Tools.Remove(view);
        // The form is closed only after the view has left the dock. The closed message still
        // carries the form so that receivers can tell which one it was.
        if (view.View is Form form)
            form.Close();
        if (view.ControlViewModel is IDisposable disposable)
            disposable.Dispose();
        messenger.Send(new DocumentClosedMessage(view.ContentId, view.View));
    }

    partial void OnActiveDocumentChanged(IXvisualView oldValue, IXvisualView newValue)
    {
        if (oldValue != null)
            oldValue.IsActive = false;
        if (newValue != null)
            newValue.IsActive = true;
    }
}
