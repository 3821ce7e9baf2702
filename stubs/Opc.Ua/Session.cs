// Stand-in for the OPC UA .NET stack: the client session with its Browse, Read and Write services,
// subscriptions with monitored items and the browser, talking to the in-memory AddressSpaceServer.
using Opc.Ua.StandIn;

namespace Opc.Ua
{
    public static class SecurityPolicies
    {
        public const string BaseUri = "http://opcfoundation.org/UA/SecurityPolicy#";
        public const string None = BaseUri + "None";
    }

    public enum UserTokenType { Anonymous, UserName, Certificate, IssuedToken }

    public interface IUserIdentity
    {
        UserTokenType TokenType { get; }
        string DisplayName { get; }
    }

    public class UserIdentity : IUserIdentity
    {
        /// <summary>
        /// An anonymous user.
        /// </summary>
        public UserIdentity()
        {
            TokenType = UserTokenType.Anonymous;
            DisplayName = "Anonymous";
        }

        public UserIdentity(string username, string password)
        {
            TokenType = UserTokenType.UserName;
            DisplayName = username;
            Password = password;
        }

        public UserTokenType TokenType { get; }
        public string DisplayName { get; }
        internal string Password { get; }
    }

    public class ApplicationConfiguration
    {
        public string ApplicationName { get; set; }
        /// <summary>
        /// The client's certificate checks; without them the server's certificate is not checked.
        /// </summary>
        public SecurityConfiguration SecurityConfiguration { get; set; }
    }

    public class SecurityConfiguration
    {
        /// <summary>
        /// Accepts a server certificate that is not trusted; the servers here have only such certificates.
        /// </summary>
        public bool AutoAcceptUntrustedCertificates { get; set; }
    }

    public class EndpointDescription
    {
        public EndpointDescription(string endpointUrl)
        {
            EndpointUrl = endpointUrl;
        }

        public string EndpointUrl { get; set; }
        public MessageSecurityMode SecurityMode { get; set; } = MessageSecurityMode.None;
        public string SecurityPolicyUri { get; set; } = SecurityPolicies.None;
    }

    public class ConfiguredEndpoint
    {
        public ConfiguredEndpoint(EndpointDescription description)
        {
            Description = description;
        }

        public EndpointDescription Description { get; }
    }
}

namespace Opc.Ua.Client
{
    public delegate void FastDataChangeNotificationEventHandler(Subscription subscription, DataChangeNotification notification, IList<string> stringTable);

    public interface ISession : IDisposable
    {
        bool Connected { get; }
        NamespaceTable NamespaceUris { get; }
        IServiceMessageContext MessageContext { get; }
        IEncodeableFactory Factory { get; }
        Subscription DefaultSubscription { get; }

        bool AddSubscription(Subscription subscription);
        bool RemoveSubscription(Subscription subscription);

        ResponseHeader Read(RequestHeader requestHeader, double maxAge, TimestampsToReturn timestampsToReturn,
            ReadValueIdCollection nodesToRead, out DataValueCollection results, out DiagnosticInfoCollection diagnosticInfos);

        ResponseHeader Write(RequestHeader requestHeader, WriteValueCollection nodesToWrite,
            out StatusCodeCollection results, out DiagnosticInfoCollection diagnosticInfos);

        ResponseHeader Browse(RequestHeader requestHeader, ViewDescription view, NodeId nodeToBrowse, uint maxResultsToReturn,
            BrowseDirection browseDirection, NodeId referenceTypeId, bool includeSubtypes, uint nodeClassMask,
            out byte[] continuationPoint, out ReferenceDescriptionCollection references);

        ResponseHeader BrowseNext(RequestHeader requestHeader, bool releaseContinuationPoint, byte[] continuationPoint,
            out byte[] revisedContinuationPoint, out ReferenceDescriptionCollection references);

        void Close();
    }

    /// <summary>
    /// A session with a server; a call on a closed session or a stopped server throws BadNotConnected.
    /// </summary>
    public class Session : ISession
    {
        private readonly AddressSpaceServer server;
        private readonly List<Subscription> subscriptions = [];
        private bool closed;

