/*
 * Implements ILog by writing each line to System.Diagnostics.Debug, with a short prefix for the
 * kind of line. Every overload ends up in WriteLine.
 */
using Scada.Log;

namespace Scada.Comm.Drivers.DrvOpcUa.Utils
{
    /// <summary>
    /// The log of the admin views, which have no log file: lines go to the debug output.
    /// </summary>
    public class LogStub : ILog
    {
        /// <summary>
        /// Shared instance; the class holds no state.
        /// </summary>
        public static LogStub Instance { get; } = new();

        public void WriteLine(string text = "") => System.Diagnostics.Debug.WriteLine(text);
        public void WriteAction(string text) => WriteLine("[Act] " + text);
        public void WriteInfo(string text) => WriteLine("[Inf] " + text);
        public void WriteWarning(string text) => WriteLine("[Wrn] " + text);
        public void WriteError(string text) => WriteLine("[Err] " + text);
        /// <summary>
        /// A null text becomes an empty string before the exception's message is built.
        /// </summary>
        public void WriteError(Exception ex, string text = null) => WriteError(ScadaUtils.BuildErrorMessage(ex, text ?? ""));
        public void WriteError(string text, Exception ex) => WriteError(ex, text);
        /// <summary>
        /// Joins the caption and text with a colon, for example "Load: failed".
        /// </summary>
        public void WriteError(string caption, string text) => WriteError(caption + ": " + text);
        public void Error(string text, Exception ex) => WriteError(ex, text);
        public void Debug(string text) => WriteLine("[Dbg] " + text);
    }
}
