using Scada.Admin.Interfaces;

namespace SelroTor.ViewModels.Messages.DocumentMessage
{
    /// <summary>
    /// 关闭文档面板后提示消息
    /// </summary>
    /// <param name="contentId">文档ContentId</param>
    /// <param name="form">文档绑定的子窗体实例，PanelForm项目可以不提供子窗体实例</param>
    public class DocumentClosedMessage
    {
        /// <summary>
        /// Per the summary, PanelForm documents may supply no child form, so receivers should allow
        /// for a null Form.
        /// </summary>
        public DocumentClosedMessage(string contentId, IChildForm form) 
        { 
            ContentId = contentId;
            Form = form;
        }
        /// <summary>
        /// 文档ContentId
        /// </summary>
        public string ContentId { get; }
        /// <summary>
        /// 文档绑定的子窗体实例
        /// </summary>
        public IChildForm Form { get; }

    }
}
