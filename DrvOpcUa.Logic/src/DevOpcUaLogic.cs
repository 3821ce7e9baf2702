/*
 * Runs an OPC UA server as a device on a communication line. OnCommLineStart loads the line and
 * device configs, InitDeviceTags fills itemTags, and Session connects only when there is no
 * session. Connect wires the two aggregators and then calls Subscribe, whose callback OnDataChange
 * writes changed values into DeviceData. SendCommand routes each command to an aggregator or to a
 * plain node write. InitDeviceTags has to run before Connect, because Subscribe monitors only
 * items found in itemTags; Disconnect clears the session state so the next Session call
 * reconnects.
 */
using System.Globalization;
using System.Text.Json;
using Opc.Ua;
using Opc.Ua.Client;
using Scada.Comm.Config;
using Scada.Comm.Devices;
using Scada.Comm.Drivers.DrvOpcUa.Config;
using Scada.Comm.Drivers.DrvOpcUa.Logic.Services;
using Scada.Comm.Extensions;
using Scada.Comm.Lang;
using Scada.Data.Models;

namespace Scada.Comm.Drivers.DrvOpcUa.Logic;

/// <summary>
/// An OPC UA server as a device: connects with the line's options, subscribes to the items of the
/// device config, publishes them as tags (objects and structures as JSON through the aggregators)
/// and writes commands to nodes, objects and structures.
/// </summary>
public class DevOpcUaLogic : DeviceLogic
{
    /// <summary>
    /// Holds the connection options (server URL, endpoint, user identity) that Connect uses.
    /// </summary>
    private readonly OpcLineConfig lineConfig = new();
    private readonly OpcDeviceConfig config = new();
    /// <summary>
    /// Keyed by the ItemConfig instance and filled only with active items. Subscribe uses it to
    /// pick the items to monitor and stores each ItemTag as the monitored item's handle, which
    /// OnDataChange reads back.
    /// </summary>
    private readonly Dictionary<ItemConfig, ItemTag> itemTags = [];
    /// <summary>
    /// Gets one entry per subscription created on the server; Disconnect clears it.
    /// </summary>
    private readonly List<SubscriptionTag> subscriptionTags = [];
    private readonly OpcObjectAggregator objectAggregator;
    private readonly OpcStructAggregator structAggregator;
    /// <summary>
    /// Session never tries Connect while this is false.
    /// </summary>
    private bool configLoaded;
    /// <summary>
    /// Null while disconnected; Connect sets it, and Disconnect closes it and sets it back to null.
    /// </summary>
    private Session session;

    public DevOpcUaLogic(ICommContext commContext, ILineContext lineContext, DeviceConfig deviceConfig)
        : base(commContext, lineContext, deviceConfig)
    {
        CanSendCommands = true;
        ConnectionRequired = false;
        // Both aggregators write into the same DeviceData and Log as the monitored items, and
        // Connect wires them to each new session.
        objectAggregator = new OpcObjectAggregator(DeviceData, Log);
        structAggregator = new OpcStructAggregator(DeviceData, Log);
    }

    public override void OnCommLineStart()
    {
        // The && short-circuits, so the device config is loaded only if the line config loaded,
        // and errMsg comes from whichever load failed.
        configLoaded = lineConfig.Load(Storage, OpcLineConfig.GetFileName(LineContext.CommLineNum), out string errMsg) &&
            config.Load(Storage, OpcDeviceConfig.GetFileName(DeviceNum), out errMsg);
        if (!configLoaded)
            Log.WriteError(errMsg);
        RemoteUrl = lineConfig.ConnectionOptions.ServerUrl;
    }

    /// <summary>
    /// Creates a tag group per subscription with a tag per active item.
    /// </summary>
    public override void InitDeviceTags()
    {
        foreach (SubscriptionConfig subscriptionConfig in config.AllSubscriptions)
        {
            // A group is made for every subscription, active or not, but Subscribe creates only
            // the active ones, so tags of inactive subscriptions get no values from it.
            TagGroup tagGroup = new(subscriptionConfig.DisplayName);
            foreach (ItemConfig itemConfig in subscriptionConfig.Items.Where(i => i.Active))
            {
                itemTags[itemConfig] = new ItemTag
                {
                    DeviceTag = tagGroup.AddTag(itemConfig.TagCode, itemConfig.DisplayName),
                    ItemConfig = itemConfig
                };
            }
            DeviceTags.AddGroup(tagGroup);
        }
    }

