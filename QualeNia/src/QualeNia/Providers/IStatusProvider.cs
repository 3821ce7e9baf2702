/*
 * Holds status values: selected instance and profile with visibility flags, plus title and
 * culture.
 */
namespace QualeNia.Providers;

public interface IStatusProvider
{
    bool SelectedInstanceVisible { get; set; }

    string SelectedInstance { get; set; }

    bool SelectedProfileVisible { get; set; }

    string SelectedProfile { get; set; }

    string Title { get; set; }

    string Culture { get; set; }

}
