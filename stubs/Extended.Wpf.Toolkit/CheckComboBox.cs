// Stand-in for Extended.Wpf.Toolkit's CheckComboBox: a list in which several items are checked at once, kept in step with a bound list (SelectedItemsOverride), raising ItemSelectionChanged for each item the user checks or unchecks.
using System.Collections;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using Xceed.Wpf.Toolkit.Primitives;

[assembly: XmlnsDefinition("http://schemas.xceed.com/wpf/xaml/toolkit", "Xceed.Wpf.Toolkit")]

namespace Xceed.Wpf.Toolkit.Primitives
{
    /// <summary>
    /// Empty in this stub. The toolkit's ItemSelectionChangedEventArgs tells which item changed and
    /// whether it is now selected.
    /// </summary>
    public class ItemSelectionChangedEventArgs : EventArgs
    {
    }
}

namespace Xceed.Wpf.Toolkit
{
    /// <summary>
    /// Here this is a plain, always-visible multi-select list box, without the toolkit control's
    /// drop-down and summary text.
    /// </summary>
    public class CheckComboBox : ListBox
    {
        public static readonly DependencyProperty SelectedItemsOverrideProperty = DependencyProperty.Register(
            nameof(SelectedItemsOverride), typeof(IList), typeof(CheckComboBox),
            new PropertyMetadata(null, (d, _) => ((CheckComboBox)d).SelectFromOverride()));

        private bool selecting;

        public CheckComboBox()
        {
            SelectionMode = SelectionMode.Multiple;
        }

        public event EventHandler<ItemSelectionChangedEventArgs> ItemSelectionChanged;

        /// <summary>
        /// The checked items; the control adds and removes items of this list as they are checked.
        /// </summary>
        public IList SelectedItemsOverride
        {
            get => (IList)GetValue(SelectedItemsOverrideProperty);
            set => SetValue(SelectedItemsOverrideProperty, value);
        }

        protected override void OnItemsSourceChanged(IEnumerable oldValue, IEnumerable newValue)
        {
            base.OnItemsSourceChanged(oldValue, newValue);
            SelectFromOverride();
        }

        protected override void OnSelectionChanged(SelectionChangedEventArgs e)
        {
            base.OnSelectionChanged(e);
            if (selecting)
                return;

            IList checkedItems = SelectedItemsOverride;
            foreach (object item in e.RemovedItems)
            {
                checkedItems?.Remove(item);
                ItemSelectionChanged?.Invoke(this, new ItemSelectionChangedEventArgs());
            }
            foreach (object item in e.AddedItems)
            {
                if (checkedItems != null && !checkedItems.Contains(item))
                    checkedItems.Add(item);
                ItemSelectionChanged?.Invoke(this, new ItemSelectionChangedEventArgs());
            }
        }

        private void SelectFromOverride()
        {
            selecting = true;
            try
            {
                SelectedItems.Clear();
                if (SelectedItemsOverride != null)
                {
                    foreach (object item in Items)
                    {
                        if (SelectedItemsOverride.Contains(item))
                            SelectedItems.Add(item);
                    }
                }
            }
            finally
            {
                selecting = false;
            }
        }
    }
}
