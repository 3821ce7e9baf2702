/*
 * Singleton IEditorFactory that opens a scheme editor form for ViewMeta nodes and passes each new
 * form the container it was built with.
 */
using Scada.CustomDataExt.Models;
using Scada.Admin.Extensions.ExtSchemeEditor.Forms;
using Scada.Admin.Interfaces;
using QualeNia.AutoRegister;
using QualeNia.AutoRegister.Attributes;
using QualeNia.Interfaces;
using DryIoc;

namespace SelroTor.Commons
{
    [RegisterAsService(Lifetime.Singleton, typeof(IEditorFactory))]
    public class FrmSchemeEditorFactory : IEditorFactory
    {
        private IContainer container;
        public FrmSchemeEditorFactory(IContainer container) {
            this.container = container;
        }
        public IChildForm CreateEditor(object node)
        {
            if(node is ViewMeta meta)
            {
                return new Scada.Admin.Extensions.ExtSchemeEditor.Forms.FrmSchemeEditor(meta, container);
            }
            // Callers get null for any node that is not a ViewMeta and must check for it.
            return null;
        }
    }
}
