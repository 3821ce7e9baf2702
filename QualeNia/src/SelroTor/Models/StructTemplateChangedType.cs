/*
 * Enumerations naming template kinds and the ways a structure template set changes.
 */
namespace SelroTor.Models
{
    public enum TemplateType
    { 
        StructType=0,
        MaterialListType
    }

    public enum StructTemplateChangedType
    { 
        ChangedTemplateName=0,
        AddTemplate,
        RemoveTemplate
    }
}
