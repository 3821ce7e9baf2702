using System.Windows;
using System.Windows.Controls;

namespace XvisualControls.Controls
{
    /// <summary>
    /// A text column that shows MaskLength mask characters instead of the value, unless
    /// ShowPlainText is set; editing uses the plain text box.
    /// </summary>
    public class DataGridPasswordColumn : DataGridTextColumn
    {
        public char MaskChar { get; set; } = '*';

        public int MaskLength { get; set; } = 6;

        public bool ShowPlainText { get; set; }

        protected override FrameworkElement GenerateElement(DataGridCell cell, object dataItem)
        {
            if (ShowPlainText)
                return base.GenerateElement(cell, dataItem);

            return new TextBlock { Text = new string(MaskChar, MaskLength), Style = ElementStyle };
        }
    }
}
