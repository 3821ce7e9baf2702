// Stand-in for the base SCADA platform: the view and right entities of the configuration database.
namespace Scada.Data.Entities
{
    /// <summary>
    /// A view; Path is its file, relative to the views directory.
    /// </summary>
    public class View
    {
        public int ViewID { get; set; }
        public string Path { get; set; }
        public string Title { get; set; }
    }

    /// <summary>
    /// The role may open the view.
    /// </summary>
    public class Right
    {
        public int RoleID { get; set; }
        public int ViewID { get; set; }
    }
}
