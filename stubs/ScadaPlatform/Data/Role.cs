// Stand-in for the base SCADA platform: the role entity of the configuration database.
namespace Scada.Data.Entities
{
    public class Role
    {
        public int ID { get; set; }
        public bool Enabled { get; set; }
        public string Name { get; set; }
        public string DefaultPage { get; set; }
    }
}
