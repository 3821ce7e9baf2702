namespace SelroTor.ViewModels.Messages.DocumentMessage
{
    /// <summary>
    /// 关闭文档面板前提示消息
    /// </summary>
    /// <param name="contentId">文档ContentId</param>
    public class DocumentClosingMessage
    {
        /// <summary>
        /// 文档ContentId
        /// </summary>
        public string ContentId { get; }
        /// <summary>
        /// Sent before the panel closes; only the ContentId identifies the document.
        /// </summary>
        public DocumentClosingMessage(string contentId)
        {
            ContentId = contentId;
        }
    }
}
