/*
 * View model for the placeholder control: on construction it loads that control's language
 * dictionary and takes the not-selected label text from it.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using DryIoc;

namespace Scada.Comm.Drivers.DrvOpcUa.View.ViewModels.UserControls
{
    public partial class CtrlEmptyItemViewModel : SelroTor.ViewModels.ViewModelBase
    {
        [ObservableProperty]
        private string _EmptySelectItem;
        public CtrlEmptyItemViewModel()
        {
            // The language manager comes from the shared DryIoc container and is indexed by the
            // control's full type name to get its dictionary.
            LangCtrlEmptyItem = SelroTor.ViewModels.IOCHelper.Container.Resolve<QualeNia.Language.ILanguageManager>()["Scada.Comm.Drivers.DrvOpcUa.View.Controls.CtrlEmptyItem"];
            EmptySelectItem = LangCtrlEmptyItem["lblNotSelected"];
        }
        public QualeNia.Language.ILanguageDictionary LangCtrlEmptyItem { get; set; }
    }
}
