// Stand-in for the base SCADA platform: writing a formatted line to a log, seen from every namespace
// under Scada.
using Scada.Log;

namespace Scada
{
    public static class LogExtensions
    {
        public static void WriteLine(this ILog log, string format, params object[] args) =>
            log.WriteLine(string.Format(format, args));
    }
}
