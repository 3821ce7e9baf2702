// Stand-in for the base SCADA platform: user and role entities, client connection options.
using System.Runtime.Serialization;

namespace Scada.Data.Entities
{
    [DataContract]
    public class User
    {
        [DataMember(Order = 1)] public int UserID { get => ID; set => ID = value; }
        [DataMember(Order = 2)] public bool Enabled { get; set; }
        [DataMember(Order = 3)] public string Name { get; set; }
        [DataMember(Order = 4)] public string Password { get; set; }
        [DataMember(Order = 5)] public int RoleID { get; set; }
        [DataMember(Order = 6)] public string Descr { get; set; }

        /// <summary>
        /// The user's ID under the name the admin program uses; the same as UserID.
        /// </summary>
        public int ID { get; set; }
        public string DisplayName { get; set; }
        public bool IsDeleted { get; set; }

        /// <summary>
        /// The IDs of the user's roles, kept in RolesStr as comma-separated numbers.
        /// </summary>
        public List<int> Roles
        {
            get => string.IsNullOrEmpty(RolesStr) ? [] : RolesStr.Split(',').Select(int.Parse).ToList();
            set => RolesStr = string.Join(",", value ?? []);
        }

        public string RolesStr { get; set; }
    }
}

namespace Scada.Client
{
    /// <summary>
    /// Where the server listens.
    /// </summary>
    public class ConnectionOptions
    {
        public string Host { get; set; } = "127.0.0.1";
        public int Port { get; set; } = 10000;
        public string Username { get; set; }
        public string Password { get; set; }
    }
}
