/*
 * Holds a role row for an editable grid, raising change notifications by hand and reporting
 * validation errors through INotifyDataErrorInfo. Every property setter goes through SetProperty,
 * which raises PropertyChanged only when the value really changes. Errors are kept per property
 * name in a dictionary. AddError and ClearErrors keep HasErrors in step with that dictionary and
 * raise ErrorsChanged; SetNameModelError combines both to leave exactly one message on NameModel.
 */
using System.Collections;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace SelroTor.Models;
public class RoleModel :INotifyPropertyChanged, INotifyDataErrorInfo
{
    private int _ID;

    public int ID
    {
        get { return _ID; }
        set { SetProperty(ref _ID, value); }
    }
    private int _OrderId;

    public int OrderId
    {
        get { return _OrderId; }
        set { SetProperty(ref _OrderId, value); }
    }
    /// <summary>
    /// Plain auto-property, so changes to it raise no notification.
    /// </summary>
    public bool IsAddNew { get; set; }




    private bool _IsSelect;

    public bool IsSelect
    {
        get => _IsSelect;
        set => SetProperty(ref _IsSelect, value);
    }


    private string _Name;

    /// <summary>
    /// Errors for this property are stored under the key "NameModel", not "_Name".
    /// </summary>
    public string NameModel
    {
        get => _Name;
        set => SetProperty(ref _Name, value);
    }

    private string _DefaultPage;

    public string DefaultPageModel
    {
        get => _DefaultPage;
        set => SetProperty(ref _DefaultPage, value);
    }


    private string _Descr;

    public string DescrModel
    {
        get => _Descr;
        set => SetProperty(ref _Descr, value);
    }
    private bool _Enabled = true;

    public bool EnabledModel
    {
        get => _Enabled;
        set => SetProperty(ref _Enabled, value);
    }
    private EditType _EditedType;

    public EditType EditedType
    {
        get => _EditedType;
        set => SetProperty(ref _EditedType, value);
    }
    private bool _HasErrors;

    /// <summary>
    /// Settable from outside, but AddError and ClearErrors overwrite it from the error dictionary.
    /// </summary>
    public bool HasErrors
    {
        get => _HasErrors;
        set => SetProperty(ref _HasErrors, value);
    }

    private bool _RowEnable = true;

    public bool RowEnable
    {
        get => _RowEnable;
        set => SetProperty(ref _RowEnable, value);
    }

    private bool _IsDelete;

    public bool IsDelete
    {
        get => _IsDelete;
        set => SetProperty(ref _IsDelete, value);
    }


    private bool _IsDefault = true;

    public bool IsDefault
    {
        get => _IsDefault;
        set => SetProperty(ref _IsDefault, value);
    }

    private bool _IsNameEditable = true;

    public bool IsNameEditable
    {
        get => _IsNameEditable;
        set => SetProperty(ref _IsNameEditable, value);
    }


    public event PropertyChangedEventHandler? PropertyChanged;

    public event EventHandler<DataErrorsChangedEventArgs>? ErrorsChanged;

    /// <summary>
    /// Returns false and raises nothing when the new value equals the stored one.
    /// </summary>
    protected virtual bool SetProperty<T>(ref T storage, T value,
        [CallerMemberName] string? propertyName = null)
    {
        if (EqualityComparer<T>.Default.Equals(storage, value))
            return false;
        storage = value;
        RaisePropertyChanged(propertyName);
        return true;
    }

    protected void RaisePropertyChanged([CallerMemberName] string? propertyName = null)
    {
        OnPropertyChanged(new PropertyChangedEventArgs(propertyName));
    }

    protected virtual void OnPropertyChanged(PropertyChangedEventArgs args)
    {
        PropertyChanged?.Invoke(this, args);
    }

    // 错误信息存储
    private readonly Dictionary<string, List<string>> _errors = new();
    
    private void RaiseErrorsChanged(string propertyName)
    {
        ErrorsChanged?.Invoke(this, new DataErrorsChangedEventArgs(propertyName));
    }

    // 实现接口方法
    public IEnumerable GetErrors(string? propertyName)
    {
        // A null or empty name returns no errors instead of errors for the whole object.
        if (string.IsNullOrEmpty(propertyName))
            return Enumerable.Empty<string>();

        return _errors.TryGetValue(propertyName, out var errors)
            ? errors
            : Enumerable.Empty<string>();
    }

// 设置错误信息方法
    private void AddError(string propertyName, string errorMessage)
    {
        // Creates the list for a property the first time it gets an error.
        if (!_errors.ContainsKey(propertyName))
            _errors[propertyName] = new List<string>();

        // A repeated message is ignored and raises no event.
        if (!_errors[propertyName].Contains(errorMessage))
        {
            _errors[propertyName].Add(errorMessage);
            // True when any property still has at least one message.
            HasErrors = _errors.Any(kv => kv.Value.Any());
            RaiseErrorsChanged(propertyName);
        }
    }

    public void ClearErrors(string propertyName)
    {
        // Does nothing and raises no event if the property had no entry.
        if (_errors.Remove(propertyName))
        {
            HasErrors = _errors.Any(kv => kv.Value.Any());
            RaiseErrorsChanged(propertyName);
        }
    }

    // 设置名称校验错误
    public void SetNameModelError(string errorMessage)
    {
        // Clearing first makes the new message replace any earlier ones; ErrorsChanged can fire
        // twice, once for the removal and once for the addition.
        ClearErrors(nameof(NameModel));
        AddError(nameof(NameModel), errorMessage);
    }
}
