// Stand-in for AvalonDock's DockingManager: documents as tabs beside a column of anchorable (tool) panes, both filled from bound collections; removing an anchorable from its collection raises AnchorableClosed.
using System.Collections;
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

[assembly: XmlnsDefinition("https://github.com/Dirkster99/AvalonDock", "AvalonDock")]

namespace AvalonDock
{
    /// <summary>
    /// Carries no data in this stub, unlike AvalonDock's AnchorableClosedEventArgs, which exposes
    /// the closed anchorable.
    /// </summary>
    public class AnchorableClosedEventArgs : EventArgs
    {
    }

    /// <summary>
    /// The items of DocumentsSource and AnchorablesSource are shown as tabs: their headers through
    /// DocumentHeaderTemplate and AnchorableHeaderTemplate, their content through LayoutItemTemplate.
    /// ActiveContent is the selected document.
    /// </summary>
    public class DockingManager : DockPanel
    {
        public static readonly DependencyProperty DocumentsSourceProperty = DependencyProperty.Register(
            nameof(DocumentsSource), typeof(IEnumerable), typeof(DockingManager),
            new PropertyMetadata(null, (d, e) => ((DockingManager)d).documentPane.ItemsSource = (IEnumerable)e.NewValue));

        public static readonly DependencyProperty AnchorablesSourceProperty = DependencyProperty.Register(
            nameof(AnchorablesSource), typeof(IEnumerable), typeof(DockingManager),
            new PropertyMetadata(null, (d, e) => ((DockingManager)d).OnAnchorablesSourceChanged(e)));

        /// <summary>
        /// Here ActiveContent follows only the document tabs. In AvalonDock, an activated
        /// anchorable also becomes ActiveContent.
        /// </summary>
        public static readonly DependencyProperty ActiveContentProperty = DependencyProperty.Register(
            nameof(ActiveContent), typeof(object), typeof(DockingManager),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                (d, e) => ((DockingManager)d).documentPane.SelectedItem = e.NewValue));

        public static readonly DependencyProperty DocumentHeaderTemplateProperty = DependencyProperty.Register(
            nameof(DocumentHeaderTemplate), typeof(DataTemplate), typeof(DockingManager),
            new PropertyMetadata(null, (d, e) => ((DockingManager)d).documentPane.ItemTemplate = (DataTemplate)e.NewValue));

        public static readonly DependencyProperty AnchorableHeaderTemplateProperty = DependencyProperty.Register(
            nameof(AnchorableHeaderTemplate), typeof(DataTemplate), typeof(DockingManager),
            new PropertyMetadata(null, (d, e) => ((DockingManager)d).anchorablePane.ItemTemplate = (DataTemplate)e.NewValue));

        public static readonly DependencyProperty LayoutItemTemplateProperty = DependencyProperty.Register(
            nameof(LayoutItemTemplate), typeof(DataTemplate), typeof(DockingManager),
            new PropertyMetadata(null, (d, e) =>
            {
                var manager = (DockingManager)d;
                manager.documentPane.ContentTemplate = manager.anchorablePane.ContentTemplate = (DataTemplate)e.NewValue;
            }));

        private readonly TabControl anchorablePane = new() { Width = 280 };
        private readonly TabControl documentPane = new();

        public DockingManager()
        {
            SetDock(anchorablePane, Dock.Left);
            Children.Add(anchorablePane);
            Children.Add(documentPane);
            documentPane.SelectionChanged += (_, e) =>
            {
                // Selection changes of lists inside a document bubble up through the pane too.
                if (e.OriginalSource == documentPane)
                    ActiveContent = documentPane.SelectedItem;
            };
        }

        public event EventHandler<AnchorableClosedEventArgs> AnchorableClosed;

        public IEnumerable DocumentsSource
        {
            get => (IEnumerable)GetValue(DocumentsSourceProperty);
            set => SetValue(DocumentsSourceProperty, value);
        }

        public IEnumerable AnchorablesSource
        {
            get => (IEnumerable)GetValue(AnchorablesSourceProperty);
            set => SetValue(AnchorablesSourceProperty, value);
        }

        public object ActiveContent
        {
            get => GetValue(ActiveContentProperty);
            set => SetValue(ActiveContentProperty, value);
        }

        public DataTemplate DocumentHeaderTemplate
        {
            get => (DataTemplate)GetValue(DocumentHeaderTemplateProperty);
            set => SetValue(DocumentHeaderTemplateProperty, value);
        }

        public DataTemplate AnchorableHeaderTemplate
        {
            get => (DataTemplate)GetValue(AnchorableHeaderTemplateProperty);
            set => SetValue(AnchorableHeaderTemplateProperty, value);
        }

        public DataTemplate LayoutItemTemplate
        {
            get => (DataTemplate)GetValue(LayoutItemTemplateProperty);
            set => SetValue(LayoutItemTemplateProperty, value);
        }

        private void OnAnchorablesSourceChanged(DependencyPropertyChangedEventArgs e)
        {
            if (e.OldValue is INotifyCollectionChanged oldSource)
                oldSource.CollectionChanged -= Anchorables_CollectionChanged;
            if (e.NewValue is INotifyCollectionChanged newSource)
                newSource.CollectionChanged += Anchorables_CollectionChanged;
            anchorablePane.ItemsSource = (IEnumerable)e.NewValue;
            anchorablePane.SelectedIndex = 0;
        }

        /// <summary>
        /// This stub raises AnchorableClosed only when items are removed from AnchorablesSource,
        /// once per removed item. AvalonDock raises it when the user closes an anchorable through
        /// its own UI.
        /// </summary>
        private void Anchorables_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.Action == NotifyCollectionChangedAction.Remove)
            {
                foreach (object anchorable in e.OldItems)
                    AnchorableClosed?.Invoke(this, new AnchorableClosedEventArgs());
            }
            if (anchorablePane.SelectedIndex < 0)
                anchorablePane.SelectedIndex = 0;
        }
    }
}
