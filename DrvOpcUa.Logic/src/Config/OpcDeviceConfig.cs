/*
 * Loads and saves a device's file: the editing options, then the Subscriptions and
 * ObjectSubscriptions lists, then Commands, with each list under its own parent element. The
 * XmlConfig base calls the two protected overrides, and they fill or write the child elements
 * under the root named by RootElementName.
 */
using System.Xml;
using Scada.Config;

namespace Scada.Comm.Drivers.DrvOpcUa.Config
{
    /// <summary>
    /// The configuration of a device: its subscriptions of variables, its subscriptions of objects
    /// and its commands.
    /// </summary>
    public class OpcDeviceConfig : XmlConfig
    {
        public EditingOptions EditingOptions { get; private set; } = new();
        public List<SubscriptionConfig> Subscriptions { get; } = [];
        public List<SubscriptionConfig> ObjectSubscriptions { get; } = [];
        public List<CommandConfig> Commands { get; } = [];

        /// <summary>
        /// The subscriptions followed by the object subscriptions.
        /// </summary>
        public IEnumerable<SubscriptionConfig> AllSubscriptions => Subscriptions.Concat(ObjectSubscriptions);

        protected override string RootElementName => "OpcDeviceConfig";

        /// <summary>
        /// The number is padded to at least three digits: device 7 gives DrvOpcUa_007.xml, and
        /// device 1234 gives DrvOpcUa_1234.xml.
        /// </summary>
        public static string GetFileName(int deviceNum) => $"DrvOpcUa_{deviceNum:D3}.xml";

        protected override void LoadFromXml(XmlElement rootElem)
        {
            // Replaced before reading, so a file without EditingOptions yields default options
            // instead of options left from an earlier load.
            EditingOptions = new EditingOptions();
            if (rootElem.SelectSingleNode("EditingOptions") is XmlElement optionsElem)
                EditingOptions.LoadFromXml(optionsElem);

            LoadSubscriptions(rootElem, "Subscriptions", Subscriptions);
            LoadSubscriptions(rootElem, "ObjectSubscriptions", ObjectSubscriptions);
            // Clearing the list, as LoadSubscriptions also does, keeps a second load of the same
            // object from appending duplicates.
            Commands.Clear();

            foreach (XmlElement commandElem in rootElem.SelectNodes("Commands/Command"))
            {
                CommandConfig commandConfig = new();
                commandConfig.LoadFromXml(commandElem);
                Commands.Add(commandConfig);
            }
        }

        /// <summary>
        /// Both subscription lists use one element layout, Subscription children under a parent
        /// named by name, so a single loader serves both.
        /// </summary>
        private static void LoadSubscriptions(XmlElement rootElem, string name, List<SubscriptionConfig> subscriptions)
        {
            subscriptions.Clear();
            foreach (XmlElement subscriptionElem in rootElem.SelectNodes(name + "/Subscription"))
            {
                SubscriptionConfig subscriptionConfig = new();
                subscriptionConfig.LoadFromXml(subscriptionElem);
                subscriptions.Add(subscriptionConfig);
            }
        }

        protected override void SaveToXml(XmlElement rootElem)
        {
            // LoadFromXml selects each element by path, so it does not depend on this write order.
            EditingOptions.SaveToXml(AppendElem(rootElem, "EditingOptions"));
            SaveSubscriptions(rootElem, "Subscriptions", Subscriptions);
            SaveSubscriptions(rootElem, "ObjectSubscriptions", ObjectSubscriptions);
            XmlElement commandsElem = AppendElem(rootElem, "Commands");

            foreach (CommandConfig commandConfig in Commands)
                commandConfig.SaveToXml(AppendElem(commandsElem, "Command"));
        }

        private static void SaveSubscriptions(XmlElement rootElem, string name, List<SubscriptionConfig> subscriptions)
        {
            // The parent element is written even for an empty list.
            XmlElement listElem = AppendElem(rootElem, name);
            foreach (SubscriptionConfig subscriptionConfig in subscriptions)
                subscriptionConfig.SaveToXml(AppendElem(listElem, "Subscription"));
        }
    }
}
