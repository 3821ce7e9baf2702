/*
 * Exposes a read-only title that a view model provides to its host.
 */
namespace ScadaAdminPresentation.ViewModels.Interfaces
{
    public interface ITitle
    {
        string Title { get; }
    }
}
