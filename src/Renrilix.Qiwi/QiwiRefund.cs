/*
 * Sends a QIWI bill refund and reads its JSON answer. QiwiService builds the refund URL from the
 * qiwi.api setting, the shop id, the bill id and the refund id. It sends the amount as a
 * two-decimal string, together with the account's API id and password, through GatewayHttp. The
 * reply is deserialized into QiwiRefundAnswer, whose response holds the result code and the
 * refund's id, amount, status and error.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Web.Configuration;
using Newtonsoft.Json;
using Renrilix.Partners.Common;

namespace Renrilix.Qiwi.Entities
{
    public enum Valute
    {
        RUB
    }

    public enum ResultCode
    {
        Success = 0
    }

    public class QiwiRefundAnswer
    {
        public QiwiRefundResponse response { get; set; }
    }

    public class QiwiRefundResponse
    {
        public int result_code { get; set; }
        public QiwiRefund refund { get; set; }
    }

    public class QiwiRefund
    {
        public long refund_id { get; set; }
        public decimal amount { get; set; }
        public string status { get; set; }
        public int? error { get; set; }
    }
}

namespace Renrilix.Qiwi.Abstract
{
    public interface IQiwiService
    {
        Entities.QiwiRefundAnswer RefundForBill(int shopId, string billId, long refundId, decimal amount, string apiId, string apiPassword);
    }
}

namespace Renrilix.Qiwi.Concrete
{
    /// <summary>
    /// QIWI's refund call: PUT {qiwi.api}{shopId}/bills/{billId}/refund/{refundId}, basic auth.
    /// </summary>
    public class QiwiService : Abstract.IQiwiService
    {
        /// <summary>
        /// Read once per instance. The URL is built by plain concatenation, so this setting must
        /// end with a slash for the shop id to follow.
        /// </summary>
        private readonly string _api = WebConfigurationManager.AppSettings["qiwi.api"];

        public Entities.QiwiRefundAnswer RefundForBill(int shopId, string billId, long refundId, decimal amount, string apiId, string apiPassword)
        {
            // Invariant culture keeps a dot as the decimal separator, so 150.5m is sent as 150.50
            // whatever the server culture.
            var answer = GatewayHttp.Send("PUT", $"{_api}{shopId}/bills/{billId}/refund/{refundId}",
                new Dictionary<string, object> { { "amount", amount.ToString("0.00", CultureInfo.InvariantCulture) } }, apiId, apiPassword);
            return JsonConvert.DeserializeObject<Entities.QiwiRefundAnswer>(answer);
        }
    }
}
