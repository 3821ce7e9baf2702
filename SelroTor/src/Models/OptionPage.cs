namespace SelroTor.Models;

/// <summary>
/// A page of the application options: its title and the view showing it.
/// </summary>
public class OptionPage(string title, Type viewType)
{
    public string Title { get; } = title;
    public Type ViewType { get; } = viewType;
}
