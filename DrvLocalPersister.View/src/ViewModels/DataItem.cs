/*
 * Wraps one record as a grid row and tracks its deletion, selection and error state beside it.
 * Property changes on the wrapped value are raised again as the wrapper's own. SetErrors updates
 * the wrapper's error fields and then hands the same lookup on to the value if it accepts errors.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using System.ComponentModel;
using System.Linq;

namespace DrvLocalPersister.View.ViewModels;

public partial class DataItem<T> : ObservableObject
{
    [ObservableProperty]
    private bool isDeleted;  // 该记录是否被删除

    [ObservableProperty]
    private bool isSelected;  // 该记录是否被选择
    
    [ObservableProperty]
    private bool _hasErrors;      // 是否有验证错误
    
    [ObservableProperty]
    private string _errorString;  // 组合后的错误字符串

    [ObservableProperty]
    private ILookup<string, string>? _errors;  // 按属性名索引的错误查找表

    // 实际数据对象，例如你的 DataPoint
    public T Value { get; }
    public bool IsNewCreated { get; }

    // 构造函数
    public DataItem(T value, bool isNewCreated = false)
    {
        Value = value;
        IsNewCreated = isNewCreated;

        if (Value is INotifyPropertyChanged propChanged)
        {
            // The weak event manager keeps the value from holding the wrapper alive; the empty
            // property name subscribes to changes of every property.
            PropertyChangedEventManager.AddHandler(propChanged, OnValuePropertyChanged, string.Empty);
        }
    }

    private void OnValuePropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        // The name is passed through unchanged, so bindings on the wrapper refresh under the
        // value's property names.
        OnPropertyChanged(e.PropertyName);
    }

    public void SetErrors(ILookup<string, string>? errs)
    {
        // A non-null but empty lookup is treated like null. Messages from all properties are
        // joined with newlines, so the errors "a" and "b" become "a\nb".
        if (errs != null && errs.Any())
        {
            Errors = errs;
            HasErrors = true;

            // 拼接字符串
            ErrorString = string.Join("\n", _errors.SelectMany(x => x));
        }
        else
        {
            // The value still receives the original errs below, even when it is empty.
            Errors = null;
            HasErrors = false;
            ErrorString = null;
        }

        // 通知Value自身
        if (Value is IManualErrorNotifier notifier)
            notifier.SetErrors(errs);
    }
}