        private Session(AddressSpaceServer server, string sessionName)
        {
            this.server = server;
            SessionName = sessionName;
            MessageContext = new ServiceMessageContext { Factory = Factory, NamespaceUris = server.NamespaceUris };
        }

        public string SessionName { get; }
        public bool Connected => !closed && server.IsRunning;
        public NamespaceTable NamespaceUris => server.NamespaceUris;
        public IServiceMessageContext MessageContext { get; }
        public IEncodeableFactory Factory { get; } = new EncodeableFactory();

        public Subscription DefaultSubscription { get; } = new()
        {
            PublishingEnabled = true,
            PublishingInterval = 1000,
            KeepAliveCount = 10,
            LifetimeCount = 1000
        };

        public IEnumerable<Subscription> Subscriptions
        {
            get
            {
                lock (subscriptions)
                    return subscriptions.ToList();
            }
        }

        internal AddressSpaceServer Server
        {
            get
            {
                if (!Connected)
                    throw new ServiceResultException(StatusCodes.BadNotConnected, "The session is not connected.");
                return server;
            }
        }

        /// <summary>
        /// Connects to the server at the endpoint with the endpoint's security and the user identity; a
        /// secured endpoint needs a client that accepts the server's untrusted certificate or checks none.
        /// </summary>
        public static Task<Session> Create(ApplicationConfiguration configuration, ConfiguredEndpoint endpoint, bool updateBeforeConnect,
            string sessionName, uint sessionTimeout, IUserIdentity identity, IList<string> preferredLocales)
        {
            // In this stub the server's security and identity checks in ActivateSession run before
            // the certificate check below, so their errors come first; the real client validates
            // the server certificate while opening the secure channel, before any session is
            // activated. updateBeforeConnect, sessionTimeout and preferredLocales are ignored
            // here, and no endpoint list is fetched from the server.
            AddressSpaceServer server = AddressSpaceServer.Find(endpoint.Description.EndpointUrl) ??
                throw new ServiceResultException(StatusCodes.BadCommunicationError, $"No server answers at {endpoint.Description.EndpointUrl}.");
            server.ActivateSession(endpoint.Description.SecurityMode, endpoint.Description.SecurityPolicyUri, identity as UserIdentity);
            if (endpoint.Description.SecurityMode is MessageSecurityMode.Sign or MessageSecurityMode.SignAndEncrypt &&
                configuration.SecurityConfiguration is { AutoAcceptUntrustedCertificates: false })
            {
                throw new ServiceResultException(StatusCodes.BadCertificateUntrusted, "The server's certificate is not trusted.");
            }
            return Task.FromResult(new Session(server, sessionName));
        }

        public bool AddSubscription(Subscription subscription)
        {
            lock (subscriptions)
            {
                if (subscriptions.Contains(subscription))
                    return false;
                subscriptions.Add(subscription);
            }
            subscription.Session = this;
            return true;
        }

        public bool RemoveSubscription(Subscription subscription)
        {
            if (subscription.Created)
                subscription.Delete(true);
            lock (subscriptions)
                return subscriptions.Remove(subscription);
        }

        public ResponseHeader Read(RequestHeader requestHeader, double maxAge, TimestampsToReturn timestampsToReturn,
            ReadValueIdCollection nodesToRead, out DataValueCollection results, out DiagnosticInfoCollection diagnosticInfos)
        {
            EnsureNotEmpty(nodesToRead);
            results = new DataValueCollection(nodesToRead.Select(r => Server.Read(r, timestampsToReturn)));
            diagnosticInfos = [];
            return new ResponseHeader();
        }

        public ResponseHeader Write(RequestHeader requestHeader, WriteValueCollection nodesToWrite,
            out StatusCodeCollection results, out DiagnosticInfoCollection diagnosticInfos)
        {
            EnsureNotEmpty(nodesToWrite);
            results = new StatusCodeCollection(nodesToWrite.Select(w => Server.Write(w)));
            diagnosticInfos = [];
            return new ResponseHeader();
        }

