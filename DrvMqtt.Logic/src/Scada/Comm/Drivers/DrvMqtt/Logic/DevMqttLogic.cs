/*
 * Runs one device as an MQTT client. The constructor builds the client from the line config and
 * hooks its disconnect and message events. OnCommLineStart then loads the device config, builds
 * the command lookup, connects and subscribes the configured topics. Accepted subscriptions are
 * kept in activeSubscriptions, which the subscribe, resubscribe and message paths share, and a
 * received message goes to the MqttSubscriber of the record with the same topic. SendCommand finds
 * the publish config by command code, converts and, for JSON, validates the value, then publishes
 * it retained with QoS 1.
 */
using Scada.Comm.Config;
using Scada.Comm.Devices;
using Scada.Comm.Drivers;
using Scada.Comm.Drivers.DrvSMQTTClient.Common;
using Scada.Comm.Extensions;
using Scada.Data.Models;
using Scada.Log;
using System.Buffers;
using System.Text;
using System.Text.Json;
using MQTTnet;
using MQTTnet.Packets;
using System.Linq;
using MQTTnet.Protocol;

namespace Scada.Comm.Drivers.DrvMqtt.Logic
{
    public class DevMqttLogic : DeviceLogic, IMqttClientChannel
    {
        /// <summary>
        /// Device config, empty until OnCommLineStart loads it from storage; its SubConfigs drive
        /// subscriptions and tag groups, its PubConfigs the command maps.
        /// </summary>
        private MQTTDeviceConfig config;
        /// <summary>
        /// Filled by InitCommandMaps; they stay null when the device config fails to load, which
        /// FindCommandConfig checks before any lookup.
        /// </summary>
        private Dictionary<string, PubConfig> cmdByCode;
        private Dictionary<int, PubConfig> cmdByNum;

        private readonly MqttClientHelper mqttClientHelper;
        private MQTTLineConfig lineConfig;
        public bool IsConnected => mqttClientHelper?.IsConnected ?? false;

        /// <summary>
        /// Records of topics the helper accepted, used by ResubscribeAll after a reconnect and by
        /// MqttClient_MessageReceived to find the subscriber for a topic; Subscribe adds a record
        /// only after the client call returns without throwing.
        /// </summary>
        private readonly List<SubscriptionRecord> activeSubscriptions = new List<SubscriptionRecord>();

        public DevMqttLogic(ICommContext commContext, ILineContext lineContext, DeviceConfig deviceConfig)
            : base(commContext, lineContext, deviceConfig)
        {

            // Initialize MQTT line configuration
            lineConfig = new MQTTLineConfig();
            // The file name depends only on the line number, so every device on one line reads the
            // same broker settings.
            lineConfig.Load(Storage, MQTTLineConfig.GetFileName(LineContext.CommLineNum), out string errMsg);
            // The client ID is built from the device number, so two devices on one broker get
            // different IDs. TLS is on when the line config asks for it.
            var opt_client = new MqttConnectionOptions()
            {
                ClientID = $"SMQTTClient-{DeviceNum}",
                Password = lineConfig.ConnectionOptions.Password,
                Port = lineConfig.ConnectionOptions.Port,
                Server = lineConfig.ConnectionOptions.IPAddress,
                Timeout = 10000,
                Username = lineConfig.ConnectionOptions.UserName,
                UseTls = lineConfig.ConnectionOptions.UseTls
            };

            mqttClientHelper = new MqttClientHelper(opt_client, base.Log);

            // Set up event handlers
            mqttClientHelper.Client.DisconnectedAsync += MqttClient_Disconnected;
            mqttClientHelper.Client.ApplicationMessageReceivedAsync += MqttClient_MessageReceived;

            CanSendCommands = true;
            ConnectionRequired = false;

            config = new MQTTDeviceConfig();

        }

