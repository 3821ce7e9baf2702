using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using QualeNia.Interfaces;
using Scada.Admin.Interfaces;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms.Integration;
using Form = System.Windows.Forms.Form;
using DockStyle = System.Windows.Forms.DockStyle;
using FormBorderStyle = System.Windows.Forms.FormBorderStyle;

namespace SelroTor.Core;

/// <summary>
/// A document or tool pane of the main window's dock: a WinForms child form hosted in a
/// WindowsFormsHost, or a WPF element.
/// </summary>
public partial class XvisualView : ObservableObject, IXvisualView
{
    private readonly IDockManager dockManager;
    private IChildForm view;
    private UserControl controlWPF;
    private bool isModifiedWpf;

    [ObservableProperty]
    private bool _IsActive;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(DisplayTitle))]
    private string _Title;

    /// <summary>
    /// A child form (IChildForm) becomes View; any other element is shown as it is.
    /// </summary>
    public XvisualView(IDockManager dockManager, string contentId, string title, object control, object icon = null)
    {
        this.dockManager = dockManager;
        ContentId = contentId;
        Title = title;
        Icon = icon;
        if (control is IChildForm form)
            View = form;
        else if (control is UserControl userControl)
            ControlWPF = userControl;
        else
            Control = control;
    }

    public string ContentId { get; }

    public object Icon { get; }

    public object Control { get; private set; }

    public bool IsModified => view != null ? view.ChildFormTag?.Modified == true : isModifiedWpf;

    public IChildForm View
    {
        get => view;
        set
        {
            view = value;
            view.ChildFormTag ??= new ChildFormTag();
            view.ChildFormTag.ModifiedChanged += (_, _) => OnModifiedChanged();
            if (view is IDocumentForm documentForm)
                documentForm.PropertyChanged += DocumentForm_PropertyChanged;

            var form = (Form)view;
            form.TopLevel = false;
            form.FormBorderStyle = FormBorderStyle.None;
            form.Dock = DockStyle.Fill;
            form.Visible = true;
            Control = new WindowsFormsHost { Child = form };
        }
    }

    public UserControl ControlWPF
    {
        get => controlWPF;
        set
        {
            controlWPF = value;
            Control = value;
        }
    }

    /// <summary>
    /// The data context of a WPF element; a child form has none.
    /// </summary>
    public object ControlViewModel => (Control as FrameworkElement)?.DataContext;

    public string DisplayTitle => IsModified ? Title + " *" : Title;

    /// <summary>
    /// Saves a child form. WPF documents save through their own view models, which guard their
    /// closing (ICloseGuard).
    /// </summary>
    public void Save()
    {
        if (view != null)
            view.Save();
    }

    public void SetIsModified_WPF(bool isModified)
    {
        isModifiedWpf = isModified;
        OnModifiedChanged();
    }

    [RelayCommand]
    private void Close() => dockManager.CloseView(ContentId, out _);

    private void OnModifiedChanged()
    {
        OnPropertyChanged(nameof(IsModified));
        OnPropertyChanged(nameof(DisplayTitle));
    }

    private void DocumentForm_PropertyChanged(object sender, PropertyChangedEventArgs e)
    {
        if (e.PropertyName == nameof(IDocumentForm.Title))
            Title = ((IDocumentForm)sender).Title;
    }
}
