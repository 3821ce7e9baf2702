/*
 * Receives the payloads DevMqttLogic routes to one topic and stores them in the tag named at
 * construction. JSON data is parsed and checked against the subscription's schema before it is
 * stored. Other types are parsed from text into the type KnownTypes gives for the type name,
 * falling back to the raw string.
 */
using Scada.Comm.Drivers.DrvSMQTTClient.Common;
using Scada.Comm.Extensions;
using Scada.Log;
using System.Text.Json;
using Scada.Data.Models;

namespace Scada.Comm.Drivers.DrvMqtt.Logic
{
    public class MqttSubscriber : ISubscriber
    {
        private readonly DevMqttLogic deviceLogic;
        private readonly string tagCode;
        public readonly string dataType;
        public readonly string structTemplateName;
        public readonly string structTemplate;
        public readonly ILog logger;

        // 用于在模板中获取设备号
        public int DeviceNum => deviceLogic.DeviceNum;

        public MqttSubscriber(DevMqttLogic logic, string tagCode, string dataType, string structTemplateName,
            string structTemplate, ILog logger)
        {
            this.deviceLogic = logic;
            this.tagCode = tagCode;
            this.dataType = dataType;
            this.structTemplateName = structTemplateName;
            this.structTemplate = structTemplate;
            this.logger = logger;
        }

        public void HandleReceivedMessage(ReceivedMessage message)
        {
            try
            {

                // The comparison ignores letter case; a null dataType throws here and is logged by
                // the catch.
                if (dataType.ToLower() == "json")
                {
                    // Payload text that is not valid JSON throws here and is logged by the catch
                    // below.
                    var element = JsonSerializer.Deserialize<JsonElement>(message.Payload);
                    // A payload that fails the schema leaves the tag unchanged; only the template
                    // name is logged here, the reasons go to the console from JsonValidator.
                    if (JsonValidator.Validate(element, structTemplate))
                    {
                        deviceLogic.DeviceData.Set(tagCode, element);
                    }
                    else
                    {
                        logger.WriteInfo(structTemplateName + " validate error");
                    }
                }
                else
                {
                    deviceLogic.DeviceData.Set(tagCode, ConvertToType(message.Payload, dataType));
                }
            }
            catch (Exception ex)
            {
                logger.Error("MQTT HandleReceivedMessage", ex);
            }
        }

        /// <summary>
        /// Returns a typed value where parsing succeeds and the original string otherwise, so a tag
        /// can receive text where a number is expected; for a name that maps to int, "42" gives 42
        /// but "4.2" stays "4.2".
        /// </summary>
        private object ConvertToType(string value, string dataType)
        {
            // 处理空字符串和null
            if (String.IsNullOrEmpty(value))
            {
                // An empty or null payload stores null in the tag.
                return null;
            }
            // 查找类型（带异常处理）
            if (!KnownTypes.Types.TryGetValue(dataType, out Type targetType))
            {
                // Type names KnownTypes does not know keep the payload as text.
                return value;
            }

            // 安全转换类型
            try
            {
                if (targetType == typeof(string))
                {
                    return value;
                }
                if (targetType == typeof(bool))
                {
                    return bool.TryParse(value, out bool result) ? result : value;
                }
                if (targetType == typeof(byte))
                {
                    return byte.TryParse(value, out byte result) ? result : value;
                }
                if (targetType == typeof(short))
                {
                    return short.TryParse(value, out short result) ? result : value;
                }
                if (targetType == typeof(int))
                {
                    return int.TryParse(value, out int result) ? result : value;
                }
                if (targetType == typeof(double))
                {
                    return double.TryParse(value, out double result) ? result : value;
                }
                if (targetType == typeof(DateTime))
                {
                    return DateTime.TryParse(value, out DateTime result) ? result : value;
                }
                if (targetType == typeof(JsonElement))
                {
                    // Clone gives an element that does not depend on the parsed document; invalid
                    // JSON throws and the catch returns the raw text.
                    return JsonDocument.Parse(value).RootElement.Clone();
                }
                // 默认使用Convert.ChangeType
                return Convert.ChangeType(value, targetType);
            }
            catch
            {
                return value;
            }
        }
    }

}
