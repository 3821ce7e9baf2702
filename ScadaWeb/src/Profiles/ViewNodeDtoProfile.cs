using AutoMapper;
using Scada.CustomDataExt.Models;
using Scada.Web.Dto.View;

namespace Scada.Web.Profiles
{
    /// <summary>
    /// ViewMeta.Id maps to ViewId and Name maps to Title. Other members map by name convention.
    /// </summary>
    public class ViewNodeDtoProfile:Profile
    {
        public ViewNodeDtoProfile()
        {
            CreateMap<ViewMeta, ViewNodeDto>()
                .ForMember(dest => dest.ViewId, src => src.MapFrom(opt=>opt.Id))
                .ForMember(dest => dest.Title, src => src.MapFrom(opt=>opt.Name))
                .ForMember(dest => dest.ParentId, src => src.MapFrom(opt=>opt.ParentId));

        }
    }
}