        // Initialize line parameters
        private void InitLineData()
        {
            // Only the broker address goes into RemoteUrl, not the port.
            RemoteUrl = lineConfig.ConnectionOptions.IPAddress;
        }
        // Resubscribe to all active subscriptions
        private void ResubscribeAll()
        {            
            // Records are restored in the order they were added; a failure on one topic is logged
            // and the loop goes on with the next, so one bad topic does not stop the rest.
            foreach (var record in activeSubscriptions)
            {
                try
                {
                    mqttClientHelper.Subscribe(record.TopicFilter);
                    Log.WriteLine("Re-subscribed to: " + record.TopicFilter.Topic);
                }
                catch (Exception ex)
                {
                    Log.WriteError($"Re-subscribe error: {ex.Message}");
                }
            }
        }

        // Line start (communication line begins working)
        public override void OnCommLineStart()
        {
            // Initialize lower machine connection parameters from line configuration file
            InitLineData();
            // On a failed load the command maps stay null, so every later command is refused in
            // FindCommandConfig; the connect below still runs.
            if (config.Load(Storage, MQTTDeviceConfig.GetFileName(DeviceNum), out string errMsg))
            {
                InitCommandMaps();
            }
            else
            {
                Log.WriteError("Failed to load config: " + errMsg);
            }
            // Topics are subscribed only after a successful connect. If the connect fails, Session
            // retries it and subscribes the topics then.
            if (mqttClientHelper.Connect())
            {
                SubscribeToTopics();
            }
        }

        private void SubscribeToTopics()
        {
            try
            {
                //Subscribe to configured topics with QoS 1
                foreach (var sub in config.SubConfigs)
                {
                    // Each topic gets its own subscriber holding the tag code, data type and
                    // schema it uses to convert and store payloads for that topic.
                    var receiver = new MqttSubscriber(this, sub.TagCode, sub.DataType, sub.StructTemplateName, sub.StructTemplate, this.Log);
                    var topicFilter = new MqttTopicFilter
                    {
                        Topic = sub.Topic,
                        QualityOfServiceLevel = MqttQualityOfServiceLevel.AtLeastOnce
                    };
                    // AuxData carries the tag code and is passed on in each ReceivedMessage built
                    // for this topic.
                    var subscriptionRecord = new SubscriptionRecord
                    {
                        Subscriber = receiver,
                        TopicFilter = topicFilter,
                        AuxData = sub.TagCode
                    };
                    // Use the Subscribe method from IMqttClientChannel
                    this.Subscribe(subscriptionRecord);
                }
                // The count is of configured topics, and includes topics skipped as already
                // subscribed or whose subscribe failed, since Subscribe catches its own errors.
                Log.WriteLine($"成功订阅 {config.SubConfigs.Count} 个主题");
            }
            catch (Exception ex)
            {
                Log.WriteLine($"订阅失败: {ex.Message}");
            }
        }

        private async Task MqttClient_Disconnected(MqttClientDisconnectedEventArgs e)
        {
            // Only the loss of an established connection starts a reconnect here; failed connect
            // attempts are left to Session.
            if (e.ClientWasConnected)
            {
                Log.WriteLine("MQTT连接断开，尝试重新连接...");
                // 延迟异步重连防止线程阻塞
                Task.Run(() =>
                {
                    // The 5000 ms wait runs on a pool thread, so the event handler returns at
                    // once; the task is not awaited and its outcome is not observed.
                    Thread.Sleep(5000);
                    if (mqttClientHelper.Connect())
                    {
                        // Only records already in activeSubscriptions are restored here; topics
                        // never accepted are picked up by SubscribeToTopics in Session.
                        ResubscribeAll();
                    }
                });
            }
        }

