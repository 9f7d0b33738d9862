/*
 * Holds a user name and password as two plain string properties.
 */
namespace Renrilix.Partners.Api.Models
{
    public class Client
    {

        public string User { get; set; }
        public string Password { get; set; }

    }

}
