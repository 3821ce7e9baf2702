// Stand-in for the base platform's server host program.
// Usage: ScadaServer [config file]; the default is Config/ScadaServerConfig.json beside the program.
using Scada.Log;
using Scada.Server.Host;

string exeDir = AppContext.BaseDirectory;
string configFile = args.Length > 0 ? args[0] : Path.Combine(exeDir, "Config", ServerHostConfig.DefaultFileName);
await using var host = new ServerHost(ServerHostConfig.Load(configFile), exeDir, new LogFile());
await host.StartAsync();
await host.WaitForShutdownAsync();
