// Stand-in for the base SCADA platform: the log interface and a log writing to a file or the console.
namespace Scada.Log
{
    public interface ILog
    {
        void WriteLine(string text = "");
        void WriteAction(string text);
        void WriteInfo(string text);
        void WriteWarning(string text);
        void WriteError(string text);
        void WriteError(Exception ex, string text = null);
        void WriteError(string text, Exception ex);
        void WriteError(string caption, string text);
        void Error(string text, Exception ex);
        void Debug(string text);
    }

    /// <summary>
    /// Writes timestamped lines to a file, or to the console when no file is given.
    /// </summary>
    public class LogFile : ILog
    {
        private readonly object sync = new();
        private readonly string fileName;

        public LogFile(string fileName = null)
        {
            this.fileName = fileName;
            if (fileName != null)
                Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(fileName)));
        }

        public void WriteLine(string text = "")
        {
            string line = $"{DateTime.Now:yyyy-MM-dd HH:mm:ss.fff} {text}";
            lock (sync)
            {
                if (fileName == null)
                    Console.WriteLine(line);
                else
                    File.AppendAllText(fileName, line + Environment.NewLine);
            }
        }

        public void WriteAction(string text) => WriteLine("[Act] " + text);
        public void WriteInfo(string text) => WriteLine("[Inf] " + text);
        public void WriteWarning(string text) => WriteLine("[Wrn] " + text);
        public void WriteError(string text) => WriteLine("[Err] " + text);
        public void WriteError(Exception ex, string text = null) => WriteError($"{text} {ex}".Trim());
        public void WriteError(string text, Exception ex) => WriteError(ex, text);
        public void WriteError(string caption, string text) => WriteError(caption + ": " + text);
        public void Error(string text, Exception ex) => WriteError(ex, text);
        /// <summary>
        /// Debug lines are written only when Verbose is set.
        /// </summary>
        public bool Verbose { get; set; }

        public void Debug(string text)
        {
            if (Verbose)
                WriteLine("[Dbg] " + text);
        }
    }
}
