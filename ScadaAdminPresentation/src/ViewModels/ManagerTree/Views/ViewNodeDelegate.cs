/*
 * Declares a check over a view node that yields a flag together with a string.
 */
using ScadaAdminPresentation.Models;

namespace ScadaAdminPresentation.ViewModels.ManagerTree.Views
{
    public delegate (bool, string) CanExecuteDelegate(ViewNode data);
}
