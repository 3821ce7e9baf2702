/*
 * Holds a line's server address, security settings and login, stored as attributes of the
 * ConnectionOptions element. It turns them into the OPC UA endpoint and the user identity that a
 * session needs. CreateEndpoint and CreateUserIdentity read the current properties on each call,
 * so they reflect the last load or edit.
 */
using System.Xml;
using Opc.Ua;

namespace Scada.Comm.Drivers.DrvOpcUa.Config
{
    /// <summary>
    /// How a line connects to its OPC server.
    /// </summary>
    public class OpcConnectionOptions
    {
        public string ServerUrl { get; set; } = "";
        public MessageSecurityMode SecurityMode { get; set; } = MessageSecurityMode.None;
        /// <summary>
        /// CreateEndpoint appends the member's name to SecurityPolicies.BaseUri to build the policy
        /// URI; for example Basic256Sha256 gives the base URI followed by Basic256Sha256. The
        /// member names must therefore match the URI suffixes exactly.
        /// </summary>
        public SecurityPolicy SecurityPolicy { get; set; } = SecurityPolicy.None;
        public AuthenticationMode AuthenticationMode { get; set; } = AuthenticationMode.Anonymous;
        /// <summary>
        /// CreateUserIdentity uses the user name and password only when AuthenticationMode is
        /// Username; otherwise it builds an anonymous identity.
        /// </summary>
        public string Username { get; set; } = "";
        public string Password { get; set; } = "";

        /// <summary>
        /// The server's endpoint with the options' security.
        /// </summary>
        public ConfiguredEndpoint CreateEndpoint() => new(new EndpointDescription(ServerUrl)
        {
            SecurityMode = SecurityMode,
            SecurityPolicyUri = SecurityPolicies.BaseUri + SecurityPolicy
        });

        /// <summary>
        /// The user the session logs in as: the options' user name, or anonymous.
        /// </summary>
        public IUserIdentity CreateUserIdentity() => AuthenticationMode == AuthenticationMode.Username
            ? new UserIdentity(Username, Password)
            : new UserIdentity();

        public void LoadFromXml(XmlElement xmlElem)
        {
            ArgumentNullException.ThrowIfNull(xmlElem, nameof(xmlElem));
            ServerUrl = xmlElem.GetAttrAsString("serverUrl");
            // The fallbacks passed for the three enums match their initializers: None, None and
            // Anonymous.
            SecurityMode = xmlElem.GetAttrAsEnum("securityMode", MessageSecurityMode.None);
            SecurityPolicy = xmlElem.GetAttrAsEnum("securityPolicy", SecurityPolicy.None);
            AuthenticationMode = xmlElem.GetAttrAsEnum("authenticationMode", AuthenticationMode.Anonymous);
            Username = xmlElem.GetAttrAsString("username");
            Password = xmlElem.GetAttrAsString("password");
        }

        /// <summary>
        /// Writes the same attribute names that LoadFromXml reads, so the options round-trip.
        /// </summary>
        public void SaveToXml(XmlElement xmlElem)
        {
            ArgumentNullException.ThrowIfNull(xmlElem, nameof(xmlElem));
            xmlElem.SetAttribute("serverUrl", ServerUrl);
            xmlElem.SetAttribute("securityMode", SecurityMode);
            xmlElem.SetAttribute("securityPolicy", SecurityPolicy);
            xmlElem.SetAttribute("authenticationMode", AuthenticationMode);
            xmlElem.SetAttribute("username", Username);
            xmlElem.SetAttribute("password", Password);
        }
    }
}
