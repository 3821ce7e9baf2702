// Stand-in for the base platform's communicator program.
// Usage: ScadaComm.Host [config file]; the default is Config/ScadaCommConfig.json beside the program.
using System.Runtime.InteropServices;
using Scada.Comm.Host;
using Scada.Log;

string exeDir = AppContext.BaseDirectory;
string configFile = args.Length > 0 ? args[0] : Path.Combine(exeDir, "Config", CommHostConfig.DefaultFileName);
var host = new CommHost(CommHostConfig.Load(configFile), exeDir, new LogFile());
host.Start();

var stop = new TaskCompletionSource();
using var sigint = PosixSignalRegistration.Create(PosixSignal.SIGINT, c => { c.Cancel = true; stop.TrySetResult(); });
using var sigterm = PosixSignalRegistration.Create(PosixSignal.SIGTERM, c => { c.Cancel = true; stop.TrySetResult(); });
await stop.Task;
host.Stop();
