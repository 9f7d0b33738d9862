/*
 * Exposes a Web API controller that registers payment orders, reports their state, takes web-pay
 * completion notices and issues refunds. Registration and state queries go to the injected
 * coordinator. Web-pay registration adds redirect URLs and a SHA1 signature built from settings.
 * Refund splits the posted items by payment system id and runs three passes in order (YaMoney,
 * Qiwi, Avangard); each pass reads balances, calls an external refund API and records the return.
 * The first two passes collect error text and end the request if any built up, while the third
 * returns on its first failure. Every refund outcome, exceptions included, is sent as an HTTP 200
 * body carrying a status flag.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using System.Web;
using System.Web.Configuration;
using System.Web.Hosting;
using System.Web.Http;
using System.Web.Http.Description;
using Renrilix.Models.YaMoney;
using Renrilix.Partners.Api.Attributes;
using Renrilix.Partners.Api.Common.Helpers;
using Renrilix.Partners.Api.Common.Secure;
using Renrilix.Partners.Api.Coordinators.Abstract;
using Renrilix.Partners.Api.Models.Payment;
using Renrilix.Partners.Api.Models.WebPay;
using Renrilix.Partners.Config.Abstract;
using Renrilix.Partners.Config.Concrete;
using Renrilix.Partners.Domain.Partners.Epayment;
using Renrilix.Partners.Domain.Partners.WebPay;
using Renrilix.Partners.Models;
using Renrilix.Partners.Qiwi;
using Renrilix.Partners.Qiwi.Entities;
using Renrilix.Partners.Refund;
using Renrilix.Partners.SberbankPayment.Responses;
using Renrilix.Partners.WebPay;
using Renrilix.Qiwi.Abstract;
using Renrilix.Qiwi.RenrilixProcessing;
using Renrilix.Qiwi.Entities;
using Renrilix.Repositories.Balance;
using Renrilix.Repositories.YaMoney;
using RenrilixServices.Paiment.DomainModel;
using RenrilixServices.Paiment.DomainModel.Models;
using Infrastructure.Log4Net;
using Microsoft.IdentityModel.Tokens;
using System.Web.Http.Cors;

namespace Renrilix.Partners.Api.Controllers
{
    /// <summary>
    /// CORS is opened to any origin, any header and any method for every action of this controller.
    /// </summary>
    [EnableCors("*", "*", "*")]
    public class PaymentController : ApiBaseController
    {
        #region Fields

        private readonly ICoordinator _coordinator;
        private readonly WebPaySettings _webPaySettings;
        private readonly IPaymentServiceSettings _paymentServiceSettings;
        private readonly ILogService _logger;
        /// <summary>
        /// Path of the OpenSSL executable, read from app settings when the controller is built; the
        /// YaMoney refund request passes it to RequestMaker.MakePost.
        /// </summary>
        private readonly string _openSslExe = WebConfigurationManager.AppSettings["openssl.exe"];

        private readonly Renrilix.Models.YaMoney.IYandexMoneyService _yandexMoneyService;
        private readonly Renrilix.Repositories.Balance.IBalanceRepository _balance;

        private readonly Renrilix.Qiwi.RenrilixProcessing.IBalanceService _balanceService;

        private readonly Renrilix.Qiwi.Abstract.IQiwiService _qiwiService;

        /// <summary>
        /// Base folder from app settings; the YaMoney refund appends "yamoney" to it when calling
        /// MakePost.
        /// </summary>
        private readonly string _renrilixContentRepository = WebConfigurationManager.AppSettings["RenrilixContentRepository"];

        /// <summary>
        /// Built in the constructor rather than injected; the Avangard refund pass uses it for
        /// order-state and refund calls.
        /// </summary>
        private readonly
            global::RenrilixServices.Paiment.DomainModel.RenrilixPaymentServices.IRenrilixPaymentService
            _renrilixPaymentService;
        #endregion Fields

        #region Constructors

        public PaymentController(ICoordinator coordinator, IPaymentServiceSettings paymentServiceSettings,
            WebPaySettings webPaySettings, ILogService logger, Renrilix.Qiwi.RenrilixProcessing.IBalanceService balanceService, IBalanceRepository balanceRepository,
            Renrilix.Models.YaMoney.IYandexMoneyService yandexMoneyService, Renrilix.Qiwi.Abstract.IQiwiService qiwiService)
        {
            _coordinator = coordinator;
            _webPaySettings = webPaySettings;
            _paymentServiceSettings = paymentServiceSettings;
            _logger = logger;
            _balanceService = balanceService;
            _balance = balanceRepository;
            _yandexMoneyService = yandexMoneyService;

            _qiwiService = qiwiService;

            // The payment service gets its six endpoint URLs from the injected settings, so a
            // settings object without them yields a service whose calls have no target.
            _renrilixPaymentService = new RenrilixServices.Paiment.DomainModel.RenrilixPaymentServices.RenrilixPaymentService(
                _paymentServiceSettings.RegisterDo,
                _paymentServiceSettings.RegisterPreAuthDo,
                _paymentServiceSettings.DepositDo,
                _paymentServiceSettings.ReverseDo,
                _paymentServiceSettings.RefundDo,
                _paymentServiceSettings.GetOrderStatusDo);
        }

        #endregion Constructors

        #region Public Methods and Operators

        /// <summary>
        ///     Регистрация заявки на оплату. ХАПИ (оплата из корзины)
        /// </summary>
        /// <param name="paymentOrder"></param>
        /// <returns></returns>
        [ApiAuthorization(Roles = "api")]
        [HttpPost]
        [Route("api/payment")]
        public async Task<RegisterOrderResult> RegisterOrder(PaymentOrder paymentOrder)
        {
            var site = Request.RequestUri.GetLeftPart(UriPartial.Authority).Replace("pay.", "www.");
            if (ModelState.IsValid)
            {
                return await _coordinator.RegisterOrder(paymentOrder, site);
            }

            // An invalid model never reaches the coordinator; the caller gets Status false with
            // the model-state errors joined into one message.
            return new RegisterOrderResult
            {
                Status = false,
                Message = ModelStateHelper.ModelStateToErrorMessage(ModelState)
            };
        }

        /// <summary>
        ///     Регистрация заявки на оплату (web-pay)
        /// </summary>
        /// <param name="webPayOrder"></param>
        /// <returns></returns>
        [ApiAuthorization(Roles = "api")]
        [HttpPost]
        [Route("api/web-pay/register")]
        public async Task<WebPaymentInfoModel> RegisterWebPaymentOrder(WebPaymentOrder webPayOrder)
        {
            if (ModelState.IsValid)
            {

                var host = Request.RequestUri.GetLeftPart(UriPartial.Authority);
                // The seed is the current UTC tick count as text. It is set on the order before
                // the coordinator call and is later repeated in both the signature source and the
                // returned model, so all three carry the same value.
                webPayOrder.Seed = DateTime.UtcNow.Ticks.ToString();

                // Relative return URLs are resolved against the page that sent the request;
                // without a Referer header the request URI itself is used.
                var referrer = Request.Headers.Referrer ?? Request.RequestUri;
                var refHost = referrer.Host;
                var refScheme = referrer.Scheme;
                // Ports 80 and 443 become null, so the interpolated URLs below get an empty port
                // segment for default ports and the explicit number for any other.
                var port = (referrer.Port == 80 || referrer.Port == 443)
                    ? default(int?)
                    : referrer.Port;

                var response = await _coordinator.WebPayRegisterOrder(webPayOrder);
                // A setting counts as absolute when it starts with "http", which also covers
                // "https"; anything else is treated as a path under the referrer's origin.
                Func<string, bool> isProtocolCorrect = (url) => url.StartsWith("http") || url.StartsWith("https");
                if (response.Status)
                {
                    // The test flag takes part in the signature as "1" or "0", and the same
                    // setting chooses between the test and live pay URLs below.
                    var testFlag = _webPaySettings.Test ? "1" : "0";

                    // The signature source joins, with no separators, the seed, billing id,
                    // balance id returned by the coordinator, test flag, currency id, order amount
                    // and secure key, in that order. Changing the order or formatting of any part
                    // changes the SHA1 result the payment page will check.
                    var signatureSource = $"{webPayOrder.Seed}{_webPaySettings.BillingId}{response.PaymentBalanceId}{testFlag}{_webPaySettings.CurrencyId}{webPayOrder.Amount}{_webPaySettings.SecureKey}";

                    // NotifyUrl is always built on this API's own authority, unlike the return
                    // URLs, which follow the referrer when they are relative.
                    var model = new WebPaymentInfoModel
                    {
                        Progress = Step.WebPayOrder,
                        CancelReturnUrl = !isProtocolCorrect(_webPaySettings.CancelReturnUrl) ? $"{refScheme}://{refHost}:{port}/{_webPaySettings.CancelReturnUrl}" : _webPaySettings.CancelReturnUrl,
                        NotifyUrl = $"{host}/{_webPaySettings.NotifyUrl}",
                        ReturnUrl = !isProtocolCorrect(_webPaySettings.ReturnUrl) ? $"{refScheme}://{refHost}:{port}/{_webPaySettings.ReturnUrl}" : _webPaySettings.ReturnUrl,
                        OrderNum = response.PaymentBalanceId,
                        Seed = webPayOrder.Seed,
                        Signature = Secure.ComputeSHA1Signature(signatureSource),
                        StoreId = _webPaySettings.BillingId,
                        Status = true,
                        PayUrl = _webPaySettings.Test ? _webPaySettings.WebPayTestUrl : _webPaySettings.WebPayUrl,
                        Version = _webPaySettings.Version,
                        Test = _webPaySettings.Test
                    };
                    // Only this branch returns Status true; a failed coordinator response passes
                    // its message through unchanged.
                    return model;
                }
                else
                    return new WebPaymentInfoModel
                    {
                        Status = false,
                        Message = response.Message
                    };
            }

            return new WebPaymentInfoModel
            {
                Status = false,
                Message = ModelStateHelper.ModelStateToErrorMessage(ModelState)
            };
        }

        /// <summary>
        ///     Проверяет статус платежа и регистрирует заказ в хапи
        /// </summary>
        /// <param name="paymentOrderId"></param>
        /// <returns></returns>
        [HttpPut]
        [Route("api/payment/{paymentOrderId:guid}")]
        public async Task<HttpResponseMessage> Complete(string paymentOrderId)
        {
            // The coordinator may return null. The condition below checks for null first, so a
            // null response gives a 417 body with a null message instead of throwing.
            var response = await _coordinator.CheckOrderState(paymentOrderId);

            // Success sends 200 with only the order state, which is null when Data is null. Any
            // other outcome sends 417 ExpectationFailed with OrderStatus set to 2 and the
            // coordinator's message.
            return response != null && response.Status == Result.Ok ? Request.CreateResponse(HttpStatusCode.OK, response.Data?.OrderState) : Request.CreateResponse(HttpStatusCode.ExpectationFailed, new OrderStateResponse {ErrorMessage = response?.Message, OrderStatus = 2 });
        }

        /// <summary>
        ///     Проверяет статус платежа (web-pay)
        /// </summary>
        /// <param name="webPayState"></param>
        /// <returns></returns>
        [HttpPut]
        [Route("api/web-pay/complete")]
        public async Task<WebPayOrderStateModel> Complete(WebPayState webPayState)
        {
            // The body is dereferenced with no null check, so a missing body throws a
            // NullReferenceException before the coordinator is called.
            return await _coordinator.RequestWebPayOrderState(webPayState.Tid);
        }
        /// <summary>
        ///     Данные о завершенном платеже
        /// </summary>
        /// <returns></returns>
        [AllowAnonymous]
        [HttpPost]
        [Route("api/webPay/notify")]
        public async Task<IHttpActionResult> Notify([FromBody] NotifyRequestModel notifyRequest)
        {
            // The site order id, transaction id and payment type are logged before validation, so
            // rejected notices also leave a log line.
            if (notifyRequest != null)
                _logger.Info($"{notifyRequest.site_order_id}:{notifyRequest.transaction_id}:{notifyRequest.payment_type}");
            else
                _logger.Info($"notify is null");

            // A null body, an invalid model or a failed MD5 check all end in Conflict (409); only
            // a valid, verified notice reaches the coordinator.
            if (notifyRequest != null && ModelState.IsValid)
            {
                // The secure key from settings is written onto the model before MD5Valid is read
                // below and before the model is logged.
                notifyRequest.key = _webPaySettings.SecureKey;

                // The full notice is logged with the key field replaced by asterisks, so the
                // secret never appears in the log even though it is on the model.
                var str =
                    $"[batch_timestamp:{notifyRequest.batch_timestamp},currency_id:{notifyRequest.currency_id}," +
                    $"\r\namount:{notifyRequest.amount}," +
                    $"\r\npayment_method:{notifyRequest.payment_method}," +
                    $"\r\norder_id:{notifyRequest.order_id}," +
                    $"\r\nsite_order_id:{notifyRequest.site_order_id}," +
                    $"\r\ntransaction_id:{notifyRequest.transaction_id}," +
                    $"\r\npayment_type:{notifyRequest.payment_type}," +
                    $"\r\nrrn:{notifyRequest.rrn}," +
                    "\r\nkey:***," +
                    $"\r\nwsb_signature:{notifyRequest.wsb_signature}," +
                    $"\r\nmd5valid:{notifyRequest.MD5Valid}]";
                _logger.Info(str);

                // The coordinator is only told about the notice when this check passes.
                if (notifyRequest.MD5Valid)
                {
                    var resp = await _coordinator.NotifyWebPayOrder(notifyRequest);
                    // Ok requires Data to be exactly true; false, null Data or a null response all
                    // give BadRequest, with "System error" when no message came back.
                    if (resp?.Data == true)
                        return Ok();
                    else
                        return BadRequest(resp?.Message ?? "System error");
                }
            }

            return Conflict();
        }

        /// <summary>
        /// Произвести возврат денег.
        /// </summary>
        /// <param name="items"></param>
        /// <returns></returns>
        [HttpPut]
        [Route("api/payment/refund")]
        [System.Web.Http.Authorize]
        public IHttpActionResult Refund(IList<SuperPaymentItem> items)
        {
            // This error holder is declared once for the whole request and passed by ref into each
            // YaMoney MakePost call.
            string makePostError = null;
            try
            {
                List<SuperPaymentItem> avangardItems = null;

                var yaMoney_errors = "";
                #region YaMoney
                // With exactly one item, whatever its payment system, the remaining balance is
                // checked first. For example, paid 1000, already returned 300 and requested 800
                // gives 700 < 800, so the warning is logged and the request stops before any
                // refund call.
                if (items != null && items.Count == 1)
                {
                    var one = items.First();
                    var balanceItem = _balanceService.GetBalanceById(one.IdEpaymentBalance);
                    if (
                        balanceItem.summa_rur - balanceItem.return_summa_rur <
                        one.ReturnSummaRur)
                    {
                        _logger.Warn(
                            $"Остаток на депозите {one.IdEpaymentBalance} = {balanceItem.summa_rur - balanceItem.return_summa_rur} меньше суммы возврата {one.ReturnSummaRur}");
                        return
                            Ok(
                                new RefundResponse
                                {
                                    Status = false,
                                    Message =
                                        $"Остаток на депозите {balanceItem.summa_rur - balanceItem.return_summa_rur} меньше суммы возврата {one.ReturnSummaRur}"
                                });
                    }
                }
                // The YaMoney pass takes only items with system id 9, a positive return amount and
                // ReturnPayment set; a null items list gives null and the pass is skipped.
                var yaMoney_items = items?.Where(it => it.IdEpaymentSystem == 9 && (it.ReturnSummaRur != null && it.ReturnSummaRur > 0) && it.ReturnPayment).ToList();

                if (yaMoney_items != null && yaMoney_items.Any())
                {
                    foreach (var item in yaMoney_items)
                    {
                        var yamoney_balance = _yandexMoneyService.GetYamoneyPaymentById(item.IdEpaymentBalance);
                        // Requested plus already returned must not exceed the amount paid, and
                        // card-type payments are excluded by a case-insensitive name match. For
                        // example, paid 1000 with 300 returned allows at most 700. When this check
                        // fails for any reason, the over-amount message at the end of the loop is
                        // appended.
                        if ((item.ReturnSummaRur + (yamoney_balance.return_summa_rur ?? 0)) <= yamoney_balance.summa_rur &&
                            item.ReturnSummaRur <= yamoney_balance.summa_rur &&
                            yamoney_balance.payment_type.ToLower() != PaymentType.bankCard.ToString().ToLower())
                        {
                            // A new refund is also refused while the previous one is under five
                            // minutes old. On refusal the generic creation error is appended and
                            // the next item is processed.
                            if ((yamoney_balance.return_summa_rur == null ||
                                 yamoney_balance.summa_rur >= yamoney_balance.return_summa_rur) &&
                                (yamoney_balance.return_payment_date_time == null ||
                                 DateTime.Now - yamoney_balance.return_payment_date_time.Value >
                                 TimeSpan.FromMinutes(5)))
                            {
                                // The test flag of the stored payment selects test or live mode
                                // for the request maker and also chooses the currency code below.
                                var requestMaker = new RequestMaker(_yandexMoneyService,
                                    yamoney_balance.is_test == true);
                                // A client order id of zero or less, or a payment with no invoice
                                // id, skips the item without adding any error text. The client
                                // order id is created before the invoice check.
                                var clientId = _balance.CreateClientOrderId(item.IdEpaymentBalance,
                                    item.ReturnSummaRur.Value);
                                if (clientId <= 0) continue;

                                if (!yamoney_balance.invoice_id.HasValue) continue;

                                var returnPaymentRequest = new YaReturnPaymentRequest
                                {
                                    clientOrderId = clientId,
                                    currency = yamoney_balance.is_test == true ? 10643 : 643,
                                    shopId = yamoney_balance.shop_id,
                                    cause = yamoney_balance.code ?? "Возврат",
                                    requestDT = DateTime.Now,
                                    amount = item.ReturnSummaRur.Value,
                                    invoiceId = yamoney_balance.invoice_id.Value
                                };

                                // The request is signed with the certificate and private key from
                                // App_Data using the configured OpenSSL executable. The in/out
                                // file names are built from the invoice id, and any failure text
                                // comes back through makePostError.
                                var returnPaymentResponse = requestMaker.MakePost(
                                    "returnPayment", returnPaymentRequest,
                                    HostingEnvironment.MapPath("~/App_Data/yandex/renrilix.cer"),
                                    _openSslExe,
                                    HostingEnvironment.MapPath("~/App_Data/yandex/private.key"),
                                    yamoney_balance.invoice_id + "in.txt",
                                    yamoney_balance.invoice_id + "out.txt",
                                    "user1",
                                    _renrilixContentRepository + "yamoney",
                                    ref makePostError);

                                // Any MakePost error text ends this item and is added to the
                                // pass's errors.
                                if (!string.IsNullOrWhiteSpace(makePostError))
                                {
                                    yaMoney_errors += makePostError;
                                    continue;
                                }

                                // The reply must echo the client order id that was sent; a null
                                // reply also fails this check through the null-conditional access.
                                if (returnPaymentResponse?.clientOrderId !=
                                    returnPaymentRequest.clientOrderId)
                                {
                                    yaMoney_errors += $"Нет ответа на заявку на возврат платежа={yamoney_balance.invoice_id}";
                                    continue;
                                }

                                // A non-zero status is accepted only when the tech message equals
                                // the literal compared below (ignoring case), the status is 3 and
                                // no earlier return amount is stored. Other non-zero statuses with
                                // that message skip the item silently, and other messages are
                                // recorded as rejections.
                                if (returnPaymentResponse.status != 0)
                                {
                                    if (returnPaymentResponse.techMessage?.ToLower() != "платеж возвращен ранее")
                                    {
                                        yaMoney_errors += $"Возврат платежа={yamoney_balance.invoice_id} отклонен: {returnPaymentResponse.techMessage}";
                                        continue;
                                    }
                                    if (returnPaymentResponse.status != 3)
                                        continue;
                                    if (yamoney_balance.return_summa_rur != null && yamoney_balance.return_summa_rur != 0)
                                        continue;
                                }

                                // The reply's client order id, XML and processed time and the
                                // refunded amount are written onto the loaded record before it is
                                // handed to ReturnPayment.
                                yamoney_balance.clientOrderId = returnPaymentResponse.clientOrderId;
                                yamoney_balance.returnPaymentResponse =
                                    returnPaymentResponse.xml;
                                yamoney_balance.payment_date_time = returnPaymentResponse.processedDT;
                                yamoney_balance.summa_rur = item.ReturnSummaRur.Value;
                                yamoney_balance.returnPaymentResponse = returnPaymentResponse.xml;
                                var returnSuccess = _balance.ReturnPayment(yamoney_balance);

                                // Any result other than Success is recorded as an error. Records
                                // already saved for earlier items in the loop stay as they are.
                                if (YaMoneyReturnPaymentDBResult.Success != returnSuccess)
                                    yaMoney_errors += $"Ошибка возврата платежа={yamoney_balance.invoice_id}";
                                continue;
                            }

                            yaMoney_errors += "Ошибка при создании заявки на возврат";
                            continue;
                        }
                        yaMoney_errors += "Нельзя вернуть сумму, превышающую сумму платежа";
                    }

                    // Any YaMoney error ends the whole request here with an anonymous object, not
                    // a RefundResponse, so the Qiwi and Avangard items of the same request are not
                    // processed.
                    if (!string.IsNullOrWhiteSpace(yaMoney_errors))
                        return Ok(new { status = false, строка = yaMoney_errors });
                }
                #endregion
                #region Qiwi
                var qiwi_errors = "";
                // The Qiwi pass takes items with system id 11, a positive amount and ReturnPayment
                // set, by the same rule as the pass above.
                var qiwi_items = items?.Where(it => it.IdEpaymentSystem == 11 && it.ReturnSummaRur != null && it.ReturnSummaRur > 0 && it.ReturnPayment).ToList();
                if (qiwi_items != null && qiwi_items.Any())
                {
                    foreach (var item in qiwi_items)
                    {
                        var balance = _balanceService.GetBalanceById(item.IdEpaymentBalance);

                        // The ifs below have no else branches, so an SMS payment or a refund
                        // within five minutes of the last one falls through to the over-amount
                        // message at the end of the loop, the same as an amount that is too large.
                        if (item.ReturnSummaRur + (balance.return_summa_rur ?? 0) <= balance.summa_rur)
                        {
                            if (balance.payment_type != PaySourceEnum.SMS.ToString())
                            {
                                if (balance.return_payment_date_time == null ||
                                    DateTime.Now - balance.return_payment_date_time.Value >
                                    TimeSpan.FromMinutes(5))
                                {
                                    if (balance.return_summa_rur == null ||
                                        balance.summa_rur >= balance.return_summa_rur)
                                    {
                                        // As in the YaMoney pass, a client order id of zero or
                                        // less skips the item with no error text.
                                        var clientOrderId = _balance.CreateClientOrderId(item.IdEpaymentBalance,
                                            item.ReturnSummaRur.Value);
                                        if (clientOrderId <= 0) continue;
                                        var client = balance.epayment_client;

                                        // The shop id is stored as text and parsed here; a
                                        // non-numeric value throws, and the outer catch turns it
                                        // into a Status false response with the exception message.
                                        var refundanswer = _qiwiService.RefundForBill(
                                            int.Parse(client.shop_id), balance.ID_statement, clientOrderId,
                                            item.ReturnSummaRur.Value,
                                            client.API_ID, client.API_password);
                                        // A positive refund error code is turned into text through
                                        // the Constants.statuses lookup.
                                        if (refundanswer.response.refund.error > 0)
                                        {
                                            qiwi_errors += Constants.statuses[refundanswer.response.refund.error.Value];
                                            continue;
                                        }
                                        // A result code other than Success with no refund error
                                        // skips the item silently, so nothing is recorded and no
                                        // message is added.
                                        if (refundanswer.response.result_code != (int) ResultCode.Success)
                                            continue;

                                        // The local return is recorded only after the remote
                                        // refund succeeded; a false result adds an error naming
                                        // the balance id.
                                        if (!_balanceService.ReturnQiwiPayment(
                                                item.IdEpaymentBalance, clientOrderId, item.ReturnSummaRur.Value))
                                            qiwi_errors += $"Ошибка возврата платежа={item.IdEpaymentBalance}";
                                        continue;
                                    }

                                    qiwi_errors += "Ошибка при создании заявки на возврат";
                                    continue;
                                }
                            }
                        }
                        qiwi_errors += "Попытка возврата неудачна-нельзя вернуть сумму, превышающую сумму платежа";
                    }

                    // Qiwi errors end the request with a RefundResponse; any Avangard items in the
                    // same request are then left unprocessed.
                    if (!string.IsNullOrWhiteSpace(qiwi_errors))
                        return Ok(new RefundResponse { Status = false, Message = qiwi_errors });
                }
                #endregion

                #region Avangard
                // The last pass handles system ids 5 and 17. Unlike the earlier passes, it returns
                // on the first problem instead of collecting errors.
                avangardItems =
                    items?.Where(
                            it =>
                                (it.IdEpaymentSystem == 5 || it.IdEpaymentSystem == 17) && it.ReturnSummaRur != null && it.ReturnSummaRur > 0 &&
                                it.ReturnPayment)
                        .ToList();
                if (avangardItems != null && avangardItems.Any())
                {
                    foreach (var item in avangardItems)
                    {
                        var balanceItem = _balanceService.GetBalanceById(item.IdEpaymentBalance);
                        // This check compares against the full paid amount; earlier returns are
                        // not subtracted here, and the deposit checks further down cover that.
                        if (balanceItem.summa_rur - item.ReturnSummaRur < 0)
                            return
                                Ok(
                                    new RefundResponse
                                    {
                                        Status = false,
                                        Message =
                                            $"Остаток на депозите {balanceItem.summa_rur} меньше суммы возврата {item.ReturnSummaRur}"
                                    });

                        var client = balanceItem.epayment_client;
                        // For system 17, the login and password of the client loaded with the
                        // balance are replaced by those of a separate client record before being
                        // used below.
                        if (item.IdEpaymentSystem == 17)
                        {
                            var sberClient = _balance.GetSberEpaymentClient(client.id_clients);
                            client.login = sberClient.login;
                            client.pass = sberClient.pass;
                        }
                        // Refund endpoint data is loaded per item by system id; its http value,
                        // when present, overrides the order's own service URL for the refund call.
                        var refundData = _balance.LoadDataAboutEpaymentSystem(item.IdEpaymentSystem);

                        if (balanceItem.epayment_client.id_epayment_system == 5
                            || balanceItem.epayment_client.id_epayment_system == 17)
                        {
                            if (!string.IsNullOrWhiteSpace(client.login))
                            {
                                // A refund under five minutes after the previous one is skipped
                                // with no message, and the request can still end with Status true.
                                if (
                                    !(balanceItem.return_payment_date_time == null
                                      ||
                                      DateTime.Now - balanceItem.return_payment_date_time.Value >
                                      TimeSpan.FromMinutes(5)))
                                    continue;

                                if (item.ReturnSummaRur != null)
                                {
                                    // The amount is sent in hundredths and rounded up: 12.34
                                    // becomes 1234, and 0.015 becomes 1.5, which rounds up to 2.
                                    // The order id is lowercased here and is used for both lookups
                                    // below.
                                    var requestRefundOrderModel = new RequestRefundOrderModel
                                    {
                                        amount = (long) Math.Ceiling(item.ReturnSummaRur.Value*100),
                                        currency = Currency.RUB.ToString(),
                                        language = EnumKeys.defaultlang,
                                        orderId = balanceItem.order_id?.ToLower(),
                                        password = client.pass,
                                        userName = client.login
                                    };

                                    // The stored order must cover the requested amount before the
                                    // gateway is asked for its state.
                                    var infoOrder =
                                        _balance.GetOrderIDByOrderNumber(requestRefundOrderModel.orderId);
                                    if (infoOrder.Amount < item.ReturnSummaRur)
                                        return
                                            Ok(
                                                new RefundResponse
                                                {
                                                    Status = false,
                                                    Message =
                                                        $"Остаток на депозите {infoOrder.Amount} меньше суммы возврата {item.ReturnSummaRur}"
                                                });
                                    // The state request uses the credentials stored with the
                                    // order; for system 17 a missing stored password is replaced
                                    // by the client password.
                                    var requestState = new RequestStateOrderModel
                                    {
                                        amount = infoOrder.Amount,
                                        currency = Currency.RUB,
                                        language = EnumKeys.defaultlang,
                                        orderId = infoOrder.OrderID,
                                        password = infoOrder.Password,
                                        userName = infoOrder.UserName
                                    };
                                    if (string.IsNullOrEmpty(requestState.password) && item.IdEpaymentSystem == 17)
                                    {
                                        requestState.password = client.pass;
                                    }
                                    var stateResponse = _renrilixPaymentService.RequestStateOrder(requestState,
                                        infoOrder.ServiceUrl);
                                    // The deposit amount reported by the gateway is compared only
                                    // when present; a missing state or amount lets the refund go
                                    // ahead.
                                    if (stateResponse?.OrderState?.depositAmount != null && stateResponse?.OrderState?.depositAmount < item.ReturnSummaRur)
                                        return
                                            Ok(
                                                new RefundResponse
                                                {
                                                    Status = false,
                                                    Message =
                                                        $"Остаток на депозите {stateResponse?.OrderState?.depositAmount} меньше суммы возврата {item.ReturnSummaRur}"
                                                });

                                    // Success requires both error code "0" and the success text
                                    // compared ignoring case; any other reply, or null, ends the
                                    // request with the gateway message.
                                    var returnResponse = _renrilixPaymentService.RefundOrder(
                                        requestRefundOrderModel, refundData.http ?? infoOrder.ServiceUrl);
                                    if (returnResponse != null
                                        && (returnResponse.errorCode == "0"
                                            &&
                                            string.Equals(returnResponse.errorMessage, "Успешно",
                                                StringComparison.OrdinalIgnoreCase)))
                                    {
                                        // A client order id of zero or less after a successful
                                        // gateway refund leaves no local record and moves on to
                                        // the next item.
                                        var clientId = _balance.CreateClientOrderId(item.IdEpaymentBalance,
                                            item.ReturnSummaRur.Value);
                                        if (clientId > 0)
                                        {
                                            try
                                            {
                                                var infoAfterSuccessReturn =
                                                    _balance.GetOrderIDByOrderNumber(
                                                        requestRefundOrderModel.orderId);
                                                var afterRequestState = new RequestStateOrderModel
                                                {
                                                    amount = infoAfterSuccessReturn.Amount,
                                                    currency = Currency.RUB,
                                                    language = EnumKeys.defaultlang,
                                                    orderId = infoAfterSuccessReturn.OrderID?.ToLower(),
                                                    password = infoAfterSuccessReturn.Password ?? client.pass,
                                                    userName = infoAfterSuccessReturn.UserName
                                                };

                                                // The return is recorded through the balance service
                                                // only when the earlier state query produced an
                                                // order state. An exception inside this block ends
                                                // the request with its message.
                                                if (stateResponse?.OrderState != null)
                                                    _balanceService.ReturnQiwiPayment(balanceItem.id_epayment_balance,
                                                        clientId, item.ReturnSummaRur.Value);
                                            }
                                            catch (Exception ex)
                                            {
                                                return
                                                    Ok(
                                                        new RefundResponse
                                                        {
                                                            Status = false,
                                                            Message = ex.Message
                                                        });
                                            }
                                        }
                                    }
                                    else
                                        return Ok(new RefundResponse { Status = false, Message = returnResponse?.errorMessage });
                                }
                            }
                        }
                    }
                }
                #endregion

                // Reached when no pass returned early; items skipped silently along the way still
                // give Status true.
                return Ok(new RefundResponse { Status = true });
            }
            catch (Exception ex)
            {
                // Any uncaught exception, such as a missing balance record, is reported as Status
                // false with its message in an HTTP 200 response.
                return Ok(new RefundResponse {Status = false, Message = ex.Message});
            }
        }
        #endregion Public Methods and Operators
    }
}
