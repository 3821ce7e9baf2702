/*
 * Module whose Loaded hook registers nothing in the given container.
 */
using DryIoc;
using QualeNia.AutoRegister;

namespace QualeNia
{
    public class QualeNiaModule : IXvisualModule
    {
        public void Loaded(IContainer builder)
        {
        }
    }
}
