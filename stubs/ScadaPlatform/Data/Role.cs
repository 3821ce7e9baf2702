// Stand-in for the base SCADA platform: the role entity of the configuration database, and the user's
// ID under the name the web calls it by.
namespace Scada.Data.Entities
{
    public class Role
    {
        public int ID { get; set; }
        public bool Enabled { get; set; }
        public string Name { get; set; }
        public string DefaultPage { get; set; }
    }

    public static class UserExtension
    {
        extension(User user)
        {
            /// <summary>
            /// The user's ID, the same as UserID.
            /// </summary>
            public int ID => user.UserID;
        }
    }
}
