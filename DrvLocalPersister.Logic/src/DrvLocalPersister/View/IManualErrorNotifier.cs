using System.Linq;

namespace DrvLocalPersister.View
{
    /// <summary>
    /// Interface for manual error property setting
    /// </summary>
    public interface IManualErrorNotifier
    {
        /// <summary>
        /// Manually set errors for the view model
        /// </summary>
        /// <param name="lookupErrors">Lookup errors to apply</param>
        void SetErrors(ILookup<string?, string?>? lookupErrors);
    }
}
