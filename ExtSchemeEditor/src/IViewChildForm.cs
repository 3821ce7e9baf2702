using Scada.Admin.Interfaces;

namespace Scada.Admin.Extensions.ExtSchemeEditor
{
    /// <summary>
    /// A child form that edits a view of the project.
    /// </summary>
    public interface IViewChildForm : IChildForm
    {
    }
}
