namespace SelroTor;

using DryIoc;

using QualeNia.AutoRegister;


public class SelroTorModule : IXvisualModule
{
    /// <summary>
    /// Nothing to register; the type only needs to be listed in RegisterModules.
    /// </summary>
    public void Loaded(IContainer builder)
    {
    }
}
