/*
 * Registers two-way AutoMapper maps between the publish, subscribe and broker-connection view
 * models and their common config types, so settings can be loaded into the editor and written
 * back.
 */
using AutoMapper;
using Scada.Comm.Drivers.DrvMqtt.View.Models;
using Scada.Comm.Drivers.DrvSMQTTClient.Common;

namespace Scada.Comm.Drivers.DrvMqtt.View.Profiles
{
    /// <summary>
    ///  Класс профайла для  ViewModel
    /// </summary>
    public class DrvMqttViewMapperProfile : Profile
    {
        public DrvMqttViewMapperProfile()
        {
            // Each map copies properties by matching names, so renaming a property on only one
            // side stops it being copied.
            this.CreateMap<PubConfigVm, PubConfig>();
            this.CreateMap<PubConfig, PubConfigVm>();
            this.CreateMap<SubConfigVm, SubConfig>();
            this.CreateMap<SubConfig, SubConfigVm>();
            this.CreateMap<MQTTConnectionOptionsVm, MQTTConnectionOptions>();
            this.CreateMap<MQTTConnectionOptions, MQTTConnectionOptionsVm>();                     
        } 
    }
}
