/*
 * Sends one HTTP request to a payment system and returns the response body as text.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Web;

namespace Renrilix.Partners.Common
{
    /// <summary>
    /// Calls a payment system over HTTP and answers the body, also of an error status.
    /// </summary>
    public static class GatewayHttp
    {
        public static string Send(string method, string url, IDictionary<string, object> form = null, string user = null,
            string password = null, string body = null, string contentType = "application/x-www-form-urlencoded")
        {
            // Accept asks for JSON, and each call builds a new request.
            var request = (HttpWebRequest)WebRequest.Create(url);
            request.Method = method;
            request.Accept = "application/json";
            // Basic auth over UTF-8 "user:password"; a null password concatenates as empty, giving
            // "user:".
            if (user != null)
                request.Headers[HttpRequestHeader.Authorization] = "Basic " + System.Convert.ToBase64String(Encoding.UTF8.GetBytes(user + ":" + password));
            // A form replaces any body. Null values are dropped, values are converted with the
            // invariant culture and URL-encoded, and keys are left as is. For example, {a=1.5,
            // b=null, c="x y"} gives "a=1.5&c=x+y".
            if (form != null)
                body = string.Join("&", form.Where(f => f.Value != null).Select(f => f.Key + "=" + HttpUtility.UrlEncode(System.Convert.ToString(f.Value, System.Globalization.CultureInfo.InvariantCulture))));
            // With neither a form nor a body, no content or content type is sent, as the GET calls
            // here need.
            if (body != null)
            {
                request.ContentType = contentType;
                var bytes = Encoding.UTF8.GetBytes(body);
                using (var stream = request.GetRequestStream())
                    stream.Write(bytes, 0, bytes.Length);
            }
            try
            {
                // GetResponse throws WebException for an error status such as 400 or 500.
                using (var response = request.GetResponse())
                    return Read(response);
            }
            catch (WebException ex) when (ex.Response != null)
            {
                using (ex.Response)
                    return Read(ex.Response);
            }
        }

        private static string Read(WebResponse response)
        {
            // Always reads as UTF-8, whatever charset the response declares.
            using (var reader = new StreamReader(response.GetResponseStream(), Encoding.UTF8))
                return reader.ReadToEnd();
        }
    }
}
