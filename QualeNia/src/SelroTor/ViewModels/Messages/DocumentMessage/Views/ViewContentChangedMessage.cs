/*
 * Message carrying the metadata of a view whose content changed; Meta is set only by the
 * constructor and is read-only afterwards.
 */
using Scada.CustomDataExt.Models;

namespace SelroTor.ViewModels.Messages.DocumentMessage.Views
{
    /// <summary>
    /// 界面内容更改时，提示消息
    /// </summary>
    /// <param name="meta"></param>
    public class ViewContentChangedMessage
    {
        public ViewContentChangedMessage(ViewMeta meta)
        {
            Meta = meta;
        }
        /// <summary>
        /// 界面元数据
        /// </summary>
        public ViewMeta Meta { get; }
    }
}