        // Communicate with lower machine (loop called)
        public override void Session()
        {
            try
            {
                // Every session first waits 5000 ms, which sets how often the connection is
                // checked.
                Thread.Sleep(5000);
                base.Session();
                // 保持连接活跃状态
                if (!mqttClientHelper.IsConnected)
                {
                    Log.WriteLine("MQTT连接已断开");
                    if (mqttClientHelper.Connect())
                    {
                        ResubscribeAll();
                        // Topics not yet accepted, all of them when the first connect failed.
                        SubscribeToTopics();
                    }
                }
                // An exception earlier in the try skips both calls; it is only logged.
                FinishRequest();
                FinishSession();
            }
            catch (Exception ex)
            {
                Log.WriteLine("Session Error: " + ex.Message);
            }
        }

        // Send command (for remote control)
        public override void SendCommand(TeleCommand cmd)
        {
            // The base call runs first; every return below, early or not, still reaches
            // FinishCommand in the finally block.
            base.SendCommand(cmd);
            try
            {
                if (!IsConnected)
                {
                    Log.WriteLine("MQTT client not connected");
                    return;
                }
                // Commands are matched only by CmdCode, not by command number.
                if (!FindCommandConfig(cmd, out PubConfig writeConfig))
                {
                    Log.WriteLine("Command config not found");
                    return;
                }
                // 查找类型（带异常处理）
                if (!KnownTypes.Types.TryGetValue(writeConfig.DataType, out Type targetType))
                {
                    // An unknown DataType drops the command without a log entry.
                    return;
                }
                // 安全转换类型
                var param = cmd.Payload.ConvertToItem(targetType);
                // Publish the command with QoS 1 and retain flag
                byte[] payload;
                // Any type other than json, in any letter case, goes out as the UTF-8 text of the
                // converted value; an int value 42 is sent as the two bytes of "42".
                if (writeConfig.DataType.ToLower() != "json")
                {
                    payload = Encoding.UTF8.GetBytes(param.ToString());
                }
                else
                {
                    try
                    {
                        // The cast throws when the converted value is not a JsonElement and lands
                        // in the catch below; a value that fails the schema is dropped, with the
                        // reasons written to the console by JsonValidator.
                        if (!JsonValidator.Validate((JsonElement)param, writeConfig.StructTemplate))
                        {
                            return;
                        }
                        payload = Encoding.UTF8.GetBytes(JsonSerializer.Serialize(param));
                    }
                    catch (Exception ex)
                    {
                        Log.WriteLine("JSON serialization error: " + ex.Message);
                        // Nothing is published after a serialization error; FinishCommand still
                        // runs in the finally block.
                        return;
                    }
                }


                // Retain makes the broker keep this payload as the topic's last value and hand it
                // to clients that subscribe later; QoS 1 is at-least-once delivery, so a receiver
                // may get it twice.
                MqttApplicationMessage message = new MqttApplicationMessage
                {
                    Topic = writeConfig.Topic,
                    PayloadSegment = payload,
                    QualityOfServiceLevel = MqttQualityOfServiceLevel.AtLeastOnce,
                    Retain = true
                };

                var res = Publish(message);

                // A failed reason code is only logged; the command is not sent again.
                if (res.ReasonCode != MqttClientPublishReasonCode.Success)
                {
                    Log.WriteLine($"Publish failed: {res.ReasonCode}");
                }

            }
            catch (Exception ex)
            {
                Log.WriteLine("SendCommand error: " + ex.Message);
            }
            finally
            {
                FinishCommand();
            }
        }

        public void Subscribe(SubscriptionRecord subscriptionRecord)
        {
            try
            {
                // A record counts as a duplicate when it has the same topic string and the same
                // device number; every subscriber this device builds shares its number, so a
                // repeated SubscribeToTopics only subscribes topics missing from the list.
                if (activeSubscriptions.Any(r =>
                    r.TopicFilter.Topic == subscriptionRecord.TopicFilter.Topic &&
                    r.Subscriber.DeviceNum == subscriptionRecord.Subscriber.DeviceNum))
                {
                    Log.WriteLine("已订阅主题: " + subscriptionRecord.TopicFilter.Topic);
                    return;
                }

                // If the helper throws, the record is not added, so a later SubscribeToTopics call
                // tries that topic again.
                mqttClientHelper.Subscribe(subscriptionRecord.TopicFilter);
                Log.WriteLine("Subscribed to: " + subscriptionRecord.TopicFilter.Topic);
                activeSubscriptions.Add(subscriptionRecord);
            }
            catch (Exception ex)
            {
                Log.WriteLine($"Subscribe error: {ex.Message}");
            }
        }

