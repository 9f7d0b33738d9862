/*
 * Coordinates payment operations between a local acquiring repository and several external payment
 * gateways. It registers orders and invoices, polls or receives gateway state, and records the
 * outcome locally. Most flows run in the same order: read or create the local record through
 * _acquiringRepository, call the gateway with credentials taken from that record, then write the
 * gateway's answer back through ProcessPaymentInRenrilixDb, UpdateOrderID, CreateInvoice,
 * PutBillRegistration or OrderStatusNotification. The class keeps no mutable state of its own,
 * since every field is readonly and set once by the constructor. Failures are mostly returned as
 * status objects rather than thrown, though some parse calls can still throw to the caller.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Renrilix.Partners.Api.Coordinators.Abstract;
using Renrilix.Partners.Api.Mapping;
using Renrilix.Partners.Api.Models;
using Renrilix.Partners.Api.Models.ApplePay;
using Renrilix.Partners.ApplePay;
using Renrilix.Partners.ApplePay.ServiceContract;
using Renrilix.Partners.Common;
using Renrilix.Partners.Config.Abstract;
using Renrilix.Partners.Config.Concrete;
using Renrilix.Partners.Domain.Partners.Alfa;
using Renrilix.Partners.Domain.Partners.Epayment;
using Renrilix.Partners.Domain.Partners.WebPay;
using Renrilix.Partners.Models;
using Renrilix.Partners.Qiwi;
using Renrilix.Partners.Qiwi.Entities;
using Renrilix.Partners.SberbankPayment;
using Renrilix.Partners.SberbankPayment.OrderModels;
using Renrilix.Partners.SberbankPayment.Responses;
using Renrilix.Partners.SberbankPayment.ServiceContract;
using Renrilix.Partners.WebPay;
using Infrastructure.Log4Net;
using Mapster;
using ApiRequest = Renrilix.Partners.SberbankPayment.OrderModels.RequestStateOrderModel;

namespace Renrilix.Partners.Api.Coordinators.Concrete
{
    public class Coordinator : ICoordinator
    {
        #region .ctor
        /// <summary>
        /// Every flow goes through this repository, both to load the merchant credentials that are
        /// sent to a gateway and to store the result that comes back.
        /// </summary>
        private readonly IAcquiringRepository _acquiringRepository;
        private readonly IRenrilixPaymentService _renrilixPaymentService;
        /// <summary>
        /// Read only by RegisterAlfaclickInvoice, for the client certificate file and the external
        /// system code.
        /// </summary>
        private readonly IPaymentServiceSettings _paymentServiceSettings;
        private readonly IQiwiService _qiwiService;
        private readonly IApplePaymentService _applePaymentService;
        /// <summary>
        /// Its Test flag decides whether RequestWebPayOrderState writes the polled state into the
        /// local database.
        /// </summary>
        private readonly WebPaySettings _webPaySettings;
        /// <summary>
        /// Used only by RegisterApplePayment, to log the local and gateway amounts side by side.
        /// </summary>
        private readonly ILogService _logger;

        public Coordinator(IAcquiringRepository acquiringRepository, IRenrilixPaymentService renrilixPaymentService, IQiwiService qiwiService, IPaymentServiceSettings paymentServiceSettings, WebPaySettings webPaySettings, IApplePaymentService applePaymentService, ILogService logger)
        {
            _acquiringRepository = acquiringRepository;
            _renrilixPaymentService = renrilixPaymentService;
            _paymentServiceSettings = paymentServiceSettings;
            _qiwiService = qiwiService;
            _applePaymentService = applePaymentService;
            _webPaySettings = webPaySettings;
            _logger = logger;
        }
        #endregion

        #region OrdersAndPayments

        /// <summary>
        /// Two-phase registration. The order is saved locally first, and the gateway is called only
        /// when that save reports Step.DataSaving. The result has Status true and Progress
        /// Completion only when the gateway step returns Result.Ok. Otherwise Progress stays at
        /// DataSaving, so the caller can tell that a local record exists but no payment form was
        /// issued. PaymentBalanceId is copied from the local registration in both of those cases.
        /// </summary>
        public async Task<RegisterOrderResult> RegisterOrder(PaymentOrder order, string host)
        {
            // Rounds the amounts before saving, so the stored amount and the amount later sent to
            // the gateway both start from the same rounded value.
            AquiringHelpers.Round(order);
            OrderOperationResponse orderOperationResult = await _acquiringRepository.RegisterPaymentOrder(order);
            var registrationInRenrilixDbResult = orderOperationResult?.RegisterRenrilixResult;

            // A null repository response or any other step skips the gateway entirely and returns
            // the repository's own message.
            if (registrationInRenrilixDbResult?.Progress == Step.DataSaving)
            {
                var registrationInServiceResult =
                    await RegisterOrderPartnerAsync(order, orderOperationResult, host);

                if (registrationInServiceResult != null)
                {
                    return new RegisterOrderResult
                    {
                        PaymentBalanceId = orderOperationResult.RegisterRenrilixResult.PaymentBalanceId,
                        Status = registrationInServiceResult.Status == Result.Ok,
                        Progress = registrationInServiceResult.Status == Result.Ok ? Step.Completion : Step.DataSaving,
                        FormUrl = registrationInServiceResult.Data?.FormUrl,
                        Message = registrationInServiceResult.Message
                    };
                }

                return new RegisterOrderResult
                {
                    Status = false,
                    Message = ApiResource.RegisterOrder_Ошибка__Платеж_не_зарегитрирован_
                };
            }

            return new RegisterOrderResult
            {
                Status = false,
                Message = registrationInRenrilixDbResult?.Message
            };
        }

        /// <summary>
        /// Only rounds the order and saves it locally, with no gateway call. The caller gets the
        /// local registration result as is, or null when the repository returns null.
        /// </summary>
        public async Task<RegisterOrderResult> WebPayRegisterOrder(WebPaymentOrder order)
        {
            AquiringHelpers.Round(order);
            OrderOperationResponse orderOperationResult = await _acquiringRepository.RegisterPaymentOrder(order);
            return orderOperationResult?.RegisterRenrilixResult;
        }

        /// <summary>
        /// Polls the gateway for transaction tId. In test mode the gateway answer is returned
        /// untouched and nothing is written locally.
        /// </summary>
        public async Task<WebPayOrderStateModel> RequestWebPayOrderState(long tId)
        {
            var responseState = await _renrilixPaymentService.RequestStateWebPayOrderAsync(tId);

            if (responseState != null)
            {
                if (!_webPaySettings.Test)
                {
                    // Expiration is passed as -1, with no card data. tId is passed as the final
                    // argument. Status is set to "Success" only when the local update reports true
                    // in Data, so a failed local write leaves the gateway's status visible to the
                    // caller.
                    if ((await _acquiringRepository.ProcessPaymentInRenrilixDb(responseState.OrderNum, responseState.Success, null, -1, null, tId)).Data)
                    {
                        responseState.Status = "Success";
                    }
                }

            }
            return responseState;
        }

        /// <summary>
        /// Looks up the local order, asks the gateway for its state, and updates the local record
        /// for final outcomes only. Every exception, including the not-found case thrown below,
        /// becomes a Result.ApplicationFault response that carries the exception message.
        /// </summary>
        public async Task<CommonResponse<OrderStateResponseModel>> CheckOrderState(string orderId)
        {
            try
            {
                OrderStateResponseModel checkOrderState;

                CommonResponse<EpaymentBalance> order = await _acquiringRepository.GetOrderByOrderNumber(orderId);

                if (order == null || order.Status != Result.Ok)
                {
                    throw new ApplicationException($"Платеж не найден {order?.Message}");
                }

                // The stored rouble amount is converted to hundredths and rounded up. For example,
                // 10.005 becomes 1000.5, which is sent as 1001. The merchant login and password
                // come from the stored order, not from configuration.
                ApiRequest request = new ApiRequest
                {
                    Amount = (long)Math.Ceiling(order.Data.SummaRur * 100),
                    Currency = Currency.Rur.ToString(),
                    Language = "RU",
                    OrderId = orderId,
                    Password = order.Data.Merchant.Pass,
                    UserName = order.Data.Merchant.Login
                };

                checkOrderState = _renrilixPaymentService.RequestStateOrder(request, order.Data.Merchant.PaymentUrl);


                // A null status or status 5 leaves the local record unchanged. Status 2 marks the
                // order paid along with the card details.
                if (checkOrderState?.OrderState?.OrderStatus != null && checkOrderState.OrderState.OrderStatus != 5)
                {
                    if (checkOrderState.OrderState.OrderStatus == 2)
                    {
                        await _acquiringRepository.ProcessPaymentInRenrilixDb(order.Data.IdEpaymentBalance, true, checkOrderState.OrderState.CardholderNumber, checkOrderState.OrderState.Expiration, checkOrderState.OrderState.Pan);
                    }
                    else if (checkOrderState.OrderState.ErrorCode == 2 || EnumKeys.FailedPaymentCodes.Contains(checkOrderState.OrderState.OrderStatus.Value))
                    {
                        await _acquiringRepository.ProcessPaymentInRenrilixDb(order.Data.IdEpaymentBalance, false);
                    }
                }

                // A missing error message, or a message equal to "Успешно" (case-insensitive) on a
                // status other than 2, is replaced with the response's Status text. This keeps a
                // success wording from being shown for an unpaid order. The null check below is
                // needed because a null gateway answer also passes this condition.
                if (checkOrderState?.OrderState?.ErrorMessage == null || (string.Equals(checkOrderState.OrderState.ErrorMessage, "Успешно", StringComparison.InvariantCultureIgnoreCase)
                         && checkOrderState.OrderState.OrderStatus != 2))
                {
                    if (checkOrderState?.OrderState != null) checkOrderState.OrderState.ErrorMessage = checkOrderState.Status;

                }

                return new CommonResponse<OrderStateResponseModel>(checkOrderState);
            }
            catch (Exception ex)
            {
                return new CommonResponse<OrderStateResponseModel>(errorMessage: ex.Message, status: Result.ApplicationFault);
            }

        }
        #endregion

        #region Partec v2
        /// <summary>
        /// Sends the registration to the gateway and records the gateway's order id against the
        /// local PaymentOrderId. It never returns null. When any step fails, it returns the gateway
        /// response with Result.FailResult and the collected errors joined by ";".
        /// </summary>
        private async Task<CommonResponse<RegisterOrderResponse>> RegisterOrderPartnerAsync(PaymentOrder order, OrderOperationResponse orderOperationResponse, string host)
        {

            CommonResponse<RegisterOrderResponse> registrationResult = null;
            List<string> errors = new List<string>();

            // A blank ReturnUrl falls back to the request host followed by "/balance/complete".
            var returnUrl = string.IsNullOrWhiteSpace(order.ReturnUrl) ? host + "/balance/complete" : order.ReturnUrl;

            // Amount is rounded up to hundredths, so 99.991 becomes 9999.1, which is sent as
            // 10000. orderNumber is the local PaymentOrderId, which the gateway later reports
            // back.
            var registerOrder = new RegisterOrderModel
            {
                Amount = (long)Math.Ceiling(order.Amount * 100),
                Currency = Currency.Rur.ToString(),
                returnUrl = returnUrl,
                description = order.Comment,
                Language = "RU",
                orderNumber = order.PaymentOrderId.ToString(),
                Password = orderOperationResponse.EpaymentSystemClient.Pass,
                UserName = orderOperationResponse.EpaymentSystemClient.Login
            };

            // The gateway call takes a RegisterOrderRequest, so the model's fields are copied into
            // one field by field.
            var parameterizedRegisterOrder = new RegisterOrderRequest
            {
                Language = registerOrder.Language,
                description = registerOrder.description,
                Amount = registerOrder.Amount,
                jsonParams = registerOrder.jsonParams,
                Currency = registerOrder.Currency,
                Password = registerOrder.Password,
                orderNumber = registerOrder.orderNumber,
                UserName = registerOrder.UserName,
                returnUrl = registerOrder.returnUrl
            };

            // The returned response is dereferenced right away, so this call is expected to return
            // an object even when it fails.
            RegisterOrderResponse orderResponse = _renrilixPaymentService.RegisterOrder(parameterizedRegisterOrder, orderOperationResponse.EpaymentSystemClient.PaymentUrl);
            // Success needs three things: an empty ErrorCode and ErrorMessage, a non-blank
            // FormUrl, and a saved order-id mapping. When PaymentOrderId is null, no error is
            // added, and the fallback below returns FailResult with an empty message.
            if (string.IsNullOrWhiteSpace(orderResponse.ErrorCode) && string.IsNullOrWhiteSpace(orderResponse.ErrorMessage))
            {
                if (!string.IsNullOrWhiteSpace(orderResponse.FormUrl))
                {
                    if (order.PaymentOrderId != null)
                    {
                        CommonResponse<bool> updateResult =
                            await _acquiringRepository.UpdateOrderID(
                                order.PaymentOrderId.Value, orderResponse.PaymentOrderId);

                        // If the mapping cannot be saved, the result is a failure even though the
                        // gateway issued a form, because a later state check could not link the
                        // gateway order to the local one.
                        if (updateResult.Status == Result.Ok)
                        {
                            registrationResult = new CommonResponse<RegisterOrderResponse>(orderResponse);
                        }
                        else
                        {
                            errors.Add("Не удалось сохранить данные об идентификаторе заказа в платежном шлюзе");
                        }
                    }
                }
                else
                {
                    errors.Add("Платежный шлюз не перенаправил на форму оплаты");
                }
            }
            else
            {
                errors.Add(orderResponse.ErrorMessage + "  " + orderResponse.ErrorCode);
            }

            return registrationResult ?? new CommonResponse<RegisterOrderResponse>(orderResponse, string.Join(";", errors), Result.FailResult);
        }
        #endregion

        #region Alfa
        /// <summary>
        /// Passes the call straight through to the repository.
        /// </summary>
        public async Task<CommonResponse<AlfaClient>> ClientsInvoiceType(int idClients)
        {
            return await _acquiringRepository.ClientsInvoiceType(idClients);
        }

        /// <summary>
        /// Creates an invoice through a certificate-authenticated SOAP client and, when an invoice
        /// id comes back, stores it locally. It never throws. Errors are appended to StatusMessage,
        /// and Valid is set to true only after the local insert succeeds.
        /// </summary>
        public async Task<CreateInvoiceModel> RegisterAlfaclickInvoice(CreateInvoiceModel createInvoiceModel)
        {
            // Cleared here so the += appends below start from an empty message. Appending to a
            // null string in C# yields just the appended text.
            createInvoiceModel.StatusMessage = null;

            // Adding 0.00m to a whole decimal raises its scale to two places without changing its
            // value, so 150 becomes 150.00. Fractional amounts keep their own scale.
            if (Math.Floor(createInvoiceModel.Amount) == createInvoiceModel.Amount)
            {
                createInvoiceModel.Amount += 0.00m;
            }

            try
            {
                // The certificate is loaded from the file named in NotifyCert. A missing or
                // unreadable file throws, and the catch below turns that into StatusMessage text.
                var cert = new System.Security.Cryptography.X509Certificates.X509Certificate2(this._paymentServiceSettings.NotifyCert);

                // For example, customer 123, client 45 and MaxId 7 give "atd_123_45_7". The same
                // statement id is also stored in the local record below.
                createInvoiceModel.IdStatement = $"atd_{createInvoiceModel.CustomerNumber}_{createInvoiceModel.ClientId}_{createInvoiceModel.MaxId}";
                createInvoiceModel.FIO = createInvoiceModel.Code;
                createInvoiceModel.ShortDescription =
                    $"Платеж №{createInvoiceModel.MaxId} от: {createInvoiceModel.Code} : {DateTime.Now:dd.MM.yyyy}";
                createInvoiceModel.Reason = createInvoiceModel.Comment;

                using (var invoiceService = new AlfaWSInvoiceCreateStartServiceReference.WSInvoiceCreatePortTypeClient())
                {
                    if (invoiceService.ClientCredentials != null)
                        invoiceService.ClientCredentials.ClientCertificate.Certificate = cert;
                    var inpData = new AlfaWSInvoiceCreateStartServiceReference.WSInvoiceCreateStart();
                    inpData.inParms = new AlfaWSInvoiceCreateStartServiceReference.WSInvoiceCreateInParms()
                    {
                        ID_client = createInvoiceModel.CustomerNumber,
                        End_date = createInvoiceModel.EndDate,
                        Amount = createInvoiceModel.Amount,
                        ID_invtype = int.Parse(createInvoiceModel.IdInvType.Trim()),
                        ID_statement = createInvoiceModel.IdStatement,
                        Short_desc = createInvoiceModel.ShortDescription,
                        Full_desc = createInvoiceModel.Comment,

                        FIO = createInvoiceModel.FIO
                    };
                    inpData.inCommonParms = new AlfaWSInvoiceCreateStartServiceReference.WSCommonParms()
                    {
                        externalSystemCode = this._paymentServiceSettings.ExternalSystemCode,
                        externalUserCode = this._paymentServiceSettings.ExternalSystemCode
                    };
                    var result = invoiceService.WSInvoiceCreateStart(inpData);
                    if (result != null)
                    {
                        // ProcessId is taken only when exactly one extension parameter is returned
                        // and its name equals "processid" in any letter case.
                        if (result.outParms?.outCommonParms != null &&
                            result.outParms.outCommonParms.outCommonParmsExt != null &&
                            result.outParms.outCommonParms.outCommonParmsExt.Length == 1 &&
                            result.outParms.outCommonParms.outCommonParmsExt[0].name.ToLower() == "processid")
                        {
                            createInvoiceModel.ProcessId = result.outParms.outCommonParms.outCommonParmsExt[0].value;
                        }
                        if (result != null)
                        {
                            if (result.outParms?.ID_invoice != null)
                                createInvoiceModel.IdInvoice = (int)result.outParms.ID_invoice;
                        }

                        if (createInvoiceModel.IdInvoice != null)
                        {
                            var resultDbCreate = await _acquiringRepository.CreateInvoice(new CreateInvoiceData
                            {
                                EndDate = createInvoiceModel.EndDate,
                                IdStatement = createInvoiceModel.IdStatement,
                                IdInvoice = (int)createInvoiceModel.IdInvoice,
                                Amount = createInvoiceModel.Amount,
                                Comment = createInvoiceModel.Comment,
                                IdClients = createInvoiceModel.ClientId,
                                IdInvtype = int.Parse(createInvoiceModel.IdInvType.Trim()),
                                PaymPurpose = createInvoiceModel.Reason
                            });

                            // The repository's Data holds the new local balance id. Any value of 0
                            // or below counts as a failed insert.
                            if (resultDbCreate.Data > 0)
                            {
                                createInvoiceModel.IdEpaymentBalance = resultDbCreate.Data;
                                createInvoiceModel.Valid = true;
                            }
                            else
                            {
                                createInvoiceModel.StatusMessage += "не удалось добавить создание инвойса для альфаклика в базу";
                            }


                        }

                    }
                }
            }
            catch (Exception ex)
            {
                createInvoiceModel.StatusMessage += "не получено уведомление об успешном создании инвойса " + ex.Message;
            }
            return createInvoiceModel;
        }

        #endregion

        #region Qiwi

        /// <summary>
        /// Builds a bill id from the client id and the repository's MaxId, sends the bill, then
        /// records it locally. It returns a result with the gateway's response code only when both
        /// the gateway result code is 0 and the local registration succeeded. Every failure path
        /// reuses techError, with ResultCode 300 and no bill.
        /// </summary>
        public async Task<QiwiBillResponse> RegisterQiwiInvoice(QiwiBillModel qiwiBillModel)
        {
            CommonResponse<EpaymentClient> epaymentClientResult = await _acquiringRepository.FetchPaymentClient(qiwiBillModel.ClientId, EnumKeys.QIWI_INFO);
            var techError =
                    new MakeInvoiceResponseModel
                    {
                        Bill = null,
                        ResultCode = 300
                    };


            if (epaymentClientResult.Status != Result.Ok)
            {
                return new QiwiBillResponse { ResultMessage = epaymentClientResult.Message + "Клиент платежной системы не найден", Response = techError };
            };

            // A MaxId below 1 means no usable sequence value is available for the bill id, so
            // nothing is sent.
            if (epaymentClientResult.Data.MaxId < 1)
            {
                return new QiwiBillResponse { ResultMessage = "Не удалось сформировать идентификатор платежа. Повторите операцию через несколько секунд.", Response = techError };
            };

            EpaymentClient epaymentClient = epaymentClientResult.Data;

            // Amounts are rounded to two places with midpoints away from zero, so 10.125 becomes
            // 10.13. Client 45 with MaxId 7 gives the bill id "qw_45_7", which is also appended to
            // the comment after a space. The lifetime is counted from local time.
            Bill bill = new Bill
            {
                amount = decimal.Round(qiwiBillModel.Amount, 2, MidpointRounding.AwayFromZero),
                bill_id = $"qw_{qiwiBillModel.ClientId}_{epaymentClient.MaxId}",
                ccy = Renrilix.Qiwi.Entities.Valute.RUB,
                lifetime = DateTime.Now.AddDays(Constants.LifeTimeDeltaInDays),
                user = "tel:" + qiwiBillModel.Tel,
                prv_name = Constants.RENRILIX,
                comment =
                    qiwiBillModel.Comment +
                    $" qw_{qiwiBillModel.ClientId}_{epaymentClient.MaxId}"
            };


            // ShopId must be numeric. int.Parse throws otherwise, and this method has no catch
            // block.
            QiwiBillResponse billResponse = _qiwiService.PutBill(int.Parse(epaymentClient.ShopId), bill, epaymentClient.ApiId, epaymentClient.ApiPassword);


            if (billResponse != null)
            {
                // LifeTime is set before PutBillInfo receives the model.
                qiwiBillModel.LifeTime = bill.lifetime;
                // The bill is stored locally whether or not the gateway accepted it. The gateway
                // result code is checked only after the local save.
                var billRegistrationResult = await _acquiringRepository.PutBillRegistration(billResponse.PutBillInfo(qiwiBillModel, epaymentClient.IdEpaymentClients));
                int resultCode = billResponse.GetResponseStatus().result_code;
                if (billRegistrationResult.Status == Result.Ok)
                {
                    if (resultCode == 0)
                    {
                        string redirect = null;

                        // The redirect address is built only when this constant is set. Its
                        // success and failure return addresses are URL-encoded because they are
                        // nested as query parameters.
                        if (Constants.RedirectToQiwiAfterBill)
                        {
                            redirect = $"https://w.qiwi.com/order/external/main.action?" +
                                                        $"shop=" + epaymentClient.ShopId +
                                                        $"&transaction=" + bill.bill_id +
                                                        $"&iframe=false" +
                                                        $"&successUrl=" + System.Web.HttpUtility.UrlEncode("http://new.shop-site.example/qiwi/success") +
                                                        $"&failUrl=" + System.Web.HttpUtility.UrlEncode("http://new.shop-site.example/qiwi/fail");
                        }



                        return new QiwiBillResponse
                        {
                            Redirect = redirect,
                            PaymentType = qiwiBillModel.PaySource,
                            ResultMessage = null,
                            Response = new MakeInvoiceResponseModel
                            {
                                ResultCode = billResponse.Response.ResultCode,
                                Bill = bill
                            }

                        };
                    }

                    return new QiwiBillResponse { ResultMessage = "Операция_создания_счета_в_QIWI_не_была_успешной", Response = techError };

                }
            }
            return new QiwiBillResponse { ResultMessage = "Операция_создания_счета_в_QIWI_не_была_успешной", Response = techError };
        }

        /// <summary>
        /// Takes a bill id, finds its merchant, asks the gateway for the bill status, and notifies
        /// the repository only while the bill is in the Exposed status. A merchant lookup failure
        /// keeps the repository's own status and message.
        /// </summary>
        public async Task<CommonResponse<QiwiBillResponse>> ApplyQiwiBillStatus(string order)
        {

            CommonResponse<EpaymentClient> fetchMerchantResult = await _acquiringRepository.FetchMerchantByBill(order);
            if (fetchMerchantResult.Status != Result.Ok)
                return new CommonResponse<QiwiBillResponse>(errorMessage: fetchMerchantResult.Message, status: fetchMerchantResult.Status);

            var merchant = fetchMerchantResult.Data;
            QiwiBillResponse billStatus = _qiwiService.GetBillStatus(int.Parse(merchant.ShopId), order, merchant.ApiId, merchant.ApiPassword);

            // Proceeds only when both the response code and the bill error are 0. Any other
            // combination, including a null answer, becomes a generic FailResult.
            if (billStatus?.Response?.ResultCode == 0 && billStatus?.Response?.Bill?.error == 0)
            {
                if (billStatus.Response.Bill.status == StatusesEnum.Exposed)
                {
                    // A failed notification does not change the outer response status. It only
                    // sets ResultCode to 500 inside the returned bill response, so callers need to
                    // check that code.
                    if (!await _acquiringRepository.OrderStatusNotification(billStatus.ToBill()))
                    {
                        billStatus.Response.ResultCode = 500;
                    }
                }
                return new CommonResponse<QiwiBillResponse>(billStatus);
            }

            return new CommonResponse<QiwiBillResponse>(errorMessage: "Ошибка при проведении платежа", status: Result.FailResult);

        }

        #endregion

        #region ApplePay

        /// <summary>
        /// Saves the order locally, then sends the payment to the gateway using the merchant found
        /// for the client. The local record is written only if the gateway echoes back both the
        /// same order number and the same amount. Success is reported only when the gateway
        /// succeeded and the local write returned Result.Ok.
        /// </summary>
        public async Task<ApplePaymentResponse> RegisterApplePayment(ApplePaymentRequestModel applePaymentRequestModel)
        {
            CommonResponse<EpaymentClient> findClientMerchantResult = await _acquiringRepository.FetchPaymentClient(
                applePaymentRequestModel.IdClient, EnumKeys.MERCHANT, 17);

            if (findClientMerchantResult.Status != Result.Ok)
            {
                return new ErrorApplePaymentResponse(ApplePaymentErrorCode.ClientIsNotFound, findClientMerchantResult.Message, findClientMerchantResult.Message);
            }

            // Maps the request onto a PaymentOrder with Mapster. The amount is divided next
            // because the request amount is in hundredths, so 12345 becomes 123.45.
            PaymentOrder order = applePaymentRequestModel.Adapt<PaymentOrder>();

            order.Amount /= 100.0m; //Так как в запросе сумма апл пэй указывается в копейках 
            OrderOperationResponse orderOperationResult = await _acquiringRepository.RegisterPaymentOrder(order); 
            var registrationResult = orderOperationResult?.RegisterRenrilixResult;
            var paymentClient = findClientMerchantResult.Data;

            if (registrationResult.Status)
            {
                var applePaymentRequest = applePaymentRequestModel.Adapt<ApplePaymentRequest>();
                applePaymentRequest.Merchant = paymentClient.Merchant;
                // The local balance id serves as the gateway order number, which is what the echo
                // check below compares against.
                applePaymentRequest.OrderNumber = registrationResult.PaymentBalanceId.ToString();
                applePaymentRequest.Language = "RU";

                var response = await this._applePaymentService.RegisterApplePayment(applePaymentRequest);

                // The amount comparison uses the divided value, so a request of 12345 only matches
                // a gateway amount of 123.45. A mismatch skips the local update and is logged as
                // an error.
                if (response?.OrderStatus != null && response.OrderStatus.OrderNumber == registrationResult.PaymentBalanceId
                         && order.Amount == response.OrderStatus.Amount)
                {
                    // A missing or non-numeric expiration leaves expirationDate at 0 rather than
                    // failing.
                    int.TryParse(response.OrderStatus.CardAuthInfo.Expiration, out int expirationDate);

                    CommonResponse<bool> paymentResult = await _acquiringRepository.ProcessPaymentInRenrilixDb(
                        registrationResult.PaymentBalanceId,
                        response.Success && response.OrderStatus.OrderStatus == OrderStatuses.succes,
                        response.OrderStatus.CardAuthInfo.CardholderName,
                        expirationDate,
                        response.OrderStatus.CardAuthInfo.Pan,
                        orderId: response.Data.OrderId);

                    response.Success = paymentResult.Status == Result.Ok && response.Success;
                    // The gateway error text has its "[amount]" placeholder replaced and a period
                    // appended. When there is no error text, Message is null.
                    response.Message = !string.IsNullOrWhiteSpace(response.Error?.Message) ? response.Error?.Message?.Replace("[amount]", "сумма") + "." : null;
                    _logger.Info($"applepay_amount_adk_{order.Amount}__amount_sber_{response?.OrderStatus?.Amount}");
                }
                else
                {
                    // A null gateway answer is replaced by an empty response so the caller always
                    // gets Success false instead of null.
                    if (response == null)
                    {
                        response = new ApplePaymentResponse();
                    }

                    response.Success = false;
                    response.Message = !string.IsNullOrWhiteSpace(response.Error?.Message) ? response.Error?.Message?.Replace("[amount]", "сумма") + "." : null;
                    _logger.Error($"applepay_amount_adk_{order.Amount}__amount_sber_{response?.OrderStatus?.Amount}");
                }

                return response;
            }

            return new ApplePaymentResponse() { Success = false };
        }

        #endregion

        #region [- WebPay -]

        /// <summary>
        /// Handles a payment notification for a local order. The order is updated only for method
        /// "cc" when it is not already in the succes or complete state, so repeated notifications
        /// for a finished order change nothing. A missing order returns a FailResult.
        /// </summary>
        public async Task<CommonResponse<bool>> NotifyWebPayOrder(Models.WebPay.NotifyRequestModel notifyRequest)
        {
            var result = await _acquiringRepository.GetOrderById(notifyRequest.site_order_id);

            if (result != null)
            {
                // A non-numeric payment_type skips processing and falls through to the true
                // response at the end.
                if (int.TryParse(notifyRequest.payment_type, out int pymTypeInt))
                {
                    WebPayPaymentType pymType = (WebPayPaymentType)pymTypeInt;

                    if (result.Data.IdEpaymentState != OrderStatuses.succes && result.Data.IdEpaymentState != OrderStatuses.complete &&
notifyRequest.payment_method == "cc")
                    {
                        CommonResponse<bool> processResult = null;

                        // Visa, MasterCard and AmericanExpress mark the order paid. NotConvert,
                        // Fail and CancelPayment mark it failed. Any other type leaves
                        // processResult null, and that null is what gets returned.
                        if (pymType == WebPayPaymentType.Visa || pymType == WebPayPaymentType.MasterCard || pymType == WebPayPaymentType.AmericanExpress)
                        {
                            processResult = await _acquiringRepository.ProcessPaymentInRenrilixDb(notifyRequest.site_order_id, true);
                        }
                        else if (pymType == WebPayPaymentType.NotConvert || pymType == WebPayPaymentType.Fail || pymType == WebPayPaymentType.CancelPayment)
                        {
                            processResult = await _acquiringRepository.ProcessPaymentInRenrilixDb(notifyRequest.site_order_id, false);
                        }

                        return processResult;
                    }
                }
            }
            else
            {
                return new CommonResponse<bool>(false, "Order Not Found", Result.FailResult);
            }

            // Reached when the type does not parse, the order is already finished, or the method
            // is not "cc". Each of these cases is acknowledged as true without changing the order.
            return new CommonResponse<bool>(true);
        }

        #endregion
    }
}
