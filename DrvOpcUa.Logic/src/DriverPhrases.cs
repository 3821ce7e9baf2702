/*
 * Holds the driver's messages as static strings with English defaults. Their setters let other
 * text replace them while the program runs.
 */
namespace Scada.Comm.Drivers.DrvOpcUa
{
    /// <summary>
    /// The phrases of the driver's logic and its editing views.
    /// </summary>
    public static class DriverPhrases
    {
        public static string ServerUrlRequired { get; set; } = "The server URL is required.";
        public static string ConnectServerError { get; set; } = "Error connecting to the OPC server";
        public static string DisconnectServerError { get; set; } = "Error disconnecting from the OPC server";
        public static string BrowseServerError { get; set; } = "Error browsing the OPC server";
        public static string GetDataTypeError { get; set; } = "Error getting the data type";
        public static string UnableToReadData { get; set; } = "Unable to read data";
        /// <summary>
        /// {0} is the server URL.
        /// </summary>
        public static string ConnectedToServer { get; set; } = "Connected to the OPC server {0}";
        public static string NotConnected { get; set; } = "Not connected to the OPC server";
        /// <summary>
        /// {0} is the node ID or the path written, and {1} is a status code or an exception
        /// message.
        /// </summary>
        public static string WriteNodeError { get; set; } = "Error writing the node {0}: {1}";
        /// <summary>
        /// Logged when the matched command config is marked as a method.
        /// </summary>
        public static string MethodNotSupported { get; set; } = "Method calls are not supported";
    }
}