    /// <summary>
    /// Connects when not connected; values arrive through the subscriptions.
    /// </summary>
    public override void Session()
    {
        base.Session();
        // A session that exists but has lost its connection is dropped, so the next line
        // reconnects within this same call.
        if (session is { Connected: false })
        {
            Log.WriteError(DriverPhrases.NotConnected);
            Disconnect();
        }
        // && binds tighter than ||, so Connect runs only when there is no session and the config
        // loaded. An existing session counts as success at once.
        LastRequestOK = session != null || configLoaded && Connect();
        FinishRequest();
        FinishSession();
        // This delay also spaces out the reconnect attempts after failed connections.
        SleepPollingDelay();
    }

    public override void OnCommLineTerminate()
    {
        Disconnect();
    }

    private bool Connect()
    {
        try
        {
            OpcConnectionOptions options = lineConfig.ConnectionOptions;
            // Blocks until the session is created: false skips updating the endpoint before
            // connecting, Title is the session name, and 60000 ms is the requested session
            // timeout.
            session = Opc.Ua.Client.Session.Create(new ApplicationConfiguration { ApplicationName = "DrvOpcUa" }, options.CreateEndpoint(),
                false, Title, 60000, options.CreateUserIdentity(), null).GetAwaiter().GetResult();

            // Wired before Subscribe, because Subscribe asks each aggregator which tag codes it
            // already publishes.
            objectAggregator.EnsureWiring(session, config);
            structAggregator.EnsureWiring(session, config);
            Subscribe();
            Log.WriteAction(string.Format(DriverPhrases.ConnectedToServer, options.ServerUrl));
            return true;
        }
        catch (Exception ex)
        {
            Log.WriteError(ScadaUtils.BuildErrorMessage(ex, DriverPhrases.ConnectServerError));
            // Closes a session that was created before a later step threw, so the next Session
            // call starts clean.
            Disconnect();
            return false;
        }
    }

    /// <summary>
    /// Creates a subscription per active subscription config with its items, except the items
    /// the object and structure aggregators publish.
    /// </summary>
    private void Subscribe()
    {
        foreach (SubscriptionConfig subscriptionConfig in config.AllSubscriptions.Where(s => s.Active))
        {
            // Starts from the session's default subscription settings; FastDataChangeCallback
            // sends every data change of this subscription to OnDataChange.
            Subscription subscription = new(session.DefaultSubscription)
            {
                DisplayName = subscriptionConfig.DisplayName,
                PublishingEnabled = true,
                PublishingInterval = subscriptionConfig.PublishingInterval,
                FastDataChangeCallback = OnDataChange
            };

            foreach (ItemConfig itemConfig in subscriptionConfig.Items)
            {
                // An item is monitored only if it got a tag in InitDeviceTags and neither
                // aggregator publishes its tag code, so no tag has two sources.
                if (itemTags.TryGetValue(itemConfig, out ItemTag itemTag) &&
                    !objectAggregator.HasObjectByTagCode(itemConfig.TagCode) &&
                    !structAggregator.HasStructByTagCode(itemConfig.TagCode))
                {
                    subscription.AddItem(new MonitoredItem(subscription.DefaultItem)
                    {
                        DisplayName = itemConfig.DisplayName,
                        StartNodeId = itemConfig.NodeID,
                        AttributeId = Attributes.Value,
                        Handle = itemTag
                    });
                }
            }

            // A subscription with no monitored items is never created on the server.
            if (subscription.MonitoredItemCount > 0)
            {
                SubscriptionTag subscriptionTag = new() { DeviceLogic = this, SubscriptionConfig = subscriptionConfig };
                subscription.Handle = subscriptionTag;
                // AddSubscription attaches the subscription to the session, which Create then
                // needs to create it on the server.
                session.AddSubscription(subscription);
                subscription.Create();
                subscriptionTag.Subscription = subscription;
                subscriptionTags.Add(subscriptionTag);
            }
        }
    }

