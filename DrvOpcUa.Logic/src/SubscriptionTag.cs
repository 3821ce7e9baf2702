/*
 * Links a subscription config and its owning device logic to an OPC UA client Subscription, the
 * only property that can be set after initialization.
 */
using Scada.Comm.Devices;
using Scada.Comm.Drivers.DrvOpcUa.Config;
using Opc.Ua.Client;

namespace Scada.Comm.Drivers.DrvOpcUa.Logic;

internal class SubscriptionTag
{
    public DevOpcUaLogic DeviceLogic { init; get; }
    public SubscriptionConfig SubscriptionConfig { init; get; }
    public Subscription Subscription { get; set; }
}
