using System.Runtime.CompilerServices;
using ProtoBuf.Meta;

namespace Scada.Contract
{
    internal static class ContractModel
    {
        /// <summary>
        /// Times keep their kind over the contracts, so UTC times stay UTC on the other side.
        /// </summary>
        [ModuleInitializer]
        internal static void Init() => RuntimeTypeModel.Default.IncludeDateTimeKind = true;
    }
}
