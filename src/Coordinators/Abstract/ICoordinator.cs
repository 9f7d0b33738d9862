/*
 * Declares the asynchronous payment operations behind one contract. It covers registering orders
 * and checking their state, looking up Alfa clients and registering Alfa-Click invoices, Qiwi
 * bills and their status, Apple Pay payments, and WebPay orders, states and notifications.
 */
using System.Threading.Tasks;
using Renrilix.Partners.Api.Models;
using Renrilix.Partners.Api.Models.ApplePay;
using Renrilix.Partners.Domain.Partners.Alfa;
using Renrilix.Partners.Domain.Partners.Epayment;
using Renrilix.Partners.Domain.Partners.WebPay;
using Renrilix.Partners.Qiwi.Entities;
using Renrilix.Partners.SberbankPayment;
using Renrilix.Partners.SberbankPayment.Responses;
using Renrilix.Partners.ApplePay;
using Renrilix.Partners.WebPay;

namespace Renrilix.Partners.Api.Coordinators.Abstract
{
	public interface ICoordinator
	{
		Task<RegisterOrderResult> RegisterOrder(PaymentOrder order, string host);
		/// <summary>
		/// Some results come wrapped in CommonResponse, while others return the model directly.
		/// </summary>
		Task<CommonResponse<OrderStateResponseModel>> CheckOrderState(string orderId);
		Task<CommonResponse<AlfaClient>> ClientsInvoiceType(int idClients);
		Task<CreateInvoiceModel> RegisterAlfaclickInvoice(CreateInvoiceModel createInvoiceModel);
		Task<QiwiBillResponse> RegisterQiwiInvoice(QiwiBillModel qiwiBillModel);
		Task<CommonResponse<QiwiBillResponse>> ApplyQiwiBillStatus(string order);
		Task<ApplePaymentResponse> RegisterApplePayment(ApplePaymentRequestModel applePaymentRequestModel);
		Task<RegisterOrderResult> WebPayRegisterOrder(WebPaymentOrder order);
		/// <summary>
		/// The WebPay state is looked up by a numeric tId, but CheckOrderState takes a string order
		/// id.
		/// </summary>
		Task<WebPayOrderStateModel> RequestWebPayOrderState(long tId);
		Task<CommonResponse<bool>> NotifyWebPayOrder(Models.WebPay.NotifyRequestModel notifyRequest);
	}
}
