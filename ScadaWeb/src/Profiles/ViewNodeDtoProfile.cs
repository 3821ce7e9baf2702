/*
 * Configures AutoMapper to map ViewMeta to ViewNodeDto. Id becomes ViewId, Name becomes Title and
 * ParentId is copied explicitly. Any other members follow AutoMapper's default matching by name.
 */
using AutoMapper;
using Scada.CustomDataExt.Models;
using Scada.Web.Dto.View;

namespace Scada.Web.Profiles
{
    public class ViewNodeDtoProfile:Profile
    {
        public ViewNodeDtoProfile()
        {
            CreateMap<ViewMeta, ViewNodeDto>()
                .ForMember(dest => dest.ViewId, opt => opt.MapFrom(src=>src.Id))
                .ForMember(dest => dest.Title, opt => opt.MapFrom(src=>src.Name))
                .ForMember(dest => dest.ParentId, opt => opt.MapFrom(src=>src.ParentId));

        }
    }
}
