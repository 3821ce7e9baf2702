/*
 * Message announcing a newly created project; it carries the ScadaProject instance, which is
 * assigned once in the constructor and read-only afterwards.
 */
namespace SelroTor.ViewModels.Messages.ProjectMessages
{
    /// <summary>
    /// 当项目被创建时，提示消息
    /// </summary>
    /// <param name="proj">项目实例</param>
    public class ProjectOnCreatedMessage
    {
        public ProjectOnCreatedMessage(Scada.Admin.Project.ScadaProject proj)
        {
            Project = proj;
        }
        /// <summary>
        /// 项目实例
        /// </summary>
        public Scada.Admin.Project.ScadaProject Project { get; }
    }
}
