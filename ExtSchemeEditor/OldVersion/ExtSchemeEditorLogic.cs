/*
 * Registers a scheme-view editor extension for files with the xsv extension and opens each one in
 * a FrmSchemeEditor form. When the main form loads, the extension unsubscribes and asks
 * WebView2Factory to start building a control, so the first editor tab gets one that is already
 * warming up.
 */
using WinControls;
using Scada.Admin.Extensions.ExtSchemeEditor.Forms;

namespace Scada.Admin.Extensions.ExtSchemeEditor
{
    public class ExtSchemeEditorLogic : ExtensionLogic
    {
        public ExtSchemeEditorLogic(IAdminContext adminContext) : base(adminContext)
        {
            Admin.EventAggregator.MainFormLoaded += OnMainFormLoaded;
        }

        private void OnMainFormLoaded(object? sender, EventArgs e)
        {
            // Unsubscribing first means the warm-up runs once, even if the event is raised again.
            Admin.EventAggregator.MainFormLoaded -= OnMainFormLoaded;

            // Warm up WebView2 to avoid delay when opening a new tab.
            WebView2Factory.Instance.InitializeNextWebView();
        }

        public override ICollection<string> FileExtensions => ["xsv"];

        public override string Code => "ExtSchemeEditor";

        public override string Name => "Scheme Editor";

        public override string Descr => "The extension provides an editor for creating scheme views.Based on web.";

        public override Form GetEditorForm(string fileName)
        {
            return new FrmSchemeEditor(AdminContext, fileName);
        }
    }
}
