/*
 * Edit states for an item. NoChange is zero, so it is the default value.
 */
namespace SelroTor.Models
{
    public enum EditType
    {
        NoChange = 0, AddNew, Edited, Remove
    }
}
