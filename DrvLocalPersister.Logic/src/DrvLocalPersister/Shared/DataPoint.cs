/*
 * Holds one persisted point as a bindable model. It is also the FreeSql entity, whose mapping
 * ignores HasErrors and Errors. Each setter raises PropertyChanged only when the value really
 * changes. Validation errors come from outside through SetErrors as a lookup from property name to
 * messages, and GetErrors reads them back. SetErrors raises ErrorsChanged for Default, Name and
 * Value only.
 */
using DrvLocalPersister.View;
using MoreLinq;
using Scada.Transport;
using System.Collections;
using System.ComponentModel;
using System.Runtime.CompilerServices;
namespace DrvLocalPersister.Shared
{
    public class DataPoint : INotifyPropertyChanged, INotifyDataErrorInfo, IManualErrorNotifier
    {
        private int id;
        private string name = string.Empty;
        private PayloadType dataType = PayloadType.STRING;
        private string valueStr = string.Empty;
        private string @default = string.Empty;
        private DateTime? lastUpdate;
        private bool isActive = true;
        private string description = string.Empty;
        private bool isDeleted;

        /// <summary>
        /// Only these three names get ErrorsChanged. Errors stored under other keys can still be
        /// read through GetErrors but never trigger the event.
        /// </summary>
        string[] affectedProps = ["Default", "Name", "Value"];

        protected void OnPropertyChanged([CallerMemberName] string? propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        protected bool SetProperty<T>(ref T storage, T value, [CallerMemberName] string? propertyName = null)
        {
            // This compares with object.Equals, so assigning an equal value returns false and
            // raises no event.
            if (Equals(storage, value)) return false;
            storage = value;
            OnPropertyChanged(propertyName);
            return true;
        }

        public int Id { get => id; set => SetProperty(ref id, value); }
        public string Name { get => name; set => SetProperty(ref name, value); }
        public PayloadType DataType { get => dataType; set => SetProperty(ref dataType, value); }
        /// <summary>
        /// 数据值
        /// </summary>
        public string Value { get => valueStr; set => SetProperty(ref valueStr, value); }
        /// <summary>
        /// 出厂值
        /// </summary>
        public string Default { get => @default; set => SetProperty(ref @default, value); }
        public DateTime? LastUpdate { get => lastUpdate; set => SetProperty(ref lastUpdate, value); }
        public bool IsActive { get => isActive; set => SetProperty(ref isActive, value); }
        public string Description { get => description; set => SetProperty(ref description, value); }
        public bool IsDeleted { get => isDeleted; set => SetProperty(ref isDeleted, value); }

        public event PropertyChangedEventHandler? PropertyChanged;

        /// <summary>
        /// A blank name or a missing lookup gives an empty array. A name that is not in the lookup
        /// gives an empty sequence, because the ILookup indexer does not throw for an absent key.
        /// </summary>
        public IEnumerable GetErrors(string? propertyName)
        {
            if (string.IsNullOrWhiteSpace(propertyName) || Errors == null)
            {
                return Array.Empty<string>();
            }
            return Errors[propertyName];
        }


        // Implement INotifyDataErrorInfo
        public bool HasErrors { get; set; }

        public event EventHandler<DataErrorsChangedEventArgs>? ErrorsChanged;

        // Public property to get the lookup
        public ILookup<string?, string?>? Errors { get; set; }
        /// <summary>
        /// 强制触发指定属性的错误通知
        /// </summary>
        public void SetErrors(ILookup<string?, string?>? lookupErrors)
        {
            Errors = lookupErrors;
            // HasErrors is true only when the lookup has at least one group, and null gives false.
            // It is a plain property, so changing it raises no PropertyChanged.
            HasErrors = lookupErrors?.Any() ?? false;
            affectedProps
                .ForEach(x => ErrorsChanged?.Invoke(this, new DataErrorsChangedEventArgs(x)));
        }
    }
}
