namespace Scada.Comm.Drivers.DrvMqtt.View.Messages
{
    /// <summary>
    /// Класс сообщения для закрытия окна
    /// </summary>
    public class CloseMqttViewMessage(bool close)
    {
        /// <summary>
        /// Признак закрытия
        /// </summary>
        public bool IsClose { get; set; } = close;
    }
}
