/*
 * Raises alarm events from live channel data. On service start it builds channel name and number
 * maps from the configuration database, loads the alarm rule file, fills in channel numbers for
 * rules that give only a name, and creates one AlarmTrigger per alarm config. Each current-data
 * slice becomes a channel-to-value map that every trigger evaluates. When a trigger reports a
 * match, its content template gets channel names and values substituted, and an alarm EventLog is
 * queued to the event center. Stopping the service empties the trigger list and the name-to-number
 * map.
 */
using Scada;
using Scada.Data.Models;
using Scada.Data.Models.EventLogDomain;
using Scada.Log;
using Scada.Server.AlarmRulesData;
using Scada.Server.Interfaces;
using Scada.Server.Modules;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Bridavel.Alarm.Logic
{
    public partial class AlarmLogic : ModuleLogic
    {
        private AlarmRulesDataServer _rulesData;
        private Lazy<IEventCenterFacade> _eventCenter;
        private ILog _log;
        private const string ChannelNameHold = "{chname}";
        private const string ChannelNameWithValueHold = "{chname:value}";
        /// <summary>
        /// Logs per-trigger failures from rule evaluation and event storage, tagged with the
        /// trigger's Guid; built with a one-minute span and a count of 100.
        /// </summary>
        private Bridavel.Alarm.Logging.ThrottledErrorLogger _errLogger;
        /// <summary>
        /// Channel name to every channel number with that name, in CnlTable order; GetCnlNum takes
        /// the first.
        /// </summary>
        private Dictionary<string, List<int>> cnlDic;
        /// <summary>
        /// Channel number to its name, used when rendering alarm text; numbers with no entry are
        /// printed as digits.
        /// </summary>
        private Dictionary<int, string> cnlNameDic;
        /// <summary>
        /// Filled once in OnServiceStart and emptied in OnServiceStop; the field itself is never
        /// replaced.
        /// </summary>
        private readonly List<AlarmTrigger> _triggers;

        public AlarmLogic(
          Lazy<IServerContext> lazyServerContext,
          AlarmRulesDataServer config,
          Lazy<IEventCenterFacade> eventCenter,
          ILog log)
          : base(lazyServerContext)
        {
            _rulesData = config;
            _eventCenter = eventCenter;
            _log = log;
            _errLogger = new Bridavel.Alarm.Logging.ThrottledErrorLogger(_log, TimeSpan.FromMinutes(1), 100, "[Alarm]");
            cnlDic = new Dictionary<string, List<int>>();
            cnlNameDic = new Dictionary<int, string>();
            _triggers = new List<AlarmTrigger>();
        }

        public override string Code => "BridavelAlarm";

        public override void OnServiceStart()
        {
            try
            {
                // Channels sharing a name are grouped, so a duplicated name maps to several
                // numbers instead of failing the dictionary build.
                cnlDic = ServerContext.ConfigDatabase.CnlTable.ToList().ToLookup(x => x.Name, x => x.CnlNum)
                    .ToDictionary(x => x.Key, x => x.ToList());
                // If a number appears more than once, the first row's name wins.
                cnlNameDic = ServerContext.ConfigDatabase.CnlTable.ToLookup(x => x.CnlNum).ToDictionary(x => x.Key, x => x.FirstOrDefault()?.Name);
                string msg;
                // On failure msg carries the reason and no triggers are built, so no alarms are
                // raised until the next start.
                if (_rulesData.LoadFormFileName(ServerContext.AppDirs.ConfigDir, out msg))
                {
                    var alarmConfigs = _rulesData.alarmDataSetting.AlarmDatas;
                    // Rules with CnlID 0 are resolved from SiteName before the triggers are built,
                    // because each trigger copies its rules' channel IDs. A name that matches
                    // nothing and is not numeric stays 0, and that rule never matches.
                    foreach (var ard in alarmConfigs.SelectMany(x => x.AlarmRules).Where(x => x.CnlID == 0))
                        ard.CnlID = GetCnlNum(ard.SiteName);
                    foreach (AlarmDataConfig config in alarmConfigs)
                    {
                        _triggers.Add(new AlarmTrigger(config));
                    }
                    // Initialize triggers after all are created
                    _triggers.ForEach(trig => trig.Init(cnlID => GetCurrentData(cnlID)));
                    _log.WriteAction($"[Alarm] AlarmTriggerStore built, count={_triggers.Count}");
                }
                else
                {
                    _log.WriteError("[Alarm] Load alarm config failed: " + msg);
                }
            }
            catch (Exception ex)
            {
                // The failure is only logged, so base.OnServiceStart still runs and the module
                // keeps whatever triggers were already added.
                _log.Error("[Alarm] OnServiceStart failed:", ex);
            }
            base.OnServiceStart();
        }

        /// <summary>
        /// Tries the channel name first, then a numeric string, else 0 for unresolved. For example,
        /// "Pump" with channels 5 and 9 gives 5; "12" with no such name gives 12; null gives 0.
        /// </summary>
        public int GetCnlNum(string cnlName)
        {
            if (cnlName != null && cnlDic.TryGetValue(cnlName, out List<int> cnlNums)) return cnlNums.FirstOrDefault();
            if (int.TryParse(cnlName, out int cnlNum)) return cnlNum;
            return 0;
        }

        public override void OnCurrentDataProcessing(Slice slice)
        {
            try
            {
                // Empty or missing input means there is nothing to evaluate; base processing still
                // runs at the end.
                if (_triggers == null || !_triggers.Any() || slice == null || slice.CnlNums == null || slice.Data == null)
                    return;
                if (slice.CnlNums.Length == 0 || slice.Data.Length == 0)
                    return;
                // Build a cache of the current variables for all rules
                var cache = new Dictionary<int, CnlData>();
                // Uses the shorter of the two arrays. If a channel number repeats, its later value
                // overwrites the earlier one.
                for (int i = 0; i < Math.Min(slice.CnlNums.Length, slice.Data.Length); i++)
                {
                    int cnlNum = slice.CnlNums[i];
                    cache[cnlNum] = slice.Data[i];
                }

                // Evaluate triggers
                foreach (var trig in _triggers)
                {
                    // Each trigger has its own handler, so one broken rule does not stop the
                    // triggers after it.
                    try
                    {
                        // 4) 判断触发条件 → 产生/记录告警
                        if (trig.Evaluate(cache, out List<(bool, AlarmRuleDataConfig, string)> result))
                        {
                            // Evaluate is true only when a channel value changed since that
                            // trigger's last run and its rules match, so one event is raised per
                            // changed slice while the condition holds. Without AlarmContent the
                            // description stays empty.
                            string desc = "";

                            if (!string.IsNullOrWhiteSpace(trig?.Config?.AlarmContent))
                            {
                                desc = trig.Config.AlarmContent;

                                // "{chname:value}" does not contain "{chname}" as a substring, so
                                // the two replacements do not interfere.
                                if (desc.Contains(ChannelNameHold) || desc.Contains(ChannelNameWithValueHold))
                                {
                                    // The result lists every rule, matched or not; only matched
                                    // rules are named in the text.
                                    var ruleResults = result
                                        .Where(x => x.Item1);

                                    var channelNames = ruleResults
                                        .Select(x => x.Item2.CnlID)
                                        .Select(id => cnlNameDic.TryGetValue(id, out var name) ? name : id.ToString());

                                    var channelValues = ruleResults
                                        .Select(x => x.Item3);

                                    string channelHold = string.Join(",", channelNames);
                                    desc = desc.Replace(ChannelNameHold, channelHold);

                                    // Example: matched rules on channel 101 named "Pump" with
                                    // value 5, and channel 102 with no name and value 7, give
                                    // "Pump,102" and "Pump:5,102:7".
                                    string channelWithValueHold = string.Join(",",
                                        channelNames.Zip(channelValues, (name, value) => name + ":" + value));
                                    desc = desc.Replace(ChannelNameWithValueHold, channelWithValueHold);
                                }

                            }

                            // The trigger's Guid is used as both TriggerId and Source, and the
                            // slice timestamp, forced to UTC kind, is used as the trigger time.
                            EventLog eventLog = new EventLog
                            {
                                EventId = Guid.NewGuid(),
                                EventType = EventType.Alarm,
                                EventLevel = trig.Config.Alarmlevel,
                                TriggerId = trig?.Config?.Guid.ToString(),
                                TriggerTime = slice.Timestamp.EnsureUtcKind(),
                                EventStatus = string.Empty,
                                Description = desc,
                                AcknowledgedTime = null,
                                AdditionalInfo = null,
                                Source = trig?.Config?.Guid.ToString(),
                                RelatedEventId = null
                            };

                            // The add is not awaited, so its failure is not caught by the handler
                            // below; the continuation logs it instead.
                            _eventCenter?.Value.AddAsync(eventLog).ContinueWith(
                                t => _errLogger.Log(t.Exception.GetBaseException(), trig?.Config?.Guid.ToString(), "storing event"),
                                TaskContinuationOptions.OnlyOnFaulted | TaskContinuationOptions.ExecuteSynchronously);
                        }
                    }
                    catch (Exception ex)
                    {
                        // Evaluation errors, including those rethrown by AlarmTrigger.Evaluate,
                        // are logged per trigger, and that trigger counts as not matched for this
                        // slice.
                        _errLogger.Log(ex, trig?.Config?.Guid.ToString(), "evaluating rule");
                    }
                }
            }
            catch (Exception ex)
            {
                _log.Error("[Alarm] OnCurrentDataProcessed failed:", ex);
            }
            // Runs even after an error, so base processing of the slice is never skipped.
            base.OnCurrentDataProcessing(slice);
        }

        public override void OnCurrentDataProcessed(Slice slice)
        {
            base.OnCurrentDataProcessed(slice);
        }

        public override void OnServiceStop()
        {
            try
            {
                // A later OnServiceStart adds fresh triggers; without this clear, the old ones
                // would be evaluated too.
                _triggers.Clear();
                cnlDic.Clear();
            }
            catch (Exception ex)
            {
                _log.WriteWarning("[Alarm] OnServiceStop cleanup error: " + ex.Message);
            }
            base.OnServiceStop();
        }

        /// <summary>
        /// Same name-or-number fallback as the channel list in alarm text.
        /// </summary>
        private string GetChName(int x) => cnlNameDic.TryGetValue(x, out var name) ? name : x.ToString();
    }
}
