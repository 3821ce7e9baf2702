/*
 * Alarm edit window, registered as the view for AlarmEditViewModel, that closes itself whenever a
 * MessageAlarmEditClose arrives on the shared messenger, whatever the message holds.
 */
using CommunityToolkit.Mvvm.Messaging;
using System.CodeDom.Compiler;
using System.Windows;
using System.Windows.Markup;
using QualeNia.AutoRegister.Attributes;
using SelroTor.Messages;
using SelroTor.ViewModels.SystemConfig;

namespace SelroTor.Views.SystemConfig
{
    [RegisterAsView(typeof(AlarmEditViewModel))]
    /// <summary>
    /// AlarmEditView.xaml 的交互逻辑
    /// </summary>
    public partial class AlarmEditView : Window
    {
        public AlarmEditView()
        {
            InitializeComponent();
            // The weak registration does not keep the window alive, and the handler receives the
            // recipient instead of capturing this; every open instance gets the message and
            // closes.
            WeakReferenceMessenger.Default.Register<AlarmEditView, MessageAlarmEditClose>(this, (recipient, message) =>
            {
                recipient.CloseWin(message);
            });
        }
        private void CloseWin(MessageAlarmEditClose editClose)
        {
            this.Close();
        }
    }
}
