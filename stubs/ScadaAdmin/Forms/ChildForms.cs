// Stand-in for the base SCADA platform's admin program: the child forms it opens for project nodes, the
// tags of its tree nodes and its error helpers.
using Scada.Log;

namespace Scada.Admin.Interfaces
{
    /// <summary>
    /// A document window of the admin program.
    /// </summary>
    public interface IChildForm
    {
        ChildFormTag ChildFormTag { get; set; }
        void Save();
    }

    /// <summary>
    /// What the admin program keeps about a child form; the form sets Modified when its document changes.
    /// </summary>
    public class ChildFormTag
    {
        private bool modified;

        public bool Modified
        {
            get => modified;
            set
            {
                if (modified != value)
                {
                    modified = value;
                    ModifiedChanged?.Invoke(this, EventArgs.Empty);
                }
            }
        }

        public event EventHandler ModifiedChanged;
    }
}

namespace Scada.Forms
{
    /// <summary>
    /// The tag of a project tree node: the object the node shows (a ViewMeta, LineConfig or DeviceConfig).
    /// </summary>
    public class TreeNodeTag
    {
        public object RelatedObject { get; set; }
    }

    public static class ScadaUiUtils
    {
        /// <summary>
        /// Writes the error to the log, when there is one yet.
        /// </summary>
        public static void HandleError(ILog log, Exception ex, string text) => log?.WriteError(ex, text);

        public static void ShowError(string text) =>
            MessageBox.Show(text, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
    }
}
