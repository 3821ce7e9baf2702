using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace XvisualControls.Controls
{
    /// <summary>
    /// A bound column that shows MaskLength mask characters instead of the value, unless
    /// ShowPlainText is set; editing uses a plain text box.
    /// </summary>
    public class DataGridPasswordColumn : DataGridBoundColumn
    {
        public char MaskChar { get; set; } = '*';

        public int MaskLength { get; set; } = 6;

        public bool ShowPlainText { get; set; }

        protected override FrameworkElement GenerateElement(DataGridCell cell, object dataItem)
        {
            var textBlock = new TextBlock { Style = ElementStyle };
            if (!ShowPlainText)
                textBlock.Text = new string(MaskChar, MaskLength);
            else if (Binding != null)
                BindingOperations.SetBinding(textBlock, TextBlock.TextProperty, Binding);
            return textBlock;
        }

        protected override FrameworkElement GenerateEditingElement(DataGridCell cell, object dataItem)
        {
            var textBox = new TextBox { Style = EditingElementStyle };
            if (Binding != null)
                BindingOperations.SetBinding(textBox, TextBox.TextProperty, Binding);
            return textBox;
        }
    }
}
