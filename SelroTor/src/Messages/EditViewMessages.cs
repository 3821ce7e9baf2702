namespace SelroTor.Messages
{
    /// <summary>
    /// Closes the open alarm editing window.
    /// </summary>
    public class MessageAlarmEditClose
    {
    }

    /// <summary>
    /// Closes the material list editing window when IsClose is true.
    /// </summary>
    public class MessageCloseMaterialListEditView(bool isClose)
    {
        public bool IsClose { get; } = isClose;
    }

    /// <summary>
    /// Closes the struct template editing window when IsClose is true.
    /// </summary>
    public class MessageCloseStructTemplateEditView(bool isClose)
    {
        public bool IsClose { get; } = isClose;
    }

    /// <summary>
    /// Names the data storage field that failed validation, so the view can focus it.
    /// </summary>
    public class MessageDataConfigVerify(DataErrorType dataErrorType)
    {
        public DataErrorType dataErrorType { get; } = dataErrorType;
    }
}
