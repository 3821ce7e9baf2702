/*
 * Pairs a WPF text box with the text meant for it, so both travel together as one object.
 */
using System.Windows.Controls;

namespace SelroTor.ViewModels.SystemConfig {
    public class InsertTextParameters {
        public TextBox TargetTextBox { get; set; }
        public string TextToInsert { get; set; }

        public InsertTextParameters(TextBox textBox, string text) {
            TargetTextBox = textBox;
            TextToInsert = text;
        }
    }
}
