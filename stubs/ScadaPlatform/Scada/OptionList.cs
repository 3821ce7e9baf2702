// Stand-in for the base SCADA platform: a named list of options in a configuration.
namespace Scada.Config
{
    /// <summary>
    /// Option values by name.
    /// </summary>
    public class OptionList : Dictionary<string, string>
    {
    }
}
