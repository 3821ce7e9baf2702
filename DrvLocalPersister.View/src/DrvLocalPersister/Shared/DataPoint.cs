/*
 * A bindable data-point record for the grid. Every setter goes through SetProperty, which raises
 * PropertyChanged only when the stored value really changes. Validation is not done here: a caller
 * pushes a ready-made error lookup in through SetErrors. SetErrors stores the lookup, derives
 * HasErrors from it and raises ErrorsChanged, so WPF bindings query GetErrors again.
 */
using DrvLocalPersister.View;
using MoreLinq;
using Scada.Transport;
using System.Collections;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace DrvLocalPersister.Shared;

public class DataPoint : INotifyPropertyChanged, INotifyDataErrorInfo, IManualErrorNotifier
{
    #region iNPC impliment
    public event PropertyChangedEventHandler? PropertyChanged;

    protected void OnPropertyChanged([CallerMemberName] string? propertyName = null)
    {
        PropertyChanged?.Invoke(this, new(propertyName));
    }

    protected bool SetProperty<T>(ref T storage, T value, [CallerMemberName] string? propertyName = null)
    {
        // The default comparer decides equality, so assigning the current value (for example, the
        // same string again) returns false and raises no notification.
        if (EqualityComparer<T>.Default.Equals(storage, value))
            return false;

        storage = value;
        OnPropertyChanged(propertyName);
        return true;
    }
    #endregion

    #region Model
    private int id;

    public int Id
    {
        get => id; 
        set => SetProperty(ref id, value); 
    }

    private string name = string.Empty;

    public string Name
    {
        get => name; 
        set => SetProperty(ref name, value);
    }

    /// <summary>
    /// A new point starts as a string-typed payload with empty text fields.
    /// </summary>
    private PayloadType dataType = PayloadType.String;

    public PayloadType DataType
    {
        get => dataType; 
        set => SetProperty(ref dataType, value);
    }

    private string valueStr = string.Empty;

    public string Value
    {
        get => valueStr; 
        set => SetProperty(ref valueStr, value);
    }

    private string @default = string.Empty;

    public string Default
    {
        get => @default; 
        set => SetProperty(ref @default, value);
    }

    private DateTime? lastUpdate;

    public DateTime? LastUpdate
    {
        get => lastUpdate; 
        set => SetProperty(ref lastUpdate, value);
    }

    /// <summary>
    /// New points start active.
    /// </summary>
    private bool isActive = true;

    public bool IsActive
    {
        get => isActive; 
        set => SetProperty(ref isActive, value);
    }

    private string description = string.Empty;

    public string Description
    {
        get => description; 
        set => SetProperty(ref description, value);
    }

    private bool isDeleted;

    public bool IsDeleted
    {
        get => isDeleted;
        set => SetProperty(ref isDeleted, value);
    }

    /// <summary>
    /// A null or whitespace name (a whole-object query) or a missing lookup yields an empty
    /// sequence; a lookup returns an empty sequence for a property with no entry, so it never
    /// throws here.
    /// </summary>
    public IEnumerable GetErrors(string? propertyName) 
        => string.IsNullOrWhiteSpace(propertyName) || Errors == null ? [] : Errors[propertyName];

    /// <summary>
    /// Only SetErrors updates this here, and changing it raises no PropertyChanged.
    /// </summary>
    public bool HasErrors { get; set; } = false;

    public event EventHandler<DataErrorsChangedEventArgs>? ErrorsChanged;

    public ILookup<string, string>? Errors { get; set; } = null;

    // custom: 根据自定义验证实行更新
    string[] affectedProps = ["Default", "Name", "Value"];
    /// <summary>
    /// The lookup is used as given, with no merging, so each call replaces all earlier errors.
    /// </summary>
    public void SetErrors(ILookup<string, string>? lookupErrors)
    {
        Errors = lookupErrors;

        // Both a null lookup and an empty lookup give false.
        HasErrors = lookupErrors == null
            ? false
            : lookupErrors.Any();

        // The event fires for the three listed names even when errors are cleared, so stale
        // messages disappear; an error stored under any other key, such as "Id", is kept but no
        // ErrorsChanged is raised for it.
        affectedProps.ForEach(x =>
        {
            ErrorsChanged?.Invoke(this, new(x));
        });
    }
    #endregion
}
