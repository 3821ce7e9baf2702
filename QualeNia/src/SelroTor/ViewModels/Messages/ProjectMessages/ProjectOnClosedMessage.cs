namespace SelroTor.ViewModels.Messages.ProjectMessages
{
    /// <summary>
    /// 关闭项目时发送消息
    /// </summary>
    public class ProjectOnClosedMessage
    {

    }
}
