using System;

namespace DrvLocalPersister.View.Ext;

public class ValidCurrentPageException: Exception
{
    #region 构造

    /// <summary>
    /// The only constructor, so instances carry the default Exception message and no inner
    /// exception.
    /// </summary>
    public ValidCurrentPageException() { }

    #endregion
}