        public ResponseHeader Browse(RequestHeader requestHeader, ViewDescription view, NodeId nodeToBrowse, uint maxResultsToReturn,
            BrowseDirection browseDirection, NodeId referenceTypeId, bool includeSubtypes, uint nodeClassMask,
            out byte[] continuationPoint, out ReferenceDescriptionCollection references)
        {
            references = Server.Browse(nodeToBrowse, browseDirection, referenceTypeId, includeSubtypes, nodeClassMask,
                maxResultsToReturn, out continuationPoint);
            return new ResponseHeader();
        }

        public ResponseHeader BrowseNext(RequestHeader requestHeader, bool releaseContinuationPoint, byte[] continuationPoint,
            out byte[] revisedContinuationPoint, out ReferenceDescriptionCollection references)
        {
            references = Server.BrowseNext(continuationPoint, releaseContinuationPoint, out revisedContinuationPoint);
            return new ResponseHeader();
        }

        private static void EnsureNotEmpty(System.Collections.ICollection request)
        {
            if (request == null || request.Count == 0)
                throw new ServiceResultException(StatusCodes.BadNothingToDo);
        }

        /// <summary>
        /// Deletes the session's subscriptions and closes it.
        /// </summary>
        public void Close()
        {
            if (closed)
                return;
            foreach (Subscription subscription in Subscriptions)
            {
                try
                {
                    RemoveSubscription(subscription);
                }
                catch (ServiceResultException)
                {
                    // the server is gone, and its subscriptions with it
                }
            }
            closed = true;
        }

        public void Dispose() => Close();
    }

    /// <summary>
    /// A subscription: the server publishes the changes of its monitored items every publishing
    /// interval to the FastDataChangeCallback.
    /// </summary>
    public class Subscription
    {
        private readonly List<MonitoredItem> items = [];

        public Subscription()
        {
        }

        /// <summary>
        /// Creates a subscription with the settings of the template.
        /// </summary>
        public Subscription(Subscription template)
        {
            // Unlike the real copy constructor, this stub does not clone the template's monitored
            // items, its callback or its handle. Only the settings below and a new DefaultItem,
            // which has a fresh client handle, are taken over.
            if (template != null)
            {
                DisplayName = template.DisplayName;
                PublishingEnabled = template.PublishingEnabled;
                PublishingInterval = template.PublishingInterval;
                KeepAliveCount = template.KeepAliveCount;
                LifetimeCount = template.LifetimeCount;
                DefaultItem = new MonitoredItem(template.DefaultItem);
            }
        }

        public string DisplayName { get; set; } = "Subscription";
        public bool PublishingEnabled { get; set; }
        public int PublishingInterval { get; set; } = 1000;
        public uint KeepAliveCount { get; set; } = 10;
        public uint LifetimeCount { get; set; } = 1000;
        public object Handle { get; set; }
        public MonitoredItem DefaultItem { get; set; } = new();
        public FastDataChangeNotificationEventHandler FastDataChangeCallback { get; set; }
        public Session Session { get; internal set; }
        public uint Id { get; private set; }
        public bool Created => Id != 0;

        public IEnumerable<MonitoredItem> MonitoredItems
        {
            get
            {
                lock (items)
                    return items.ToList();
            }
        }

        public uint MonitoredItemCount
        {
            get
            {
                lock (items)
                    return (uint)items.Count;
            }
        }

        public void AddItem(MonitoredItem monitoredItem)
        {
            lock (items)
                items.Add(monitoredItem);
        }

        public void AddItems(IEnumerable<MonitoredItem> monitoredItems)
        {
            lock (items)
                items.AddRange(monitoredItems);
        }

        public MonitoredItem FindItemByClientHandle(uint clientHandle)
        {
            lock (items)
                return items.FirstOrDefault(i => i.ClientHandle == clientHandle);
        }

        /// <summary>
        /// Creates the subscription on the server of the session it was added to, with its items.
        /// </summary>
        public void Create()
        {
            if (Session == null)
                throw new InvalidOperationException("The subscription is not added to a session.");
            Id = Session.Server.CreateSubscription(PublishingInterval, OnPublish);
            ApplyChanges();
        }

