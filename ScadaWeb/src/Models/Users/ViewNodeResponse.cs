/*
 * Response with an integer Id, an integer Name and a string Description.
 */
namespace Scada.Web.Models.Users
{
    public class ViewNodeResponse
    {
        public int Id { get; set; }

        public int Name { get; set; }


        public string Description { get; set; }
    }
}
