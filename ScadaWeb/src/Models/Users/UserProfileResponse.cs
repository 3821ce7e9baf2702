/*
 * Response describing a user by numeric ID, username, role name and time zone string.
 */
namespace Scada.Web.Models.Users
{
    public class UserProfileResponse
    {
        public int UserID { get; set; }
        public string Username { get; set; }
        public string RoleName { get; set; }
        public string TimeZone { get; set; }
    }
}
