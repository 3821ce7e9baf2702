/*
 * Two-way AutoMapper maps between the driver's configuration classes and their view models. Most
 * pairs rely on AutoMapper's by-name property matching. The subscription maps skip Items during
 * that matching and rebuild the collection in AfterMap, so the item elements are converted through
 * the item maps registered here.
 */
using AutoMapper;
using Scada.Comm.Drivers.DrvOpcUa.Config;
using Scada.Comm.Drivers.DrvOpcUa.View.Models;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Scada.Comm.Drivers.DrvOpcUa.View.Profiles
{
    public class DrvOpcUaViewMapperProfile : Profile
    {
        public DrvOpcUaViewMapperProfile()
        {
            // Each pair gives both directions, so a configuration loaded into a view model can be
            // mapped back after editing.
            CreateMap<ItemConfig, ItemConfigVm>();
            CreateMap<ItemConfigVm, ItemConfig>();

            CreateMap<CommandConfig, CommandConfigVm>();
            CreateMap<CommandConfigVm, CommandConfig>();

            CreateMap<OpcConnectionOptions, OpcConnectionOptionsVm>();
            CreateMap<OpcConnectionOptionsVm, OpcConnectionOptions>();

            CreateMap<EditingOptions, EditingOptionsVm>();
            CreateMap<EditingOptionsVm, EditingOptions>();

            // Items is ignored during property matching because the view model holds an
            // ObservableCollection; AfterMap builds it from the mapped item list instead.
            CreateMap<SubscriptionConfig, SubscriptionConfigVm>()
            .ForMember(dest => dest.Items, opt => opt.Ignore())
            .AfterMap((src, dest, context) =>
            {
                // 直接拷贝基础属性 
                dest.DisplayName = src.DisplayName;
                dest.Id = src.Id;
                dest.Active = src.Active;
                dest.PublishingInterval = src.PublishingInterval;

                // 手动映射集合 
                dest.Items = new ObservableCollection<ItemConfigVm>(
                     context.Mapper.Map<List<ItemConfigVm>>(src.Items ?? new List<ItemConfig>())
                 );
            });

            // 反向映射：ViewModel → 原驱动SDK客户端配置
            CreateMap<SubscriptionConfigVm, SubscriptionConfig>()
                .ForMember(dest => dest.Items, opt => opt.Ignore())
                .AfterMap((src, dest, context) =>
                {
                    // 复制基础属性 
                    dest.DisplayName = src.DisplayName;
                    dest.Id = src.Id;
                    dest.Active = src.Active;

                    // 重建集合 
                    dest.Items.Clear();
                    foreach (var item in src.Items)
                    {
                        // Each item goes through the ItemConfigVm to ItemConfig map declared
                        // above.
                        dest.Items.Add(context.Mapper.Map<ItemConfig>(item));
                    }
                });

        }
    }
}
