using DryIoc;
using QualeNia.AutoRegister;

namespace Scada.Admin.App
{
    /// <summary>
    /// The admin app's module; its types are registered from their attributes.
    /// </summary>
    public class AdminModule : IXvisualModule
    {
        public void Loaded(IContainer builder)
        {
        }
    }
}
