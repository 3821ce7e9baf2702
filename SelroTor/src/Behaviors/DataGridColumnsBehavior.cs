/*
 * Lets a XAML-bound collection of column templates drive a DataGrid's columns. Setting the
 * attached property clears the grid, adds a fresh copy of each template, and subscribes a handler
 * that mirrors later adds, removes and resets onto the grid. The handler is also stored per grid
 * in a weak table, so the next change of the property can unsubscribe it from the previous
 * collection. Copies are built by CreateColumnFromTemplate, which carries over a fixed set of
 * properties for each supported column type and throws on any other type.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using XvisualControls.Controls;

namespace SelroTor.Behaviors
{
    /// <summary>
    /// Columns are never shared between the template collection and the grids; each grid holds only
    /// its own copies.
    /// </summary>
    public static class DataGridColumnsBehavior
    {
        // The handler each grid listens to its collection with, taken off when another collection is set.
        private static readonly ConditionalWeakTable<DataGrid, NotifyCollectionChangedEventHandler> Handlers = new();

        /// <summary>
        /// Attached property with a null default. Every change of its value runs
        /// OnBindableColumnsChanged.
        /// </summary>
        public static readonly DependencyProperty BindableColumnsProperty =
            DependencyProperty.RegisterAttached(
                "BindableColumns",
                typeof(ObservableCollection<DataGridColumn>),
                typeof(DataGridColumnsBehavior),
                new FrameworkPropertyMetadata(null, OnBindableColumnsChanged));

        public static ObservableCollection<DataGridColumn> GetBindableColumns(DependencyObject obj)
        {
            return (ObservableCollection<DataGridColumn>)obj.GetValue(BindableColumnsProperty);
        }

        public static void SetBindableColumns(DependencyObject obj, ObservableCollection<DataGridColumn> value)
        {
            obj.SetValue(BindableColumnsProperty, value);
        }

        private static void OnBindableColumnsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // On anything other than a DataGrid the value is stored but has no effect.
            if (d is not DataGrid dataGrid)
                return;

            // 清空现有列
            dataGrid.Columns.Clear();
            // The lookup is keyed by the grid, so it finds the handler stored by the last call.
            // The old handler is removed only when the old value is a collection and a handler was
            // recorded for this grid.
            if (e.OldValue is ObservableCollection<DataGridColumn> oldColumns && Handlers.TryGetValue(dataGrid, out var oldHandler))
                oldColumns.CollectionChanged -= oldHandler;

            if (e.NewValue is ObservableCollection<DataGridColumn> columns)
            {
                // Each template's copy in this grid, so a removed template takes its copy out.
                var copies = new Dictionary<DataGridColumn, DataGridColumn>();
                // 每次都重新创建列
                foreach (var template in columns)
                {
                    // The columns are copied rather than added as-is, so each grid gets its own
                    // column instances even when several grids share one template collection.
                    var newColumn = CreateColumnFromTemplate(template);
                    // Keys are template instances, so a template listed twice maps only to its
                    // latest copy.
                    copies[template] = newColumn;
                    dataGrid.Columns.Add(newColumn);
                }

                // 监听集合变化
                NotifyCollectionChangedEventHandler handler = (sender, args) =>
                {
                    // Later changes are copied the same way. Move and Replace actions are ignored.
                    if (args.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Add)
                    {
                        // NewItems holds the templates just added, and each one is cast to
                        // DataGridColumn.
                        foreach (DataGridColumn template in args.NewItems)
                        {
                            var newColumn = CreateColumnFromTemplate(template);
                            copies[template] = newColumn;
                            dataGrid.Columns.Add(newColumn);
                        }
                    }
                    else if (args.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Remove)
                    {
                        foreach (DataGridColumn template in args.OldItems)
                        {
                            // Remove returns false for a template that has no tracked copy, and
                            // the grid is then left unchanged.
                            if (copies.Remove(template, out var copy))
                                dataGrid.Columns.Remove(copy);
                        }
                    }
                    else if (args.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Reset)
                    {
                        // A Reset, as raised by Clear on the collection, drops every tracked copy
                        // and every grid column.
                        copies.Clear();
                        dataGrid.Columns.Clear();
                    }
                };
                // AddOrUpdate replaces any handler stored earlier for this grid, so the next
                // property change unhooks only the current one.
                Handlers.AddOrUpdate(dataGrid, handler);
                columns.CollectionChanged += handler;
            }
        }

        // 关键方法：克隆列实例
        private static DataGridColumn CreateColumnFromTemplate(DataGridColumn template)
        {
            // Cases are tried from top to bottom, and a column is copied as the first type it
            // matches. Properties not listed in a case keep their defaults on the copy.
            switch (template)
            {
                case DataGridTextColumn textCol:
                    // The copy reuses the template's binding and style objects rather than cloning
                    // them, so all copies of one template share them.
                    return new DataGridTextColumn
                    {
                        Header = textCol.Header,
                        Binding = textCol.Binding,
                        Width = textCol.Width,
                        MaxWidth = textCol.MaxWidth,
                        MinWidth = textCol.MinWidth,
                        IsReadOnly = textCol.IsReadOnly,
                        ElementStyle = textCol.ElementStyle,
                        EditingElementStyle = textCol.EditingElementStyle
                    };

                // Only the header, binding, width and element style are carried over, so settings
                // such as IsReadOnly or MinWidth on the template are lost.
                case DataGridCheckBoxColumn checkCol:
                    return new DataGridCheckBoxColumn
                    {
                        Header = checkCol.Header,
                        Binding = checkCol.Binding,
                        Width = checkCol.Width,
                        ElementStyle = checkCol.ElementStyle
                    };
                case DataGridPasswordColumn passwordCol:
                    return new DataGridPasswordColumn
                    {
                        Header = passwordCol.Header,
                        Binding = passwordCol.Binding,
                        Width = passwordCol.Width,
                        ElementStyle = passwordCol.ElementStyle,
                        MaskChar = passwordCol.MaskChar,
                        MaskLength = passwordCol.MaskLength,
                        ShowPlainText = passwordCol.ShowPlainText
                    };

                // The copy receives no text binding, only the items source and the selected-item
                // binding.
                case DataGridComboBoxColumn comboCol:
                    return new DataGridComboBoxColumn
                    {
                        Header = comboCol.Header,
                        Width = comboCol.Width,
                        ElementStyle = comboCol.ElementStyle,
                        ItemsSource = comboCol.ItemsSource,
                        SelectedItemBinding = comboCol.SelectedItemBinding
                    };
                case DataGridTemplateColumn templateCol:
                    // template.Header and templateCol.Header refer to the same object here.
                    return new DataGridTemplateColumn
                    {
                        Header = template.Header,
                        Width = templateCol.Width,
                        CellTemplate = templateCol.CellTemplate,
                        CellEditingTemplate = templateCol.CellEditingTemplate
                    };
                case DataGridMultiComboBoxColumn multiComboCol:
                    var multiComboBoxColumn = new DataGridMultiComboBoxColumn
                    {
                        Header = template.Header,
                        Width = multiComboCol.Width,
                        ItemsSource = multiComboCol.ItemsSource,
                        SelectedItemsPropertyName = multiComboCol.SelectedItemsPropertyName
                    };
                    // SelectedItems is bound two-way to the fixed path "RolesStrItems", not to a
                    // path taken from the template, and it updates on every change.
                    var binding = new Binding("RolesStrItems")
                    {
                        Mode = BindingMode.TwoWay,
                        UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
                    };
                    BindingOperations.SetBinding(multiComboBoxColumn, DataGridMultiComboBoxColumn.SelectedItemsProperty, binding);
                    return multiComboBoxColumn;

                default:
                    // The exception escapes from the initial loop or from the change handler. For
                    // example, with templates [Text, Unsupported, Text] the grid gets only the
                    // first copy.
                    throw new NotSupportedException($"Column type {template.GetType()} is not supported");
            }
        }
    }
}
