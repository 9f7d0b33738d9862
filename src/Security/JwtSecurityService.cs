/*
 * Maps claims from a principal onto a new SiteUser; Email and Role stay unset, so IsInRole on the
 * result returns false.
 */
using System.Security.Claims;

namespace Renrilix.Partners.Api.Security
{
    using Models;

    public class JwtSecurityService
    {
        public SiteUser SetPrincipal(ClaimsPrincipal claimsPrincipal)
        {
            // TryParse leaves 0 when a claim is missing or not an integer, so a parentid of "abc"
            // gives ParentId 0.
            int.TryParse(claimsPrincipal.FindFirst(ClaimTypes.NameIdentifier)?.Value, out var id);
            int.TryParse(claimsPrincipal.FindFirst("parentid")?.Value, out var parentId);
            int.TryParse(claimsPrincipal.FindFirst("cityid")?.Value, out var cityId);
            int.TryParse(claimsPrincipal.FindFirst("status")?.Value, out var status);


            return new SiteUser
            {
                Id = id,
                ParentId = parentId,
                StatusId = status,
                CityId = cityId,
                Code = claimsPrincipal.FindFirst(ClaimTypes.Name)?.Value,
                SiteUserType = UserType.Personal
            };


        }
    }
}
