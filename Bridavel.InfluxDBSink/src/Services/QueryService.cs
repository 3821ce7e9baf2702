/*
 * Turns a series request into one InfluxQL SELECT over the "Numeric" measurement, runs it, and
 * reshapes the rows into aligned per-channel value lists. Rows are first grouped by timestamp and
 * channel. Each requested channel then gets one value per distinct timestamp, in the requested
 * order, so every list is as long as the timestamp list. A row that fails to parse is logged and
 * skipped; any other failure is logged and rethrown.
 */
using InfluxData.Net.InfluxDb;
using InfluxData.Net.InfluxDb.Models.Responses;
using Scada.Data.Dto.DataQuery;
using Scada.Log;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Bridavel.InfluxDBSink.Infrastructure;

namespace Bridavel.InfluxDBSink.Services
{
    internal class QueryService
    {
        readonly InfluxDbClient _client;
        readonly InfluxDBSinkOptions _options;
        readonly ILog _log;

        public QueryService(InfluxDbClient client, InfluxDBSinkOptions options, ILog log)
        {
            _client = client;
            _options = options;
            _log = log;
        }

        public async Task<QuerySeriesResponse> QueryStatistics(QuerySeriesRequest request)
        {
            try
            {
                // Range takes the request's own bounds, either of which may be null; Slide ends at
                // this UTC instant and starts at now plus CalcTimeSpan(); any other mode throws
                // and is logged by the outer catch.
                var now = DateTime.UtcNow;

                // 1. 处理时间范围逻辑
                var times = request.Mode switch
                {
                    QueryMode.Range => (request.TimeStart, request.TimeEnd),
                    QueryMode.Slide => (now.Add(request.CalcTimeSpan()), now),
                    _ => throw new ArgumentOutOfRangeException()
                };

                // Only numeric points are read; WriteService stores text values under a separate
                // measurement.
                var measurement = "Numeric";

                // 2. 构建 WHERE 子句

                var targets = request.Cnls ?? new List<string>();
                var whereClauses = new List<string>();

                // 管道号过滤 (OR 逻辑)
                if (targets.Count == 1)
                {
                    whereClauses.Add($"\"Cnl\" = '{EscapeLiteral(targets[0])}'");
                }
                else if (targets.Count > 1)
                {
                    var cnlConditions = string.Join(" OR ", targets.Select(cnl => $"\"Cnl\" = '{EscapeLiteral(cnl)}'"));
                    whereClauses.Add($"({cnlConditions})");
                }

                // 时间范围
                if (times.Item1.HasValue)
                    whereClauses.Add($"time >= '{times.Item1.Value:yyyy-MM-ddTHH:mm:ssZ}'");

                // Bounds are formatted as given with a literal Z and whole seconds, so the
                // DateTime values are taken as UTC and their milliseconds are dropped.
                if (times.Item2.HasValue)
                    whereClauses.Add($"time <= '{times.Item2.Value:yyyy-MM-ddTHH:mm:ssZ}'");

                // Example: Cnls ["3","7"] with both bounds and Limit 10 gives WHERE ("Cnl" = '3'
                // OR "Cnl" = '7') AND time >= '...' AND time <= '...' ORDER BY time ASC LIMIT 10;
                // with no channels and no bounds the WHERE clause is left out entirely.
                var whereClause = whereClauses.Count > 0 ? $"WHERE {string.Join(" AND ", whereClauses)}" : "";

                // 3. 排序与限制 (InfluxDB 使用标准的 DESC/ASC + LIMIT)
                var orderDirection = request.Order == OrderType.Desc ? "DESC" : "ASC";
                // A null, zero or negative limit adds no LIMIT clause.
                var limitClause = request.Limit is > 0 ? $"LIMIT {request.Limit.Value}" : "";

                // 4. 构建完整 SQL (包含 "Cnl" 以确保返回 Tags 结果)
                var sql = $"SELECT time, \"Val\", \"Cnl\" FROM \"{measurement}\" {whereClause} ORDER BY time {orderDirection} {limitClause}".Trim();

                _log.WriteInfo($"[QueryService] InfluxQL: {sql}");

                // 5. 执行查询 (InfluxDB.Net 返回的是嵌套 List 结构)
                var responses = await _client.Client.QueryAsync(sql, _options.DbName);

                // Only the first returned series is read.
                var seriesInfo = responses.FirstOrDefault();
                var rawData = new Dictionary<DateTime, Dictionary<string, double>>();

                // 6. 解析结果
                if (seriesInfo != null && seriesInfo.Values != null)
                {
                    // 获取列的索引位置
                    int timeIdx = seriesInfo.Columns.IndexOf("time");
                    // A missing column gives index -1, which makes every row throw and be logged
                    // by the per-row catch.
                    int valIdx = seriesInfo.Columns.IndexOf("Val");
                    int cnlIdx = seriesInfo.Columns.IndexOf("Cnl");

                    foreach (var row in seriesInfo.Values)
                    {
                        try
                        {
                            var timeStr = row[timeIdx]?.ToString();
                            var val = row[valIdx];
                            // A row without a channel tag is filed under "0".
                            var cnl = row[cnlIdx]?.ToString() ?? "0";

                            if (DateTime.TryParse(timeStr, out var dt))
                            {
                                if (!rawData.TryGetValue(dt, out var dict))
                                {
                                    dict = new Dictionary<string, double>();
                                    rawData[dt] = dict;
                                }

                                // 转换为 double (兼容 Gen.Numeric 和 Gen.Real)
                                double value = double.NaN;
                                if (val is double d)
                                    value = d;
                                else if (val != null && double.TryParse(val.ToString(), out var parsed))
                                    value = parsed;

                                // If two rows share a timestamp and channel, the later row
                                // overwrites the earlier one; a value that is neither a double nor
                                // parseable is stored as NaN.
                                dict[cnl] = value;
                            }
                        }
                        catch (Exception ex)
                        {
                            _log.WriteError($"[QueryService] Failed to parse row data: {ex}");
                        }
                    }
                }

                // 7. 构建严丝合缝的同步快照 (Anti-Corruption Layer)
                var sortedTimes = request.Order == OrderType.Desc 
                    ? rawData.Keys.OrderByDescending(t => t).ToList()
                    : rawData.Keys.OrderBy(t => t).ToList(); // 保持按时间正序或倒序

                var resultSet = new Dictionary<string, List<double>>();
                // Channels come from the request, not the rows, so rows for channels not asked for
                // are dropped, and an empty channel list yields timestamps with an empty result
                // set.
                foreach (var cnl in targets)
                {
                    resultSet[cnl] = new List<double>();
                }

                foreach (var t in sortedTimes)
                {
                    var timeData = rawData[t];
                    foreach (var cnl in targets)
                    {
                        timeData.TryGetValue(cnl, out var val);
                        // Example: with times t1 and t2 and channel 7 written only at t1, channel
                        // 7 becomes [v, 0]; a NaN stored for a row stays NaN.
                        resultSet[cnl].Add(val); // 缺失值将被统一补齐为 0
                    }
                }

                return new QuerySeriesResponse
                {
                    Timestamp = sortedTimes,
                    ResultSet = resultSet
                };
            }
            catch (Exception ex)
            {
                _log.WriteError($"[QueryService] Failed to query statistics: {ex}");
                throw;
            }
        }

        /// <summary>
        /// Backslashes are doubled before quotes are escaped, so the backslash added before a quote
        /// is not itself doubled; a null value yields null.
        /// </summary>
        private static string EscapeLiteral(string value)
        {
            return value?.Replace("\\", "\\\\").Replace("'", "\\'");
        }
    }
}
