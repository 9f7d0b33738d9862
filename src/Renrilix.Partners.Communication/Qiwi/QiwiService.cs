/*
 * Puts and reads bills over HTTP with basic auth, building each URL from the "qiwi.api" setting,
 * the shop id and the bill id. Every answer, including the body of an error status, is parsed as
 * JSON.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Web.Configuration;
using Newtonsoft.Json.Linq;
using Renrilix.Partners.Common;
using Renrilix.Partners.Qiwi.Entities;

namespace Renrilix.Partners.Communication.Qiwi
{
    /// <summary>
    /// QIWI's bill REST API at the "qiwi.api" setting: {api}{shopId}/bills/{billId}, basic auth.
    /// </summary>
    public class QiwiService : Renrilix.Partners.Qiwi.IQiwiService
    {
        /// <summary>
        /// Read once per instance. It must end with a separator, because the shop id is appended
        /// directly.
        /// </summary>
        private readonly string _api = WebConfigurationManager.AppSettings["qiwi.api"];

        public QiwiBillResponse PutBill(int shopId, Bill bill, string apiId, string apiPassword)
        {
            return Read(GatewayHttp.Send("PUT", $"{_api}{shopId}/bills/{bill.bill_id}", new Dictionary<string, object>
            {
                { "user", bill.user }, { "amount", bill.amount.ToString("0.00", CultureInfo.InvariantCulture) }, { "ccy", bill.ccy },
                { "comment", bill.comment }, { "lifetime", bill.lifetime.ToString("yyyy-MM-ddTHH:mm:ss") }, { "prv_name", bill.prv_name }
            }, apiId, apiPassword));
        }

        public QiwiBillResponse GetBillStatus(int shopId, string billId, string apiId, string apiPassword)
        {
            return Read(GatewayHttp.Send("GET", $"{_api}{shopId}/bills/{billId}", null, apiId, apiPassword));
        }

        /// <summary>
        /// Takes only the "response" object, which is null when absent. A body that is not JSON
        /// makes JObject.Parse throw.
        /// </summary>
        private static QiwiBillResponse Read(string answer) =>
            new QiwiBillResponse { Response = JObject.Parse(answer)["response"]?.ToObject<MakeInvoiceResponseModel>() };
    }
}
