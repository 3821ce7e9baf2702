using DryIoc;
using QualeNia.AutoRegister;

namespace ScadaAdminPresentationCommon
{
    /// <summary>
    /// The common presentation library's module; its types are registered from their attributes.
    /// </summary>
    public class PresentationCommonModule : IXvisualModule
    {
        public void Loaded(IContainer builder)
        {
        }
    }
}