        public MqttClientPublishResult Publish(MqttApplicationMessage message)
        {
            return mqttClientHelper.Publish(message);
        }

        private bool FindCommandConfig(TeleCommand cmd, out PubConfig writeConfig)
        {
            // Null maps (device config not loaded) and empty codes both give false with a null out
            // value.
            if (cmdByCode != null && !string.IsNullOrEmpty(cmd.CmdCode)
                    && cmdByCode.TryGetValue(cmd.CmdCode, out writeConfig))
            {
                return true;
            }
            this.Log.WriteError("FindCommandConfig err");
            writeConfig = null;
            return false;
        }

        // Create a tag group for each subscription
        public override void InitDeviceTags()
        {
            // One group per subscription, named by its display name and holding that
            // subscription's single tag.
            foreach (SubConfig subConfig in config.SubConfigs)
            {
                TagGroup tagGroup = new TagGroup(subConfig.DisplayName);
                tagGroup.AddTag(subConfig.TagCode, subConfig.DisplayName);
                DeviceTags.AddGroup(tagGroup);
            }
        }

        // 构建快速查找映射
        private void InitCommandMaps()
        {
            cmdByCode = new Dictionary<string, PubConfig>();
            cmdByNum = new Dictionary<int, PubConfig>();

            // For duplicates the first entry in PubConfigs wins; the number map needs a positive
            // CmdNum and the code map a non-empty CmdCode, so one entry can land in one map, both
            // or neither.
            foreach (var cmd in config.PubConfigs)
            {
                // 构建CmdNum映射
                if (cmd.CmdNum > 0 && !cmdByNum.ContainsKey(cmd.CmdNum))
                {
                    cmdByNum.Add(cmd.CmdNum, cmd);
                }

                // 构建CmdCode映射
                if (!string.IsNullOrEmpty(cmd.CmdCode))
                {
                    if (!cmdByCode.ContainsKey(cmd.CmdCode))
                    {
                        cmdByCode.Add(cmd.CmdCode, cmd);
                    }
                }
            }
        }

        // Message processing method
        private Task MqttClient_MessageReceived(MqttApplicationMessageReceivedEventArgs e)
        {
            try
            {
                var topic = e.ApplicationMessage.Topic;
                // The payload is turned into an array once and used both as raw bytes and, decoded
                // as UTF-8, as text.
                var payload = e.ApplicationMessage.Payload.ToArray();
                var payloadString = Encoding.UTF8.GetString(payload);

                // Find the matching subscription
                var subscription = activeSubscriptions.FirstOrDefault(r => r.TopicFilter.Topic == topic);
                // A record matches only when its filter string equals the received topic exactly;
                // the first such record gets the message.
                if (subscription != null)
                {
                    var receivedMessage = new ReceivedMessage
                    {
                        Topic = topic,
                        Payload = payloadString,
                        PayloadData = payload,
                        AuxData = subscription.AuxData // Use auxiliary data from subscription record
                    };
                    // HandleReceivedMessage catches its own exceptions, so the log line below runs
                    // whether the tag was set or the payload was rejected.
                    subscription.Subscriber.HandleReceivedMessage(receivedMessage);
                    Log.WriteLine("收到消息 Topic=" + topic + ", Payload=" + payloadString);
                }
                else
                {
                    Log.WriteLine("收到未处理的消息 Topic=" + topic);
                }
            }
            catch (Exception ex)
            {
                Log.WriteError($"处理消息失败: {ex.Message}");
            }
            // All work is done synchronously, so the client gets an already completed task.
            return Task.CompletedTask;
        }

    }
}
