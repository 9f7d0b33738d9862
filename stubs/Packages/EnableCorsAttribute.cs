// Stand-in for Microsoft.AspNet.WebApi.Cors (not served for net48): the attribute itself adds the
// CORS headers to the responses of the actions it covers.
using System;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using System.Web.Http.Controllers;
using System.Web.Http.Filters;

namespace System.Web.Http.Cors
{
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Method, AllowMultiple = false)]
    public sealed class EnableCorsAttribute : ActionFilterAttribute
    {
        private readonly string _origins;
        private readonly string _headers;
        private readonly string _methods;

        public EnableCorsAttribute(string origins, string headers, string methods)
        {
            _origins = origins;
            _headers = headers;
            _methods = methods;
        }

        /// <summary>
        /// Adds headers only after an action runs. The real package also answers preflight OPTIONS.
        /// </summary>
        public override void OnActionExecuted(HttpActionExecutedContext context)
        {
            var response = context.Response;
            if (response == null || !context.Request.Headers.TryGetValues("Origin", out var values))
                return;
            var origin = values.First();
            var allowed = _origins == "*" || _origins.Split(',').Select(o => o.Trim()).Contains(origin, StringComparer.OrdinalIgnoreCase);
            if (!allowed)
                return;
            response.Headers.Add("Access-Control-Allow-Origin", _origins == "*" ? "*" : origin);
            response.Headers.Add("Access-Control-Allow-Headers", _headers);
            response.Headers.Add("Access-Control-Allow-Methods", _methods);
        }
    }
}
