/*
 * Registers global Mapster rules for adapting an Apple Pay request model into the payment
 * library's request and into a domain PaymentOrder. Adapt calls between these types use these
 * rules only after this method has run.
 */
namespace Renrilix.Partners.Api.Mapping.ApplePay {
    using Renrilix.Partners.Api.Models.ApplePay;
    using Renrilix.Partners.ApplePay;
    using Renrilix.Partners.Domain.Partners.Epayment;

    using Mapster;

    public class ApplePayMapster {
        public static void MapApplePayment() {
            // PaymentData becomes PaymentToken, and Merchant is left unset for the caller to fill.
            TypeAdapterConfig<ApplePaymentRequestModel, ApplePaymentRequest>.NewConfig()
                .Map(req => req.PaymentToken, model => model.PaymentData).Map(req => req.Language, "RU").Ignore(dest => dest.Merchant).Ignore(dest => dest.Language);
            // Description goes to Comment, IdClient to ClientId, and PaymentSystemId is always set
            // to 17.
            TypeAdapterConfig<ApplePaymentRequestModel, PaymentOrder>.NewConfig()
                .Map(po => po.Comment, apple => apple.Description).Map(po => po.ClientId, apple => apple.IdClient).Map(po => po.PaymentSystemId, () => 17);
        }
    }
}
