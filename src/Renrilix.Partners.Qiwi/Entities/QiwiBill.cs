/*
 * Models of QIWI bill API traffic: MakeInvoiceResponseModel and Bill mirror the JSON response,
 * QiwiBillResponse wraps it with a message, a redirect and a payment source, and StatusesEnum maps
 * QIWI's status strings to members.
 */
using System;
using System.Runtime.Serialization;
using Newtonsoft.Json;

namespace Renrilix.Partners.Qiwi.Entities
{
    public class QiwiBillResponse
    {
        public MakeInvoiceResponseModel Response { get; set; }
        public string ResultMessage { get; set; }
        public string Redirect { get; set; }
        public PaySourceEnum PaymentType { get; set; }

        /// <summary>
        /// A missing response reads as code 300, the technical-error entry in Constants.statuses,
        /// so callers get an error code rather than a null reference.
        /// </summary>
        public QiwiResponseStatus GetResponseStatus() => new QiwiResponseStatus { result_code = Response?.ResultCode ?? 300 };
    }

    public class QiwiResponseStatus
    {
        public int result_code { get; set; }
    }

    /// <summary>
    /// The "response" object of QIWI's bill API.
    /// </summary>
    public class MakeInvoiceResponseModel
    {
        [JsonProperty("result_code")]
        public int ResultCode { get; set; }

        [JsonProperty("bill")]
        public Bill Bill { get; set; }
    }

    public class Bill
    {
        public decimal amount { get; set; }
        public string bill_id { get; set; }
        /// <summary>
        /// Uses the Valute enum from Renrilix.Qiwi.Entities, not the domain's Valute in
        /// Renrilix.Partners.Domain.Partners.Qiwi.
        /// </summary>
        public Renrilix.Qiwi.Entities.Valute ccy { get; set; }
        public DateTime lifetime { get; set; }
        public string user { get; set; }
        public string prv_name { get; set; }
        public string comment { get; set; }
        public StatusesEnum status { get; set; }
        public int error { get; set; }
    }

    public enum PaySourceEnum
    {
        qw,
        card,
        SMS
    }

    /// <summary>
    /// QIWI's bill statuses; a paid bill is Exposed.
    /// </summary>
    public enum StatusesEnum
    {
        /// <summary>
        /// EnumMember values are the wire strings, applied by a serializer that honors them, such
        /// as Newtonsoft's StringEnumConverter; member names may differ, as "paid" maps to Exposed.
        /// </summary>
        [EnumMember(Value = "waiting")] Waiting,
        [EnumMember(Value = "paid")] Exposed,
        [EnumMember(Value = "rejected")] Rejected,
        [EnumMember(Value = "unpaid")] Unpaid,
        [EnumMember(Value = "expired")] Expired
    }
}
