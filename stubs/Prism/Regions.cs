// Stand-in for Prism's region manager: the IDE only receives it (ApplicationOptionsViewModel's constructor) and calls none of its members.
namespace Prism.Navigation.Regions
{
    public interface IRegionManager
    {
    }

    public class RegionManager : IRegionManager
    {
    }
}
