// Stand-in for the base SCADA platform: the exception its applications raise for their own errors.
namespace Scada
{
    public class ScadaException(string message) : Exception(message)
    {
    }
}
