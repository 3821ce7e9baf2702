/*
 * Runs one device whose values live in its own local SQLite file rather than on hardware.
 * OnCommLineStart opens the file, and it must run before InitDeviceTags, which uses the context
 * without a null check. InitDeviceTags creates one tag per stored point and remembers each point
 * by code. Every Session rereads all undeleted points and publishes their values. SendCommand
 * checks a command against the remembered point and writes its payload text to the file, so the
 * next Session publishes the new value.
 */
using DrvLocalPersister.Common;
using DrvLocalPersister.Shared;
using Scada.Comm.Config;
using Scada.Comm.Devices;
using Scada.Comm.Drivers;
using Scada.Data.Models;
using Scada.Transport;
using System.Collections.Concurrent;
using System.Text.Json;


namespace DrvLocalPersister.Logic
{
    /// <summary>
    /// ドライバーロジック
    /// </summary>
    public class DevLocalPersisterLogic : DeviceLogic
    {
        private readonly ICommContext commContext;       // 通信コンテキストを提供する
        private readonly ILineContext lineContext;       // 回線コンテキストを提供する
        private readonly DeviceConfig deviceConfig;      // デバイス構成を提供する
        private DataSourceContext? _context;             // データソースコンテキスト
        /// <summary>
        /// Serializes SendCommand calls, which may come from more than one thread.
        /// </summary>
        private readonly object localLock = new();
        /// <summary>
        /// Maps tag code to point. It is filled only by InitDeviceTags, so a point added to the
        /// file later is published by Session but cannot be commanded until tags are initialized
        /// again.
        /// </summary>
        private Dictionary<string, DataPoint> PointMap = [];
        /// <summary>
        /// 最後の更新時間
        /// </summary>
        private DateTime lastUpdateTime = DateTime.MinValue;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public DevLocalPersisterLogic(
            ICommContext commContext, ILineContext lineContext, DeviceConfig deviceConfig)
            : base(commContext, lineContext, deviceConfig)
        {
            this.commContext = commContext;
            this.lineContext = lineContext;
            this.deviceConfig = deviceConfig;

            // Driver state
            CanSendCommands = true;
            // The device reads only a local file, so no connection is needed.
            ConnectionRequired = false;
        }

        /// <summary>
        /// 通信回線の開始直後に呼ばれる
        /// </summary>
        public override void OnCommLineStart()
        {
            // データベースファイルを開きます
            var dbPath = LocalPersisterHelper.GetFilePath(commContext.AppDirs.ConfigDir, lineContext.CommLineNum, deviceConfig.DeviceNum);
            Log.WriteAction("[Startup] Initialized local data source. Database path: " + dbPath);
            // Init builds the FreeSql instance and syncs the DataPoint table, so the selects that
            // follow find the table.
            _context = new DataSourceContext(dbPath).Init();
        }
        /// <summary>
        /// 通信回線の終了直前に呼ばれる
        /// </summary>
        public override void OnCommLineTerminate()
        {
            Log.WriteAction("[Shutdown] Disposing data source context.");
            // The null check covers the case where the line start never created a context.
            _context?.Dispose();
        }

        /// <summary>
        /// 装置タグを初期化する
        /// </summary>
        public override void InitDeviceTags()
        {
            Log.WriteAction("[InitDeviceTags] Starting device tag initialization.");
            TagGroup tagGroup = new TagGroup();
            // This blocks on the task, and deleted rows are left out of the result. Codes come
            // from the unique Id, so no two tags share a code.
            var data = _context.SelectAllAsync().Result;
            foreach (DataPoint item in data)
            {
                tagGroup.AddTag(item.GetCode(), item.Name);
                PointMap[item.GetCode()] = item;
            }
            DeviceTags.AddGroup(tagGroup);
            Log.WriteAction($"[InitDeviceTags] Initialization completed. Total tags: {PointMap.Count}");
        }

        /// <summary>
        /// 装置データを初期化する
        /// </summary>
        public override void InitDeviceData()
        {
            Log.WriteAction("[InitDeviceData] Initializing device data (empty implementation).");
            base.InitDeviceData();
        }