    /// <summary>
    /// Sets the tags of the changed items; a bad status makes a tag undefined, and an array item
    /// with a data length gets an array of that length.
    /// </summary>
    private void OnDataChange(Subscription subscription, DataChangeNotification notification, IList<string> stringTable)
    {
        foreach (MonitoredItemNotification change in notification.MonitoredItems)
        {
            // Notifications for an unknown item, or for an item whose handle is not an ItemTag,
            // are skipped.
            if (subscription.FindItemByClientHandle(change.ClientHandle)?.Handle is not ItemTag itemTag)
                continue;

            if (StatusCode.IsGood(change.Value.StatusCode))
            {
                object value = change.Value.Value;
                // The dynamic cast lets the AdjustArrayLength overload be chosen by the array's
                // runtime element type.
                if (value is Array && itemTag.ItemConfig.IsArray && itemTag.ItemConfig.DataLen > 0)
                    value = ArrayExt.AdjustArrayLength((dynamic)value, itemTag.ItemConfig.DataLen);
                DeviceData.Set(itemTag.DeviceTag.Code, value);
            }
            else
            {
                // A bad status stores a null value with status 0.
                DeviceData.Set(itemTag.DeviceTag.Code, null, 0);
            }
        }
    }

    private void Disconnect()
    {
        if (session == null)
            return;

        try
        {
            // If any close throws, the steps after it are skipped, but the code below still runs.
            objectAggregator.Close(session);
            objectAggregator.Reset();
            structAggregator.Close(session);
            session.Close();
        }
        catch (Exception ex)
        {
            Log.WriteError(ScadaUtils.BuildErrorMessage(ex, DriverPhrases.DisconnectServerError));
        }

        // Reset even when closing failed, so Session connects again.
        session = null;
        subscriptionTags.Clear();
        // Invalidates the tags so they do not keep values from the lost session.
        DeviceData.Invalidate();
    }

    /// <summary>
    /// Writes the command's value: a JSON object to an object or a structure item with the
    /// command's code, otherwise the payload or the command value to the command's node.
    /// </summary>
    public override void SendCommand(TeleCommand cmd)
    {
        base.SendCommand(cmd);
        // A command with a code is matched by code, and one without a code by number. The first
        // match wins.
        CommandConfig cmdConfig = config.Commands.FirstOrDefault(c =>
            string.IsNullOrEmpty(cmd.CmdCode) ? c.CmdNum == cmd.CmdNum : c.CmdCode == cmd.CmdCode);
        // Stays false unless the write reports success.
        LastRequestOK = false;

        if (cmdConfig == null)
        {
            Log.WriteError(CommPhrases.InvalidCommand);
        }
        else if (cmdConfig.IsMethod)
        {
            Log.WriteError(DriverPhrases.MethodNotSupported);
        }
        else if (session == null)
        {
            Log.WriteError(DriverPhrases.NotConnected);
        }
        else
        {
            try
            {
                LastRequestOK = WriteCommand(cmdConfig, cmd);
            }
            catch (Exception ex)
            {
                // Also catches errors from the aggregator writes and from a data type name missing
                // from KnownTypes, but the message always names cmdConfig.NodeID.
                Log.WriteError(string.Format(DriverPhrases.WriteNodeError, cmdConfig.NodeID, ex.Message));
            }
        }

        FinishCommand();
    }

    private bool WriteCommand(CommandConfig cmdConfig, TeleCommand cmd)
    {
        string code = cmdConfig.CmdCode;
        // Routing uses the configured command code, not the code carried by cmd.
        if (objectAggregator.HasObjectByTagCode(code))
        {
            return objectAggregator.WriteObjectValue(session, code, cmd.Payload, true, (path, status) =>
            {
                if (StatusCode.IsNotGood(status))
                    Log.WriteError(string.Format(DriverPhrases.WriteNodeError, path, status));
            });
        }

        if (structAggregator.HasStructByTagCode(code))
            return structAggregator.PartialWrite(session, code, cmd.Payload);

        // Throws KeyNotFoundException for an unknown type name, which SendCommand catches and
        // logs.
        Type type = KnownTypes.Types[cmdConfig.DataTypeName];
        // With no JSON payload, CmdVal is converted with the invariant culture; for example, 12.0
        // for System.Int32 becomes 12.
        object value = cmd.Payload.ValueKind == JsonValueKind.Undefined
            ? Convert.ChangeType(cmd.CmdVal, type, CultureInfo.InvariantCulture)
            : cmd.Payload.ConvertToItem(type);
        // A single WriteValue is sent, so results[0] is its status.
        session.Write(null, [new WriteValue { NodeId = cmdConfig.NodeID, AttributeId = Attributes.Value, Value = new DataValue(new Variant(value)) }],
            out StatusCodeCollection results, out _);

        if (StatusCode.IsGood(results[0]))
            return true;
        Log.WriteError(string.Format(DriverPhrases.WriteNodeError, cmdConfig.NodeID, results[0]));
        return false;
    }
}
