/*
 * Request carrying a login name, a password and a list of integer role IDs.
 */
namespace Scada.Web.Models.Cmds
{
    public class AuthRequest
    {
        public string LoginName { get; set; }
        public string Pwd { get; set; }
        public List<int> Roles { get; set; }

    }
}
