/*
 * Hook for modules that receive a DryIoc container when loaded, plus lifetime kinds.
 */
using DryIoc;

namespace QualeNia.AutoRegister;

public interface IXvisualModule
{
    void Loaded(IContainer builder);
}

public enum Lifetime
{
    Transient, Singleton, Scoped
}
