/*
 * Code-behind for the data storage settings view. It filters keystrokes so IP boxes accept only
 * dotted octets up to 255 and numeric boxes only digits. Clicking a tab header or pressing Enter
 * moves focus to a sink element. When a MessageDataConfigVerify arrives through the messenger, the
 * box matching the reported error gets focus.
 */
using CommunityToolkit.Mvvm.Messaging;
using System.Text.RegularExpressions;
using System.Windows.Controls;
using System.Windows.Input;
using QualeNia.AutoRegister.Attributes;
using SelroTor.Messages;
using SelroTor.ViewModels.ServerConfig;

namespace SelroTor.Views.ServerConfig
{
    /// <summary>
    ///     DataStorageConfigView.xaml 的交互逻辑
    /// </summary>
    [RegisterAsView(typeof(DataStorageConfigViewModel))]
    public partial class DataStorageConfigView : UserControl
    {
        public DataStorageConfigView()
        {
            InitializeComponent();
            // The weak registration passes the view in as recipient instead of capturing it, so
            // the messenger does not keep the view alive.
            WeakReferenceMessenger.Default.Register<DataStorageConfigView, MessageDataConfigVerify>
                (this, (recipient, message) => { recipient.FocusErrorField(message); });
        }

        private void IpTextBox_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            TextBox box = sender as TextBox;
            // The check runs on the text as it would read with the new input placed at the caret,
            // allowing up to four dot-separated groups of at most three digits.
            if (!Regex.IsMatch(box.Text.Insert(box.CaretIndex, e.Text), @"^([0-9]{1,3}\.){0,3}[0-9]{0,3}$"))
            {
                e.Handled = true;
                return;
            }

            if (e.Text != ".")
            {
                string segment = GetCurrentSegment(box);
                // With the segment "25", typing "5" gives 255 and is allowed, but typing "6" gives
                // 256 and is blocked. An empty segment always accepts a digit.
                if (segment.Length >= 3 || (segment.Length > 0 && int.Parse(segment + e.Text) > 255))
                {
                    e.Handled = true;
                }
            }
        }

        /// <summary>
        /// Returns the characters between the last dot before the caret and the caret itself, so
        /// for "192.16" with the caret at the end it returns "16".
        /// </summary>
        private string GetCurrentSegment(TextBox textBox)
        {
            string text = textBox.Text.Substring(0, textBox.CaretIndex);
            int lastDotIndex = text.LastIndexOf('.');
            if (lastDotIndex != -1)
            {
                return text.Substring(lastDotIndex + 1);
            }

            return text;
        }

        private void NumberValidationTextBox(object sender, TextCompositionEventArgs e)
        {
            Regex regex = new Regex("[^0-9]+");
            e.Handled = regex.IsMatch(e.Text);
        }

        private void TabItem_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            // Only clicks on the tab item itself, not on its content, move focus away from the
            // field being edited.
            if (e.OriginalSource == sender)
            {
                focusSink.Focus();
            }
        }

        private void Grid_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
                focusSink.Focus();
        }


        private void FocusErrorField(MessageDataConfigVerify messageData)
        {
            // Each error type sets the caret at the start of its box. Any other type leaves focus
            // where it is.
            switch (messageData.dataErrorType)
            {
                case DataErrorType.StatisticalStorageAddressNull:
                    StatisticalAddress.Focus();
                    StatisticalAddress.CaretIndex = 0;
                    break;
                case DataErrorType.StatisticalStoragePortNull:
                    StatisticalPort.Focus();
                    StatisticalPort.CaretIndex = 0;
                    break;
                case DataErrorType.StatisticalStorageDataBaseNull:
                    StatisticalStorageDataBase.Focus();
                    StatisticalStorageDataBase.CaretIndex = 0;
                    break;
                case DataErrorType.RealTimeStoringAddressNull:
                    dbAddress.Focus();
                    dbAddress.CaretIndex = 0;
                    break;
                case DataErrorType.RealTimeStoringDataBaseNull:
                    realTimeDataBase.Focus();
                    realTimeDataBase.CaretIndex = 0;
                    break;
            }
        }
    }
}
