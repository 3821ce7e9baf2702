/*
 * Evaluates one alarm config, a set of per-channel rules, against a channel-to-value map. Evaluate
 * gathers each rule's channel value from the map or from the lookup passed to Init. It returns
 * false if any value is missing or nothing changed since the last call, and otherwise stores the
 * values as a snapshot. Each rule is then checked against that snapshot, and the rule results are
 * combined with all or any according to IsMatchAll.
 */
using NCalc;
using Scada.Data.Models;
using Scada.Server.AlarmRulesData;
using Scada.Server.Enums;
using Scada.Server.Interfaces;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace Bridavel.Alarm.Logic
{
    /// <summary>
    /// 单条告警规则：数据驱动（OnCurrentDataProcessing 推动）
    /// 规则是通过 Config 注入（不可变），如需更新请创建新实例并替换旧实例。
    /// </summary>
    public class AlarmTrigger
    {
        /// <summary>
        /// Set by Init; while it is null, channels missing from the map make Evaluate return false.
        /// </summary>
        private Func<int, CnlData> _getCurrentData;
        public AlarmDataConfig Config { get; }
        /// <summary>
        /// Channel IDs of the rules in rule order; duplicates are kept.
        /// </summary>
        public IReadOnlyCollection<int> Cnls { get; private set; }
        /// <summary>
        /// Values from the last evaluation that had all channels present, used to skip slices with
        /// no change.
        /// </summary>
        private readonly Dictionary<int, CnlData> _lastValues = new();

        public AlarmTrigger(AlarmDataConfig config)
        {
            Config = config ?? throw new ArgumentNullException(nameof(config));
            // Copied at construction, so CnlIDs changed after this point are picked up only when
            // Init runs.
            Cnls = config.AlarmRules.Select(x => x.CnlID).ToList();
        }

        public AlarmTrigger Init(Func<int, CnlData> getCurrentData)
        {
            _getCurrentData = getCurrentData;
            // Rebuilt from the current rules and wrapped read-only.
            Cnls = new ReadOnlyCollection<int>(Config.AlarmRules.Select(x => x.CnlID).ToList());
            return this;
        }

        public bool Evaluate(IReadOnlyDictionary<int, CnlData> cache)
        {
            // Same check, with the per-rule results discarded.
            return Evaluate(cache, out var _);
        }

        public bool Evaluate(IReadOnlyDictionary<int, CnlData> cache,
            out List<(bool, AlarmRuleDataConfig, string)> result)
        {
            // Each entry is the rule's outcome, the rule itself and its extracted value; it stays
            // empty when no rules are evaluated.
            result = new List<(bool, AlarmRuleDataConfig, string)>();
            try
            {
                if (Config.AlarmRules == null || Config.AlarmRules.Count == 0) return false;

                // 1) 先确保需要的所有通道数据都能拿到（优先缓存，不足再兜底拉取）
                var newValues = new Dictionary<int, CnlData>();
                foreach (var rule in Config.AlarmRules)
                {
                    // The map from the slice is used first; the callback is asked only for
                    // channels the slice lacks.
                    if (!cache.TryGetValue(rule.CnlID, out var cd))
                    {
                        // 兜底：只在缺失时触发一次拉取（由外部注入一个回调获取最新点）
                        cd = _getCurrentData?.Invoke(rule.CnlID);
                    }
                    // One missing value aborts the whole evaluation, and the snapshot is left
                    // unchanged.
                    if (cd == null) return false;
                    // Keyed by channel, so rules on the same channel share one value.
                    newValues[rule.CnlID] = cd; // 使用最新值
                }

                // 2) 若无任何变化，直接返回，避免重复评估（减少噪音）
                if (_lastValues.Count == newValues.Count && !_lastValues.Except(newValues).Any()) return false;

                // 3) 更新快照（深筨的话可以做 deep copy；这里浅复制）
                _lastValues.Clear();
                // Reached only when the count differs or some stored pair has no equal in the new
                // values. The copy is shallow, so the CnlData objects are shared.
                foreach (var kv in newValues) _lastValues[kv.Key] = kv.Value;

                // 使用只读快照参与评估
                foreach (var rule in Config.AlarmRules)
                {
                    var ok = EvaluateRule(rule, _lastValues, out var currentValue);
                    result.Add((ok, rule, currentValue));
                }

                // Example: with two rules, where only one holds, IsMatchAll true gives false and
                // IsMatchAll false gives true.
                return Config.IsMatchAll ? result.All(x => x.Item1) : result.Any(x => x.Item1);
            }
            catch (Exception)
            {
                // Rethrown, so the caller logs a broken rule and counts it as not matched.
                throw;
            }
        }

        /// <summary>
        /// Any rule that cannot be evaluated, whether from a zero channel, missing data, a null
        /// payload, a failed extraction, a missing threshold or an unmapped operator, yields false.
        /// </summary>
        private bool EvaluateRule(AlarmRuleDataConfig rule, Dictionary<int, CnlData> cache, out string currentValue)
        {
            currentValue = null;
            if (rule.CnlID == 0) return false;
            if (!cache.TryGetValue(rule.CnlID, out var cd)) return false;

            var payload = cd.Payload; // assume Payload gives typed value
            if (payload == null) return false;

            // compute current value once and pass a normalized string to operator mappers
            if (!RuleValueExtractor.TryGetRuleValueString(rule, payload, out var val)) return false;
            // Set before the operator checks, so a value is reported even when the comparison
            // fails.
            currentValue = val;

            // Boolean rules (operator-less) evaluated by exact string comparisons
            if (rule.AlarmRule == AlarmRule.True)
                return NCalcMini.EvalBinary(val, "==", "true");
            // True and False rules ignore JudgeContent and compare the value with a fixed literal.
            if (rule.AlarmRule == AlarmRule.False)
                return NCalcMini.EvalBinary(val, "==", "false");

            // List-based rules: In/NotIn use JudgeContent as a comma-separated list
            if (rule.AlarmRule is AlarmRule.In or AlarmRule.NotIn)
            {
                var listStr = rule.JudgeContent?.Trim();
                if (string.IsNullOrEmpty(listStr)) return false;
                // NotIn reuses the In check with its result inverted.
                var invert = rule.AlarmRule == AlarmRule.NotIn;
                return NCalcMini.EvalIn(val, listStr, invert);
            }

            // True, False, In and NotIn were handled above; anything else that has no operator
            // mapping yields null.
            var comparator = AlarmRuleToOp(rule.AlarmRule); // "==","!=",">","<",">=","<="
            if (comparator == null) return false;

            var threshold = rule.JudgeContent?.Trim();
            // A missing or blank threshold makes the rule not match.
            if (string.IsNullOrEmpty(threshold)) return false;

            return NCalcMini.EvalBinary(val, comparator, threshold);
        }


        // map UI rule → reference op  (保持与参考一致 ==, !=, >, <)
        private static string AlarmRuleToOp(AlarmRule? rule)
        {
            // A null or unlisted rule maps to null, which EvaluateRule treats as not matched.
            return rule switch
            {
                AlarmRule.Eq => "==",
                AlarmRule.Neq => "!=",
                AlarmRule.Larger => ">",
                AlarmRule.Less => "<",
                AlarmRule.EqLarger => ">=",
                AlarmRule.EqLess => "<=",
                _ => null
            };
        }
    }
}
