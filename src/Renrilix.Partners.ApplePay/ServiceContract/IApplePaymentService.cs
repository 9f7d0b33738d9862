/*
 * Registers an Apple Pay payment and returns the gateway's parsed answer.
 */
using System.Threading.Tasks;

namespace Renrilix.Partners.ApplePay.ServiceContract
{
    public interface IApplePaymentService
    {
        Task<ApplePaymentResponse> RegisterApplePayment(ApplePaymentRequest request);
    }
}
