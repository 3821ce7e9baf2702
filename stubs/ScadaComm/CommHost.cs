// Stand-in for the base platform's communicator: loads the drivers, runs each line's devices in the
// platform's order, sends their current data to the server and hands the server's commands to them.
using System.Reflection;
using Scada.Comm.Config;
using Scada.Comm.Devices;
using Scada.Comm.Drivers;
using Scada.Comm.Services;
using Scada.Data.Models;
using Scada.Extension;
using Scada.Log;
using Scada.Protocol;
using Scada.Storages;
using Scada.Transport;

namespace Scada.Comm.Host
{
    public class CommHost : ICommContext
    {
        private readonly CancellationTokenSource stop = new();
        private readonly List<Thread> threads = [];
        private ICollectorInteraction collector;

        public CommHost(CommHostConfig config, string exeDir, ILog log)
        {
            Config = config;
            Log = log;
            AppDirs = new CommDirs();
            AppDirs.Init(exeDir);
            Storage = new FileStorage(AppDirs);
        }

        public CommHostConfig Config { get; }
        public CommDirs AppDirs { get; }
        public ILog Log { get; }
        public IStorage Storage { get; }
        public List<DeviceLogic> Devices { get; } = [];

        private class LineContext(LineConfig lineConfig, ILog log) : ILineContext
        {
            public int CommLineNum => LineConfig.CommLineNum;
            public LineConfig LineConfig { get; } = lineConfig;
            public ILog Log { get; } = log;
        }

        /// <summary>
        /// Creates the devices of the active lines and starts one thread per line.
        /// </summary>
        public void Start()
        {
            collector = new CollectorInteraction(Config.Server, Log);

            foreach (LineHostConfig line in Config.Lines.Where(l => l.Active))
            {
                DriverLogic driver = LoadDriver(line.Driver);
                var lineContext = new LineContext(line, Log);
                var devices = line.Devices.Where(d => d.Active)
                    .Select(d => (Device: driver.CreateDevice(lineContext, d), Config: d)).ToList();
                Devices.AddRange(devices.Select(d => d.Device));

                Thread thread = new(() => RunLine(devices)) { IsBackground = true, Name = "Line " + line.CommLineNum };
                threads.Add(thread);
                thread.Start();
            }

            Log.WriteAction($"Communicator started, {Devices.Count} devices");
        }

        /// <summary>
        /// Loads the driver assembly {code}.Logic.dll beside the program and creates its driver logic.
        /// </summary>
        private DriverLogic LoadDriver(string code)
        {
            // This stub loads the driver from the program's own directory, whereas the platform's
            // communicator loads driver assemblies from its Drv subdirectory.
            Assembly assembly = Assembly.LoadFrom(Path.Combine(AppDirs.ExeDir, code + ".Logic.dll"));
            Type type = assembly.GetExportedTypes().First(t => t.IsSubclassOf(typeof(DriverLogic)) && !t.IsAbstract);
            return (DriverLogic)Activator.CreateInstance(type, (ICommContext)this);
        }

        private void RunLine(List<(DeviceLogic Device, DeviceHostConfig Config)> devices)
        {
            foreach (var (device, _) in devices)
                Call(device, "start", device.OnCommLineStart);

            foreach (var (device, _) in devices)
            {
                Call(device, "init", () =>
                {
                    device.InitDeviceTags();
                    device.InitDeviceData();
                });
            }

            List<int> deviceNums = devices.Select(d => d.Device.DeviceNum).ToList();

            while (!stop.IsCancellationRequested)
            {
                foreach (var (device, config) in devices)
                {
                    Call(device, "session", device.Session);
                    SendCurrentData(device, config);
                }

                TeleCommand cmd;
                while (!stop.IsCancellationRequested && (cmd = collector.GetCommand(deviceNums)) != null)
                {
                    DeviceLogic device = devices.FirstOrDefault(d => d.Device.DeviceNum == cmd.DeviceNum).Device;
                    if (device?.CanSendCommands == true)
                        Call(device, "command", () => device.SendCommand(cmd));
                }
            }

            foreach (var (device, _) in devices)
                Call(device, "terminate", device.OnCommLineTerminate);
        }

        private void Call(DeviceLogic device, string stage, Action action)
        {
            try
            {
                action();
            }
            catch (Exception ex)
            {
                Log.WriteError(ex, $"{device.Title}: {stage} failed");
            }
        }

        /// <summary>
        /// Sends the values of the device's tags that have channels as one slice.
        /// </summary>
        private void SendCurrentData(DeviceLogic device, DeviceHostConfig config)
        {
            var cnlNums = new List<int>();
            var data = new List<CnlData>();

            foreach (DeviceTag tag in device.DeviceTags.All)
            {
                if (config.Cnls.TryGetValue(tag.Code, out int cnlNum) && device.DeviceData.TryGet(tag.Code, out object value, out int stat))
                {
                    Payload payload = Payload.Create(value);
                    CnlData cnlData = new(0, stat, payload);
                    cnlData.Val = cnlData.TryGetNumber(out double number) ? number : 0;
                    cnlNums.Add(cnlNum);
                    data.Add(cnlData);
                }
            }

            if (cnlNums.Count > 0)
            {
                collector.WriteCurrentData([new Slice(DateTime.UtcNow, [.. cnlNums], [.. data]) { DeviceNum = device.DeviceNum }],
                    WriteDataFlags.Default);
            }
        }

        public void Stop()
        {
            stop.Cancel();
            threads.ForEach(t => t.Join());
            Log.WriteAction("Communicator stopped");
        }
    }
}
