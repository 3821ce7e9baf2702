/*
 * Where a dragged node lands relative to the drop target.
 */
namespace ScadaAdminPresentation.Models.Enums
{
    public enum DragDropPosition
    {
        OnNode = 0,
        BeforeNode = -1,
        AfterNode = 1
    }
}
