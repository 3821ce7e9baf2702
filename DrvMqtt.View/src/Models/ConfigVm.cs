using CommunityToolkit.Mvvm.ComponentModel;
using Scada.Comm.Drivers.DrvSMQTTClient.Common;
using Scada.Transport;

namespace Scada.Comm.Drivers.DrvMqtt.View.Models
{
    /// <summary>
    /// Класс базовой модели представления конфигурации 
    /// </summary>
    public partial class ConfigVm : ObservableObject
    {
        //Флаг подписки/публикации
        [ObservableProperty]
        private bool _Active;
        // Топик
        [ObservableProperty]
        private string _Topic;
        // Тип данных
        [ObservableProperty]
        private string _DataType;
        //Отображаемое имя в SCADA-системе
        [ObservableProperty]
        private string _DisplayName;
        //Структура данных
        [ObservableProperty]
        private string _StructTemplate;
        // Шаблон 
        [ObservableProperty]
        private string _StructTemplateName;
    }
}
