/*
 * Lets a data grid cell show and edit a set of choices kept in a list property of the row item,
 * found by reflection. Display mode joins the list into comma-separated text. Edit mode shows a
 * multi-select list box over ItemsSource and writes its selection back into that same list on
 * every change. When the row has no such list, the editor shows the choices but saves nothing.
 */
using System.Collections;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace XvisualControls.Controls
{
    /// <summary>
    /// A column whose cells pick several items of ItemsSource. The picked items are kept in the
    /// row's list property that SelectedItemsProperty is bound to (or SelectedItemsPropertyName
    /// names); the list is changed in place.
    /// </summary>
    public class DataGridMultiComboBoxColumn : DataGridColumn
    {
        public static readonly DependencyProperty SelectedItemsProperty = DependencyProperty.Register(
            "SelectedItems", typeof(IList), typeof(DataGridMultiComboBoxColumn));

        public IEnumerable ItemsSource { get; set; }

        public string SelectedItemsPropertyName { get; set; }

        /// <summary>
        /// A binding path takes precedence over SelectedItemsPropertyName. Only the path text is
        /// used, as a single property name, so a dotted path such as "Order.Tags" finds no property
        /// and the cell shows as empty.
        /// </summary>
        private string SelectedItemsPath =>
            BindingOperations.GetBinding(this, SelectedItemsProperty)?.Path?.Path ?? SelectedItemsPropertyName;

        protected override FrameworkElement GenerateElement(DataGridCell cell, object dataItem)
        {
            var selected = GetRowList(dataItem);
            return new TextBlock { Text = selected == null ? "" : string.Join(", ", selected.Cast<object>()) };
        }

        protected override FrameworkElement GenerateEditingElement(DataGridCell cell, object dataItem)
        {
            var selected = GetRowList(dataItem);
            var listBox = new ListBox { ItemsSource = ItemsSource, SelectionMode = SelectionMode.Multiple };
            if (selected != null)
            {
                foreach (var item in ItemsSource ?? Array.Empty<object>())
                {
                    if (selected.Contains(item))
                        listBox.SelectedItems.Add(item);
                }
                listBox.SelectionChanged += (_, _) =>
                {
                    // Each change clears the row's list and refills it from the selection. Items
                    // that were in the list but are absent from ItemsSource are lost at the first
                    // change.
                    selected.Clear();
                    foreach (var item in listBox.SelectedItems)
                        selected.Add(item);
                };
            }
            return listBox;
        }

        private IList GetRowList(object dataItem)
        {
            if (dataItem == null || string.IsNullOrEmpty(SelectedItemsPath))
                return null;
            return dataItem.GetType().GetProperty(SelectedItemsPath)?.GetValue(dataItem) as IList;
        }
    }
}
