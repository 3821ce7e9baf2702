using System.Linq;

namespace DrvLocalPersister.View;

/// <summary>
/// Keys of lookupErrors are property names; each key's strings become that property's errors,
/// blocking bound values.
/// </summary>
public interface IManualErrorNotifier
{
    #region 方法

    /// <summary>
    /// 用于 ValidatesOnNotifyDataErrors = true 时设置错误，以阻止绑定值更新到 ViewModel
    /// </summary>
    /// <param name="lookupErrors"></param>
    void SetErrors(ILookup<string, string> lookupErrors);

    #endregion
}
