using CommunityToolkit.Mvvm.ComponentModel;
using Scada.Comm.Drivers.DrvSMQTTClient.Common;
using Scada.Transport;

namespace Scada.Comm.Drivers.DrvMqtt.View.Models
{
    /// <summary>
    /// Класс модели представления подписки на данные
    /// </summary>
    public partial class SubConfigVm : ConfigVm
    {
        /// <summary>
        /// Инициализирует новый экземпляр класса <see cref="SubConfigVm"/>.
        /// </summary>
        public SubConfigVm()
        {
            // A new subscription starts active with empty strings rather than nulls, so bindings
            // and the DataType lookup have a value.
            Active = true;
            Topic=string.Empty;
            DataType=string.Empty;
            DisplayName=string.Empty;
            StructTemplate=string.Empty;
            TagCode=string.Empty;
        }

        /// <summary>
        /// Код Тега
        /// </summary>
        [ObservableProperty] public string _TagCode;

        /// <summary>
        /// Установка сохранения
        /// </summary>
        public void SetSave()
        {
            // Saving overwrites DisplayName and TagCode with the topic; earlier edits to either
            // are replaced.
            DisplayName = Topic;
            TagCode = Topic;
        }

        /// <summary>
        /// Чтение типа данных
        /// </summary>
        /// <returns>PayloadType</returns>
        public PayloadType ReadPayloadType()
        {
            // If DataType is not in KnownTypes.Types, the zero value of PayloadType is returned.
            if (KnownTypes.Types.TryGetValue(DataType, out var type))
            {
                return type.GetPayloadType();
            }
            return default;
        }
    }
}
