/*
 * Apple Pay payment request bound from JSON, with Russian validation messages for a missing
 * client, amount or payment data.
 */
namespace Renrilix.Partners.Api.Models.ApplePay {
    using System.ComponentModel.DataAnnotations;

    using Renrilix.Partners.Domain;

    using Newtonsoft.Json;

    public class ApplePaymentRequestModel {
        [Required(ErrorMessage = "Клиент не указан")]
        public int IdClient { get; set; }

        [Required(ErrorMessage = "Не указана сумма заказа")]
        [JsonConverter(typeof(DecimalConverter))]
        public decimal Amount { get; set; }

        [Required(ErrorMessage = "Не указаны данные платежа")]
        public string PaymentData { get; set; }

        public string Description { get; set; }

        /// <summary>
        /// The Mapster rule for ApplePaymentRequest ignores the destination Language, so this value
        /// is not carried there.
        /// </summary>
        public string Language { get; set; }
    }
}
