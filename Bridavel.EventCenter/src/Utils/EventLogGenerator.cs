/*
 * Produces EventLog objects filled with random values. Source, description and status are picked
 * from fixed lists, and one shared Random supplies every choice.
 */
using Scada.Data.Models.EventLogDomain;
using System;

namespace Bridavel.EventCenter.Utils
{
    public static class EventLogGenerator
    {
        private static readonly string[] Sources =
        {
        "Boiler#1", "Boiler#2", "PumpStation#1",
        "CoolingTower#A", "Sensor-Line-01",
        "Sensor-Line-02", "MainSwitch"
    };

        private static readonly string[] Descriptions =
        {
        "温度超过阈值", "压力低于安全值",
        "流量波动异常", "电机过载",
        "通信中断", "电压不稳定",
        "设备启动成功", "例行检测完成"
    };

        private static readonly string[] Status =
        {
        "Unacknowledged",
        "Acknowledged",
        "Resolved"
    };

        private static readonly Random Rng = new();
        public static EventLog GenerateRandom()
        {
            var now = DateTime.UtcNow;               // 也可以用 DateTime.Now

            return new EventLog
            {
                // ---------------- 枚举类型 ----------------
                EventId = Guid.NewGuid(),
                EventType = (EventType)Rng.Next(Enum.GetValues(typeof(EventType)).Length),
                EventLevel = (EventLevel)Rng.Next(Enum.GetValues(typeof(EventLevel)).Length),

                // ---------------- 字符串/时间 -------------
                TriggerId = $"RULE-{Rng.Next(1000, 9999)}",
                TriggerTime = now.AddSeconds(-Rng.Next(0, 10)),

                AcknowledgedTime = Rng.Next(0, 2) == 1 ? now : null,   // 50% 未确认
                EventStatus = Status[Rng.Next(Status.Length)],
                AdditionalInfo = $"自动生成数据 {DateTime.Now:HH:mm:ss}",

                // ---------------- 日志说明 ----------------
                Source = Sources[Rng.Next(Sources.Length)],
                Description = Descriptions[Rng.Next(Descriptions.Length)],
                RelatedEventId = Rng.Next(0, 2) == 1 ? Guid.NewGuid() : null  // 50% 有关联
            };
        }
    }
}
