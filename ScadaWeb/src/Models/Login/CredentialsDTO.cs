/*
 * Carries a nullable username and password pair for the login models.
 */
namespace Scada.Web.Models.Login
{
    public class CredentialsDTO
    {
        public string? Username { get; set; }       
        public string? Password { get; set; }
    }
}
