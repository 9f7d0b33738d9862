using System.Linq;
using System.Net.Http;
using System.Web;
using System.Web.Http.ModelBinding;

namespace Renrilix.Partners.Api.Common.Helpers
{
    public static class ModelStateHelper
    {
        /// <summary>
        /// All model-state errors, their messages (or exception texts) joined by "; ".
        /// </summary>
        public static string ModelStateToErrorMessage(ModelStateDictionary modelState) =>
            string.Join("; ", modelState.Values.SelectMany(v => v.Errors)
                .Select(e => string.IsNullOrEmpty(e.ErrorMessage) ? e.Exception?.Message : e.ErrorMessage));
    }

    public static class RequestHelpers
    {
        /// <summary>
        /// The caller's address as the web server saw it.
        /// </summary>
        public static string GetClientIp(this HttpRequestMessage request) =>
            request.Properties.TryGetValue("MS_HttpContext", out var context) ? ((HttpContextBase)context).Request.UserHostAddress : null;
    }
}
