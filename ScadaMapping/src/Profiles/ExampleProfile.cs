/*
 * Defines an AutoMapper profile that maps SourceModel to DestinationModel by matching property
 * names; its parameterless constructor lets the reflection scan create it.
 */
using AutoMapper;

namespace ScadaMapping.Profiles
{
    public class ExampleProfile : Profile
    {
        public ExampleProfile()
        {
            CreateMap<SourceModel, DestinationModel>();
        }
    }

    // 假设有以下模型
    public class SourceModel
    {
        public int Id { get; set; }
        public string Name { get; set; }
    }

    public class DestinationModel
    {
        public int Id { get; set; }
        public string Name { get; set; }
    }
}
