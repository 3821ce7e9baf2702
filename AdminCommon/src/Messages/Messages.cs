namespace Scada.Admin.Messages
{
    /// <summary>
    /// 数据表已保存消息（替代WinForms中IChild.NotifyDataTableSaved方法的调用）
    /// </summary>
    public class DataTableSavedMessage
    {
        /// <summary>
        /// 数据表名称
        /// </summary>
        public string Name { get; set; }
        /// <summary>
        /// 文件名
        /// </summary>
        public string FileName { get; set; }
    }

    /// <summary>
    /// 用户界面节点操作消息（为了在树型控件中管理重命名、删除、移动等操作）
    /// </summary>
    public class ViewsActionMessage
    {
        /// <summary>
        /// 对界面节点的操作
        /// </summary>
        public string Action { get; set; }
        /// <summary>
        /// 用户界面文件旧（相对）路径
        /// </summary>
        public string OldPath { get; set; }
        /// <summary>
        /// 用户界面文件新（相对）路径
        /// </summary>
        public string NewPath { get; set; }
    }
}
