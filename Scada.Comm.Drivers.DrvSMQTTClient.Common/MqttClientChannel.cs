using MQTTnet;
using MQTTnet.Packets;

namespace Scada.Comm.Drivers.DrvSMQTTClient.Common
{
    /// <summary>
    /// Receives the messages of the topics it is subscribed to.
    /// </summary>
    public interface ISubscriber
    {
        int DeviceNum { get; }
        void HandleReceivedMessage(ReceivedMessage message);
    }

    /// <summary>
    /// A client link that subscribes topics for subscribers and publishes messages.
    /// </summary>
    public interface IMqttClientChannel
    {
        void Subscribe(SubscriptionRecord subscriptionRecord);
        MqttClientPublishResult Publish(MqttApplicationMessage message);
    }

    /// <summary>
    /// A topic subscription and who receives its messages.
    /// </summary>
    public class SubscriptionRecord
    {
        public ISubscriber Subscriber { get; set; }
        public MqttTopicFilter TopicFilter { get; set; }
        /// <summary>
        /// Data of the subscriber passed on with every received message.
        /// </summary>
        public object AuxData { get; set; }
    }

    /// <summary>
    /// A message received on a subscribed topic.
    /// </summary>
    public class ReceivedMessage
    {
        public string Topic { get; set; }
        public string Payload { get; set; }
        public byte[] PayloadData { get; set; }
        public object AuxData { get; set; }
    }
}