        /// <summary>
        /// ポーリングデバイスの通信セッションを実行する
        /// </summary>
        public override void Session()
        {
            // The base call stamps LastSessionTime.
            base.Session();

            try
            {
                // With no context, the device is marked Error and every value is made undefined.
                // The early return skips FinishSession, so the Error status stays.
                if (_context == null)
                {
                    Log.WriteError("[Session] Data source context is not initialized.");
                    DeviceStatus = DeviceStatus.Error;
                    DeviceData.Invalidate();
                    return;
                }

                // ローカルファイルから値を読み出す
                var data = _context.SelectAllAsync().Result;

                // An empty table skips SetDeviceData, so LastRequestOK keeps its last value. After
                // a command has run, that value is false, and FinishSession then reports Error.
                if (data.Any())
                {
                    // デバイスデータの設定
                    SetDeviceData(data);
                    lastUpdateTime = DateTime.MinValue;

                }

                SleepPollingDelay();
            }
            catch (Exception ex)
            {
                // The exception is logged and rethrown, so FinishRequest and FinishSession do not
                // run for this session.
                Log.WriteError(ex, "[Session] Exception occurred during session processing.");
                // 例外を再度スローする
                throw;
            }

            FinishRequest();
            FinishSession();
        }

        private void SetDeviceData(List<DataPoint> data)
        {
            LastSessionTime = DateTime.UtcNow;
            // This is what makes FinishSession report Normal after a session that read data.
            LastRequestOK = true;

            foreach (var row in data)
            {
                string tagCode = row.GetCode();
                // An empty Value falls back to Default. For example, Value "" with Default "0" on
                // a BOOLEAN point publishes false with status 1.
                var valStr = string.IsNullOrEmpty(row.Value) ? row.Default : row.Value;
                // データ型設定に応じて値を変換
                if (LocalPersisterHelper.TryConvertStringToValue(valStr, row.DataType, out var value))
                {
                    DeviceData.Set(tagCode, value, 1);
                }
                else
                {
                    // Text that cannot be parsed publishes an empty string with status 0, so the
                    // tag shows as undefined instead of keeping an old value.
                    DeviceData.Set<string>(tagCode, string.Empty, 0);
                }
            }
        }

        /// <summary>
        /// Sends a command to the device
        /// </summary>
        public override void SendCommand(TeleCommand cmd)
        {
            // Monitor.Enter is inside the try, and the lock is released in the finally on every
            // path out.
            try
            {
                // 指令は複数スレッドから呼び出される可能性があります
                Monitor.Enter(localLock);
                // コマンドをログに記録する
                base.SendCommand(cmd);
                // Nothing below sets this back to true, even on success. The next Session that
                // reads data does that.
                LastRequestOK = false;

                if (_context == null)
                {
                    Log.WriteError($"[SendCommand] Command failed: data source context is not initialized. Cmd: {cmd.CmdCode}, Val: {cmd.CmdVal}");
                    return;
                }
                if (!PointMap.TryGetValue(cmd.CmdCode, out var datapoint))
                {
                    Log.WriteError("[SendCommand] Command failed: data point not found. Cmd: " + cmd.CmdCode);
                    return;
                }
                // Both the CmdVal text and the Payload text must parse as the point's type before
                // anything is stored.
                if (!LocalPersisterHelper.TryConvertStringToValue(cmd.CmdVal.ToString(), datapoint.DataType, out var val))
                {
                    Log.WriteError($"[SendCommand] Command failed: value conversion error. Cmd: {cmd.CmdCode}, Raw: {cmd.CmdVal}, Expected: {datapoint.DataType}");
                    return;
                }
                // Only the raw Payload text is saved, not the parsed value. A BOOLEAN payload "
                // TRUE " passes the check and is stored as " TRUE ", which later reads back as
                // true. UpdateByCodeAsync returns false on any exception instead of throwing.
                if (!LocalPersisterHelper.TryConvertStringToValue(cmd.Payload.ToString(), datapoint.DataType, out var payloadValue))
                {
                    Log.WriteAction($"[SendCommand] TryConvertStringToValue Failed. DataType: {datapoint.DataType}, Updated value: {cmd?.Payload.ToString()}");
                    return;
                }
                //ローカルファイルに値を保存する
                if (_context.UpdateByCodeAsync(datapoint.Id, cmd.Payload.ToString()).Result)
                {
                    Log.WriteAction($"[SendCommand] Command executed successfully. Cmd: {cmd.CmdCode}, Updated value: {cmd.CmdVal}");
                }
                else
                {
                    Log.WriteError($"[SendCommand] Command failed: data update failed. Cmd: {cmd.CmdCode}, Val: {cmd.CmdVal}");
                }

            }
            catch (Exception ex)
            {
                // Unlike Session, exceptions here are logged and swallowed.
                Log.WriteError(ex, $"[SendCommand] Exception occurred while executing command. Cmd: {cmd.CmdCode}, Val: {cmd.CmdVal}");
            }
            finally
            {
                Monitor.Exit(localLock);
            }
        }
    }

}