        /// <summary>
        /// Creates the items not yet created on the server; an item the server refuses stays
        /// uncreated with the server's status.
        /// </summary>
        public void ApplyChanges()
        {
            // Only creation is done here: items never leave the list, and an item whose settings
            // change after creation is not modified on the server. The real ApplyChanges also
            // deletes removed items and sends changed settings.
            if (!Created)
                return;
            foreach (MonitoredItem item in MonitoredItems.Where(i => !i.Created))
            {
                item.Status = Session.Server.CreateMonitoredItem(Id, new MonitoredItemCreateRequest(item.ClientHandle,
                    item.StartNodeId, item.AttributeId, item.MonitoringMode, item.QueueSize, item.DiscardOldest));
                if (StatusCode.IsGood(item.Status))
                    item.ResolvedNodeId = item.StartNodeId;
            }
        }

        public void Delete(bool silent)
        {
            if (!Created)
                return;
            try
            {
                Session.Server.DeleteSubscription(Id);
            }
            catch (ServiceResultException) when (silent)
            {
            }
            Id = 0;
            foreach (MonitoredItem item in MonitoredItems)
                item.ResolvedNodeId = null;
        }

        /// <summary>
        /// The string table passed to the callback is always empty in this stub, whereas the real
        /// session passes the string table that came with the notification message.
        /// </summary>
        private void OnPublish(MonitoredItemNotificationCollection changes)
        {
            if (PublishingEnabled)
                FastDataChangeCallback?.Invoke(this, new DataChangeNotification { MonitoredItems = changes }, []);
        }
    }

    public class MonitoredItem
    {
        private static uint lastClientHandle;

        public MonitoredItem()
        {
            ClientHandle = Interlocked.Increment(ref lastClientHandle);
        }

        /// <summary>
        /// Creates an item with the settings of the template and a new client handle.
        /// </summary>
        public MonitoredItem(MonitoredItem template) : this()
        {
            if (template != null)
            {
                // The template's StartNodeId is not copied in this stub, while the real copy
                // constructor also carries over the node to monitor; a copy made here must have
                // its StartNodeId set before it can be created.
                AttributeId = template.AttributeId;
                SamplingInterval = template.SamplingInterval;
                QueueSize = template.QueueSize;
                DiscardOldest = template.DiscardOldest;
                MonitoringMode = template.MonitoringMode;
            }
        }

        public uint ClientHandle { get; }
        public string DisplayName { get; set; }
        public NodeId StartNodeId { get; set; }
        public NodeId ResolvedNodeId { get; internal set; }
        public uint AttributeId { get; set; } = Attributes.Value;
        public int SamplingInterval { get; set; } = -1;
        public uint QueueSize { get; set; } = 1;
        public bool DiscardOldest { get; set; } = true;
        public MonitoringMode MonitoringMode { get; set; } = MonitoringMode.Reporting;
        public object Handle { get; set; }
        public StatusCode Status { get; internal set; }
        public bool Created => ResolvedNodeId != null;
    }

    /// <summary>
    /// Browses a node's references with fixed settings, following continuation points.
    /// </summary>
    public class Browser
    {
        public Browser(ISession session)
        {
            Session = session;
        }

        public ISession Session { get; }
        public BrowseDirection BrowseDirection { get; set; } = BrowseDirection.Forward;
        public NodeId ReferenceTypeId { get; set; } = ReferenceTypeIds.HierarchicalReferences;
        public bool IncludeSubtypes { get; set; } = true;
        public int NodeClassMask { get; set; }
        public uint MaxReferencesReturned { get; set; }

        public ReferenceDescriptionCollection Browse(NodeId nodeId)
        {
            Session.Browse(null, null, nodeId, MaxReferencesReturned, BrowseDirection, ReferenceTypeId, IncludeSubtypes,
                (uint)NodeClassMask, out byte[] continuationPoint, out ReferenceDescriptionCollection references);
            while (continuationPoint is { Length: > 0 })
            {
                Session.BrowseNext(null, false, continuationPoint, out continuationPoint, out ReferenceDescriptionCollection more);
                references.AddRange(more);
            }
            return references;
        }
    }
}
