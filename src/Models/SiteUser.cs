/*
 * User identity built from token claims, with a role check over a comma-separated Role string.
 */
namespace Renrilix.Partners.Api.Models
{
    using System.Linq;

    public class SiteUser
    {
        public string Code { get; set; }

        public int Id { get; set; }

        public string Email { get; set; }

        public int CityId { get; set; }

        public int ParentId { get; set; }

        public string Role { get; set; }

        public UserType SiteUserType { get; set; }

        public int StatusId { get; set; }

        /// <summary>
        /// Compares case-insensitively without trimming, so Role "Admin, User" matches "admin" but
        /// not "user"; a null Role or null role returns false.
        /// </summary>
        public virtual bool IsInRole(string role)
        {
            if (this.Role != null)
            {
                return this.Role.ToLower().Split(',').Contains(role?.ToLower());
            }

            return false;
        }
    }
}
