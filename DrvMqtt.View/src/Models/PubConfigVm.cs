using CommunityToolkit.Mvvm.ComponentModel;
using Scada.Comm.Drivers.DrvSMQTTClient.Common;
using Scada.Transport;

namespace Scada.Comm.Drivers.DrvMqtt.View.Models
{
    /// <summary>
    /// Класс модели представления публикации данных
    /// </summary>

    public partial class PubConfigVm : ConfigVm
    {
        /// <summary>
        /// Инициализирует новый экземпляр класса <see cref="PubConfigVm"/>.
        /// </summary>
        public PubConfigVm()
        {
            // Strings start empty rather than null so bindings and the DataType lookup get a value
            // for a new row; Active starts true so a new topic publishes at once.
            Active = true;
            Topic = string.Empty;
            DataType = string.Empty;
            DisplayName = string.Empty;
            StructTemplate = string.Empty;
            CmdNum = 0;
            CmdCode = string.Empty;
        }

        /// <summary>
        ///Команда цикла
        /// </summary>
        [ObservableProperty] public int _CmdNum;
        /// <summary>
        /// Код команды
        /// </summary>
        [ObservableProperty] public string _CmdCode;

        /// <summary>
        /// Установка сохранения
        /// </summary>
        public void SetSave()
        {
            // Saving overwrites DisplayName and CmdCode with the topic, so edits made to those two
            // before saving are lost.
            DisplayName = Topic;
            CmdCode = Topic;
        }

        /// <summary>
        /// Чтение типа данных
        /// </summary>
        /// <returns>PayloadType</returns>
        public PayloadType ReadPayloadType()
        {
            // An unknown or empty DataType yields default(PayloadType), the enum's zero value,
            // rather than an exception.
            if (KnownTypes.Types.TryGetValue(DataType, out var type))
            {
                return type.GetPayloadType();
            }
            return default;
        }
    }
}
