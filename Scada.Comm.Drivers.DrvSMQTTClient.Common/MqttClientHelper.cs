/*
 * Wraps one MQTTnet client so driver code can connect, subscribe and publish with blocking calls.
 * MqttConnectionOptions supplies the broker address, client ID, credentials, timeout and TLS
 * switch that Connect turns into client options. The client is made once in the constructor and
 * reused, so Connect can be called again after a drop; Subscribe and Publish use it as it is and
 * expect Connect to have succeeded first.
 */
using MQTTnet;
using MQTTnet.Formatter;
using MQTTnet.Packets;
using Scada.Log;

namespace Scada.Comm.Drivers.DrvSMQTTClient.Common
{
    /// <summary>
    /// Options of one client connection to a broker.
    /// </summary>
    public class MqttConnectionOptions
    {
        public string Server { get; set; } = "127.0.0.1";
        public int Port { get; set; } = 1883;
        public string ClientID { get; set; } = "";
        public string Username { get; set; } = "";
        public string Password { get; set; } = "";
        /// <summary>
        /// Connect timeout, in milliseconds.
        /// </summary>
        public int Timeout { get; set; } = 10000;
        public bool UseTls { get; set; }
    }

    /// <summary>
    /// An MQTT client with blocking connect, subscribe and publish calls.
    /// </summary>
    public class MqttClientHelper
    {
        private readonly MqttConnectionOptions options;
        private readonly ILog log;
        /// <summary>
        /// Serializes connect attempts; a caller that waited here finds the client connected and
        /// returns at once.
        /// </summary>
        private readonly object connectLock = new();

        public MqttClientHelper(MqttConnectionOptions options, ILog log)
        {
            this.options = options;
            this.log = log;
            // One client for the helper's lifetime; reconnects reuse it.
            Client = new MqttClientFactory().CreateMqttClient();
        }

        public IMqttClient Client { get; }

        public bool IsConnected => Client.IsConnected;

        /// <summary>
        /// Connects to the broker unless already connected; returns whether the client is connected.
        /// </summary>
        public bool Connect()
        {
            lock (connectLock)
            {
                if (Client.IsConnected)
                    return true;

                try
                {
                    // MQTT 3.1.1, whose publish results carry no reason other than success.
                    MqttClientOptionsBuilder builder = new MqttClientOptionsBuilder()
                        .WithProtocolVersion(MqttProtocolVersion.V311)
                        .WithTcpServer(options.Server, options.Port)
                        .WithClientId(options.ClientID)
                        .WithTimeout(TimeSpan.FromMilliseconds(options.Timeout));

                    // Credentials are sent only when a user name is set; with an empty user name,
                    // Password is ignored.
                    if (!string.IsNullOrEmpty(options.Username))
                        builder.WithCredentials(options.Username, options.Password);

                    // Turns on TLS for the TCP link; the port is not changed, so a TLS broker's
                    // port must be set in Port.
                    if (options.UseTls)
                        builder.WithTlsOptions(o => o.UseTls());

                    // Blocks the calling thread until the connect finishes or Timeout passes.
                    MqttClientConnectResult result = Client.ConnectAsync(builder.Build()).GetAwaiter().GetResult();
                    log.WriteLine($"MQTT connect to {options.Server}:{options.Port}: {result.ResultCode}");
                    // A refused connect returns false with its reason code in the log; a thrown
                    // one returns false with its message, and neither exception nor code reaches
                    // the caller.
                    return result.ResultCode == MqttClientConnectResultCode.Success;
                }
                catch (Exception ex)
                {
                    log.WriteError($"MQTT connect to {options.Server}:{options.Port} failed: {ex.Message}");
                    return false;
                }
            }
        }

        /// <summary>
        /// Subscribes the topic; throws if the broker refuses it.
        /// </summary>
        public void Subscribe(MqttTopicFilter topicFilter)
        {
            MqttClientSubscribeOptions subscribeOptions = new MqttClientSubscribeOptionsBuilder()
                .WithTopicFilter(topicFilter)
                .Build();
            // Blocks until the broker acknowledges the subscription.
            MqttClientSubscribeResult result = Client.SubscribeAsync(subscribeOptions).GetAwaiter().GetResult();

            foreach (MqttClientSubscribeResultItem item in result.Items)
            {
                // Codes up to GrantedQoS2 grant QoS 0 to 2; any higher code is a refusal.
                if (item.ResultCode > MqttClientSubscribeResultCode.GrantedQoS2)
                    throw new InvalidOperationException($"Subscription to {item.TopicFilter.Topic} refused: {item.ResultCode}");
            }
        }

        public MqttClientPublishResult Publish(MqttApplicationMessage message)
        {
            // Blocks until the publish completes: with QoS 0 that is when the message is sent,
            // with higher QoS when the broker acknowledges it.
            return Client.PublishAsync(message).GetAwaiter().GetResult();
        }
    }
}
