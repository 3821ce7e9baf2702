/*
 * Defines AutoMapper mappings in both directions between driver settings from DrvAcp.Common
 * (ReadConfig, WriteConfig, AcpSubscriptionConfig, ACPConnectionOptions) and the view models
 * (ReadItem, WriteItem, SubscriptionConfigVm, ACPConnectionOptionsVm). The read and write pairs
 * copy each listed field directly, then convert NodeTypeIndex in AfterMap: to int toward the
 * Common models and back to the NodeType enum toward the view models. Browsed AcpNode objects are
 * turned into new ReadItem or WriteItem entries named after the node. The subscription maps ignore
 * Items and rebuild the list in AfterMap through context.Mapper, so they need the
 * ReadConfig/ReadItem maps in the same configuration.
 */
using System.Collections.Generic;
using AutoMapper;
using Scada.Comm.Drivers.DrvAcp.Common;
using Scada.Comm.Drivers.DrvAcp.View.Models;
using sinsegye.acpsharp;

namespace Scada.Comm.Drivers.DrvAcp.View.Profiles;

/// <summary>
/// A profile only takes effect after it is added to a MapperConfiguration. Its constructor then
/// registers every map below.
/// </summary>
public class DrvAcpViewMapperProfile : Profile
{
    /// <summary>
    /// The NodeTypeIndex casts copy the raw number unchanged. For example, an enum value with
    /// number 3 becomes int 3, and int 3 becomes NodeType 3 again. An int with no matching NodeType
    /// member still casts without error.
    /// </summary>
    public DrvAcpViewMapperProfile()
    {
        //写入项配置映射
        CreateMap<WriteItem, WriteConfig>()
            .ForMember(x => x.DisplayName, opt => opt.MapFrom(src => src.DisplayName))
            .ForMember(x => x.CmdNum, opt => opt.MapFrom(src => src.CmdNum))
            .ForMember(x => x.VarName, opt => opt.MapFrom(src => src.VarName))
            .ForMember(x => x.CmdCode, opt => opt.MapFrom(src => src.CmdCode))
            .ForMember(x => x.Id, opt => opt.MapFrom(src => src.Id))
            .ForMember(x => x.PathNodeId, opt => opt.MapFrom(src => src.PathNodeId))
            .ForMember(x => x.QueryNodeType, opt => opt.MapFrom(src => src.QueryNodeType))
            .ForMember(x => x.Explain, opt => opt.MapFrom(src => src.Explain))
            .ForMember(x => x.IsMethod, opt => opt.MapFrom(src => src.IsMethod))
            .ForMember(x => x.DataType, opt => opt.MapFrom(src => src.DataType))
            .ForMember(x => x.IsArray, opt => opt.MapFrom(src => src.IsArray))
            .ForMember(x => x.DataLen, opt => opt.MapFrom(src => src.DataLen))
            .AfterMap((src, dest) => dest.NodeTypeIndex = (int)src.NodeTypeIndex);


        //写入项配置映射
        CreateMap<WriteConfig, WriteItem>()
            .ForMember(x => x.DisplayName, opt => opt.MapFrom(src => src.DisplayName))
            .ForMember(x => x.CmdNum, opt => opt.MapFrom(src => src.CmdNum))
            .ForMember(x => x.VarName, opt => opt.MapFrom(src => src.VarName))
            .ForMember(x => x.CmdCode, opt => opt.MapFrom(src => src.CmdCode))
            .ForMember(x => x.Id, opt => opt.MapFrom(src => src.Id))
            .ForMember(x => x.PathNodeId, opt => opt.MapFrom(src => src.PathNodeId))
            .ForMember(x => x.QueryNodeType, opt => opt.MapFrom(src => src.QueryNodeType))
            .ForMember(x => x.Explain, opt => opt.MapFrom(src => src.Explain))
            .ForMember(x => x.IsMethod, opt => opt.MapFrom(src => src.IsMethod))
            .ForMember(x => x.DataType, opt => opt.MapFrom(src => src.DataType))
            .ForMember(x => x.IsArray, opt => opt.MapFrom(src => src.IsArray))
            .ForMember(x => x.DataLen, opt => opt.MapFrom(src => src.DataLen))
            .AfterMap((src, dest) => dest.NodeTypeIndex = (NodeType)src.NodeTypeIndex);



        //读取项配置映射
        CreateMap<ReadItem, ReadConfig>()
            .ForMember(x => x.DisplayName, opt => opt.MapFrom(src => src.DisplayName))
            .ForMember(x => x.Active, opt => opt.MapFrom(src => src.Active))
            .ForMember(x => x.VarName, opt => opt.MapFrom(src => src.VarName))
            .ForMember(x => x.TagCode, opt => opt.MapFrom(src => src.TagCode))
            .ForMember(x => x.Id, opt => opt.MapFrom(src => src.Id))
            .ForMember(x => x.PathNodeId, opt => opt.MapFrom(src => src.PathNodeId))
            .ForMember(x => x.QueryNodeType, opt => opt.MapFrom(src => src.QueryNodeType))
            .ForMember(x => x.Explain, opt => opt.MapFrom(src => src.Explain))
            .ForMember(x => x.IsArray, opt => opt.MapFrom(src => src.IsArray))
            .ForMember(x => x.DataType, opt => opt.MapFrom(src => src.DataType))
            .ForMember(x => x.DataLen, opt => opt.MapFrom(src => src.DataLen))
            .AfterMap((src, dest) => dest.NodeTypeIndex = (int)src.NodeTypeIndex);




        //读取项配置映射
        CreateMap<ReadConfig, ReadItem>()
            .ForMember(x => x.DisplayName, opt => opt.MapFrom(src => src.DisplayName))
            .ForMember(x => x.Active, opt => opt.MapFrom(src => src.Active))
            .ForMember(x => x.VarName, opt => opt.MapFrom(src => src.VarName))
            .ForMember(x => x.TagCode, opt => opt.MapFrom(src => src.TagCode))
            .ForMember(x => x.Id, opt => opt.MapFrom(src => src.Id))
            .ForMember(x => x.PathNodeId, opt => opt.MapFrom(src => src.PathNodeId))
            .ForMember(x => x.QueryNodeType, opt => opt.MapFrom(src => src.QueryNodeType))
            .ForMember(x => x.Explain, opt => opt.MapFrom(src => src.Explain))
            .ForMember(x => x.IsArray, opt => opt.MapFrom(src => src.IsArray))
            .ForMember(x => x.DataType, opt => opt.MapFrom(src => src.DataType))
            .ForMember(x => x.DataLen, opt => opt.MapFrom(src => src.DataLen))
            .AfterMap((src, dest) => dest.NodeTypeIndex = (NodeType)src.NodeTypeIndex);



        //连接配置映射（Common层模型与ViewModel互转）
        CreateMap<ACPConnectionOptions, ACPConnectionOptionsVm>();
        // Both connection option maps have no member setup, so AutoMapper's name matching copies
        // only properties with the same name on both types.
        CreateMap<ACPConnectionOptionsVm, ACPConnectionOptions>();

        //从AcpNode映射到ReadItem，创建订阅读列表项
        CreateMap<AcpNode, ReadItem>()
            .ForMember(x => x.DisplayName, opt => opt.MapFrom(src => src.Content.NodeName))
            .ForMember(x => x.TagCode, opt => opt.MapFrom(src => src.Content.NodeName))
            .ForMember(x => x.VarName, opt => opt.MapFrom(src => src.Content.NodeName))
            .ForMember(x => x.DataType, opt => opt.MapFrom(src => string.Empty))
            .AfterMap((src, dest) =>
            {
                // The three name members all take Content.NodeName, so a node named "Speed" gets
                // DisplayName, TagCode and VarName "Speed", with DataType set to an empty string.
                // A new read item then starts active and not an array.
                dest.Active = true;
                // IsArray is forced to false whatever the node holds. Any array setting has to be
                // changed on the item afterwards.
                dest.IsArray = false;
            });

        //从AcpNode映射到WriteItem，创建订阅写列表项
        CreateMap<AcpNode, WriteItem>()
            .ForMember(x => x.DisplayName, opt => opt.MapFrom(src => src.Content.NodeName))
            .ForMember(x => x.CmdCode, opt => opt.MapFrom(src => src.Content.NodeName))
            .ForMember(x => x.VarName, opt => opt.MapFrom(src => src.Content.NodeName))
            .ForMember(x => x.DataType, opt => opt.MapFrom(src => string.Empty))
            .AfterMap((src, dest) =>
            {
                // Here CmdCode also takes the node name. A new write item starts with command
                // number 0 and is not treated as a method.
                dest.CmdNum = 0;
                dest.IsMethod = false;
            });

        //订阅配置映射（DrvAcp.Common -> DrvAcp.View.Models）
        //注意：Items 由 AfterMap 手动映射
        CreateMap<AcpSubscriptionConfig, SubscriptionConfigVm>()
            .ForMember(dest => dest.Items, opt => opt.Ignore())
            .AfterMap((src, dest, context) =>
            {
                // These scalar fields are set by hand after AutoMapper's own member mapping has
                // run, so these assignments decide the final values.
                dest.DisplayName = src.DisplayName;
                dest.Id = src.Id;
                dest.Active = src.Active;
                dest.PublishingInterval = src.PublishingInterval;
                // A null src.Items gives an empty collection instead of a null one. Each
                // ReadConfig is converted by the ReadConfig-to-ReadItem map, and the resulting
                // list is wrapped in a new ObservableCollection.
                dest.Items = new System.Collections.ObjectModel.ObservableCollection<ReadItem>(
                    context.Mapper.Map<List<ReadItem>>(src.Items ?? new List<global::Scada.Comm.Drivers.DrvAcp.Common.ReadConfig>()));
            });

        //订阅配置反向映射（DrvAcp.View.Models -> DrvAcp.Common）
        CreateMap<SubscriptionConfigVm, AcpSubscriptionConfig>()
            .ForMember(dest => dest.Items, opt => opt.Ignore())
            .AfterMap((src, dest, context) =>
            {
                // The same scalar fields are copied back by hand, matching the forward map.
                dest.DisplayName = src.DisplayName;
                dest.Id = src.Id;
                dest.Active = src.Active;
                dest.PublishingInterval = src.PublishingInterval;
                // The existing list is cleared before refilling, so mapping onto an
                // AcpSubscriptionConfig that already has items replaces them instead of appending
                // to them. This step requires dest.Items to be non-null.
                dest.Items.Clear();
                // Unlike the forward map, src.Items has no null fallback here, so it must be
                // non-null.
                foreach (var item in src.Items)
                {
                    // Each ReadItem goes through the ReadItem-to-ReadConfig map, which casts
                    // NodeTypeIndex back to int.
                    dest.Items.Add(context.Mapper.Map<global::Scada.Comm.Drivers.DrvAcp.Common.ReadConfig>(item));
                }
            });
    }
}
