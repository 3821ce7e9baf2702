/*
 * Lets a caller push externally computed validation errors into an object.
 */
using System.Linq;

namespace DrvLocalPersister.View;

public interface IManualErrorNotifier
{
    void SetErrors(ILookup<string, string>? lookupErrors);
}
