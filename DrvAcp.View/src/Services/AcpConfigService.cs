/*
 * Loads and saves the driver's line and device configuration files in the config directory, and
 * maps between the stored configuration objects and the view models the editor uses. Failed loads
 * give empty results or null, a failed device save throws InvalidOperationException, and a failed
 * line save returns false with the error. Every method reads or writes the two shared
 * configuration instances held by the service. Mapping in both directions goes through the mapper
 * from AutoMapperService.
 */
using Scada;
using Scada.Comm.Drivers.DrvAcp.Common;
using Scada.Comm.Drivers.DrvAcp.View.Models;
using ScadaMapping;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;

namespace Scada.Comm.Drivers.DrvAcp.View.Services
{
    public class AcpConfigService
    {
        /// <summary>
        /// Every Get and Set method works on these two instances rather than on new ones, so values
        /// assigned by one call remain visible to later calls on the same service.
        /// </summary>
        public AcpLineConfig LineConfig { get; } = new AcpLineConfig();
        public AcpDeviceConfig DeviceConfig { get; } = new AcpDeviceConfig();

        /// <summary>
        /// The paths are fixed at construction by joining the config directory with file names
        /// derived from commLineNum and deviceNum. One service therefore serves exactly one line
        /// and one device.
        /// </summary>
        public AcpConfigService(AppDirs appDirs, int commLineNum, int deviceNum)
        {
            LineConfigFileName = Path.Combine(appDirs.ConfigDir, AcpLineConfig.GetFileName(commLineNum));
            DeviceConfigFileName = Path.Combine(appDirs.ConfigDir, AcpDeviceConfig.GetFileName(deviceNum));
        }

        public string LineConfigFileName { get; }
        public string DeviceConfigFileName { get; }

        /// <summary>
        /// A failed Load discards its error and yields two empty sequences, so callers cannot tell
        /// a missing or unreadable file from an empty configuration. Subscription groups are not
        /// considered here; only the flat ReadConfigs and WriteConfig lists are mapped.
        /// </summary>
        public (IEnumerable<ReadItem> reads, IEnumerable<WriteItem> writes) GetDeviceConfig()
        {
            if (!DeviceConfig.Load(DeviceConfigFileName, out var err))
                return ([], []);

            var reads = AutoMapperService.GetMapper().Map<List<ReadItem>>(DeviceConfig.ReadConfigs);
            var writes = AutoMapperService.GetMapper().Map<List<WriteItem>>(DeviceConfig.WriteConfig);
            return (reads, writes);
        }
        /// <summary>
        /// Uses the same empty-on-failure rule, and GetDataTypeByArray runs on every mapped read
        /// and write item before they are returned. A file whose read items belong to no
        /// subscription gives them as one subscription.
        /// </summary>
        public (IEnumerable<SubscriptionConfigVm> readItemGroup, IEnumerable<WriteItem> writeItemGroup) GetDeviceConfigBn()
        {
            if (!DeviceConfig.Load(DeviceConfigFileName, out var err))
                return ([], []);

            // The new subscription has Id 1, is active, and uses the ReadConfigs list itself as
            // its Items. It is added to the loaded DeviceConfig, so it stays there after this
            // call.
            if (DeviceConfig.acpSubscriptionConfigs.Count == 0 && DeviceConfig.ReadConfigs.Count > 0)
                DeviceConfig.acpSubscriptionConfigs.Add(new AcpSubscriptionConfig { Id = 1, Active = true, Items = DeviceConfig.ReadConfigs });

            var subscriptions = AutoMapperService.GetMapper()
                .Map<List<SubscriptionConfigVm>>(DeviceConfig.acpSubscriptionConfigs);
            foreach(var item in subscriptions)
            {
                foreach(var read in item.Items)
                {
                    read.GetDataTypeByArray();
                }
            }
            var writes = AutoMapperService.GetMapper().Map<List<WriteItem>>(DeviceConfig.WriteConfig);
            foreach(var write in writes)
            {
                write.GetDataTypeByArray();
            }
            return (subscriptions, writes);
        }

        /// <summary>
        /// Only the read and write lists are replaced, so acpSubscriptionConfigs is saved with
        /// whatever DeviceConfig already holds. A failed Save throws InvalidOperationException
        /// carrying Save's error text.
        /// </summary>
        public void SetDeviceConfig(IEnumerable<ReadItem> reads, IEnumerable<WriteItem> writes)
        {
            var readConfigs = AutoMapperService.GetMapper().Map<List<ReadConfig>>(reads);
            var writeConfigs = AutoMapperService.GetMapper().Map<List<WriteConfig>>(writes);
            DeviceConfig.ReadConfigs = readConfigs;
            DeviceConfig.WriteConfig = writeConfigs;
            if (!DeviceConfig.Save(DeviceConfigFileName, out var err))
                throw new InvalidOperationException("Failed to save device configuration. Error: " + err);
        }
        /// <summary>
        /// Every item of every subscription is also flattened into ReadConfigs in subscription
        /// order, with duplicates kept; the driver reads ReadConfigs.
        /// </summary>
        public void SaveDeviceConfigBn(IEnumerable<SubscriptionConfigVm> Subscriptions, IEnumerable<WriteItem> writes)
        {
            // This flat collection is filled from the subscriptions before mapping and becomes the
            // saved ReadConfigs.
            var items = new ObservableCollection<ReadItem>();

            foreach (var item in Subscriptions)
            {
                items.AddRange(item.Items);
            }
            var subscriptionConfigs = AutoMapperService.GetMapper()
                .Map<List<AcpSubscriptionConfig>>(Subscriptions);
            var readConfigs = AutoMapperService.GetMapper().Map<List<ReadConfig>>(items);
            var writeConfigs = AutoMapperService.GetMapper().Map<List<WriteConfig>>(writes);
            DeviceConfig.acpSubscriptionConfigs = subscriptionConfigs;
            DeviceConfig.ReadConfigs = readConfigs;
            DeviceConfig.WriteConfig = writeConfigs;
            // GetArrayTypeNameAndArray runs on the mapped objects after they are assigned to
            // DeviceConfig, so whatever it sets on them is part of what Save writes.
            foreach(var subconfig in subscriptionConfigs)
            {
                foreach(var configitem in subconfig.Items)
                   configitem.GetArrayTypeNameAndArray();
            }
            foreach(var read in readConfigs)
            {
                read.GetArrayTypeNameAndArray();
            }
            foreach(var write in writeConfigs)
            {
                write.GetArrayTypeNameAndArray();
            }
            if (!DeviceConfig.Save(DeviceConfigFileName, out var err))
                throw new InvalidOperationException("Failed to save device configuration. Error: " + err);
        }
        /// <summary>
        /// Returns null when the line file fails to load, and the load error text is dropped.
        /// </summary>
        public ACPConnectionOptions? GetLineOptions()
        {
            if (!LineConfig.Load(LineConfigFileName, out var err))
            {
                return null;
            }
            return LineConfig.ConnectionOptions;
        }
        /// <summary>
        /// errMsg receives Save's error output on both paths, so on success it holds whatever Save
        /// set.
        /// </summary>
        public bool SetLineOptions(ACPConnectionOptions opt, out string errMsg)
        {
            LineConfig.ConnectionOptions = opt;
            if (!LineConfig.Save(LineConfigFileName, out var error))
            {
                errMsg = error;
                return false;
            }
            errMsg = error;
            return true;
        }
    }
}
