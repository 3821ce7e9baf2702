/*
 * Builds a child-form editor from an untyped node object.
 */
using Scada.Admin.Interfaces;
using Scada.Forms;

namespace QualeNia.Interfaces;

public interface IEditorFactory
{
    IChildForm CreateEditor(object node); // 根据节点类型创建编辑器
}
