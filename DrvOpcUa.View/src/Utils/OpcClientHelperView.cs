using Opc.Ua.Client;
using Scada.Log;

namespace Scada.Comm.Drivers.DrvOpcUa.Utils
{
    /// <summary>
    /// Connects the device editor to the OPC server of a line, with the line's connection options.
    /// </summary>
    public class OpcClientHelperView
    {
        private readonly OpcConnectionOptions connectionOptions;
        private readonly ILog log;

        /// <param name="appDirs">The directories of the edited communicator configuration; the
        /// editor's client keeps no files of its own there.</param>
        public OpcClientHelperView(OpcConnectionOptions connectionOptions, ILog log, AppDirs appDirs)
        {
            this.connectionOptions = connectionOptions ?? throw new ArgumentNullException(nameof(connectionOptions));
            this.log = log ?? throw new ArgumentNullException(nameof(log));
        }

        /// <summary>
        /// Accepts the server's certificate when it is not trusted.
        /// </summary>
        public bool AutoAccept { get; set; }

        /// <summary>
        /// The session of the last successful connection.
        /// </summary>
        public ISession OpcSession { get; private set; }

        /// <summary>
        /// Connects to the server with the options' security and user; throws when the server refuses.
        /// </summary>
        public async Task ConnectAsync()
        {
            ApplicationConfiguration config = new()
            {
                ApplicationName = "DrvOpcUa.View",
                SecurityConfiguration = new SecurityConfiguration { AutoAcceptUntrustedCertificates = AutoAccept }
            };
            OpcSession = await Session.Create(config, connectionOptions.CreateEndpoint(), false, config.ApplicationName, 60000,
                connectionOptions.CreateUserIdentity(), null);
            log.WriteAction(string.Format(DriverPhrases.ConnectedToServer, connectionOptions.ServerUrl));
        }
    }
}
