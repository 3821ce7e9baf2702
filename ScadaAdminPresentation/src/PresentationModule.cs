using DryIoc;
using QualeNia.AutoRegister;

namespace ScadaAdminPresentation
{
    /// <summary>
    /// The presentation library's module; its types are registered from their attributes.
    /// </summary>
    public class PresentationModule : IXvisualModule
    {
        public void Loaded(IContainer builder)
        {
        }
    }
}
