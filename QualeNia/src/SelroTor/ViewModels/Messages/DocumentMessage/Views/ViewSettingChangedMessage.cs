/*
 * Message carrying the metadata of a view whose basic settings changed; Meta is set once in the
 * constructor and is read-only.
 */
using Scada.CustomDataExt.Models;

namespace SelroTor.ViewModels.Messages.DocumentMessage.Views
{
    /// <summary>
    /// 界面基础设置更改时，提示消息
    /// </summary>
    /// <param name="meta">界面元数据</param>
    public class ViewSettingChangedMessage
    {
        public ViewSettingChangedMessage(ViewMeta meta)
        {
            Meta = meta;
        }
        /// <summary>
        /// 界面元数据
        /// </summary>
        public ViewMeta Meta { get; }
    }
}
