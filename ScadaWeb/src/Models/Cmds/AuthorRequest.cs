/*
 * Request carrying a session string together with a list of integer role IDs.
 */
namespace Scada.Web.Models.Cmds
{
    public class AuthorRequest
    {
        public string Session { get; set; }
        public List<int> Roles { get; set; }
    }
}
