// Stand-in for the outside payment systems, for tries and tests on one machine: the card acquiring
// gateway (with Apple Pay), WebPay, QIWI's bill API, Yandex.Money's returnPayment and Alfa-Bank's two
// SOAP services. Listens on 127.0.0.1:8090 (or the first argument), keeps everything in memory and
// answers from what it was sent. Orders and bills stay unpaid until the customer pays: a GET of the
// pay URL handed out (or /yamoney/pay for a Yandex.Money invoice) marks them paid.
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Globalization;
using System.Net;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Web;
using System.Xml.Linq;

// Each incoming request runs on its own pool task. Handle reads the body, takes form fields from
// the query for GET requests and from the body otherwise, and matches the method and path segments
// to one handler. An exception becomes a 400 carrying its message, and an unmatched route gets a
// 404. Per-order and per-bill locks, plus a lock on yandexPaid, guard amount changes. A
// self-signed key made with openssl at construction signs returnPayment answers, so openssl must
// be on the PATH.
var prefix = args.Length > 0 ? args[0] : "http://127.0.0.1:8090/";
var gateways = new Gateways(prefix);
var listener = new HttpListener();
listener.Prefixes.Add(prefix);
listener.Start();
Console.WriteLine($"gateways stand-in on {prefix}");
while (true)
{
    var context = await listener.GetContextAsync();
    _ = Task.Run(() => gateways.Handle(context));
}

class Order
{
    public string Id, Merchant, Number, ReturnUrl, Pan = "411111**1111", Holder = "CARD HOLDER", Expiration = "203012";
    public long Amount, Deposited, Refunded;
    public int Status;
}

class Bill
{
    public string Id, Shop, User, Comment, Ccy, Lifetime;
    public decimal Amount, Refunded;
    public string Status = "waiting";
}

class Gateways(string prefix)
{
    static readonly CultureInfo Inv = CultureInfo.InvariantCulture;
    // the accounts these systems know: acquiring merchants, QIWI shops (shop -> api id:password), Alfa-Click customers
    readonly Dictionary<string, string> merchants = new() { ["partner1-api"] = "partner1-pass", ["partner1-sber"] = "sber1-pass", ["partner2-api"] = "partner2-pass" };
    readonly Dictionary<string, string> qiwiShops = new() { ["424242"] = "qiwi-api-1:qiwi-pass-1" };
    readonly HashSet<string> alfaCustomers = new() { "alfa-client-1", "alfa-client-2" };
    readonly ConcurrentDictionary<string, Order> orders = new();
    readonly ConcurrentDictionary<string, Bill> bills = new();
    readonly ConcurrentDictionary<long, (int orderNum, long total)> transactions = new();
    readonly ConcurrentDictionary<long, decimal> yandexPaid = new(), yandexReturned = new();
    long nextTransaction = 700000, nextInvoice = 5000;
    readonly string keyDir = MakeKey();

    public async Task Handle(HttpListenerContext context)
    {
        var request = context.Request;
        var path = request.Url.AbsolutePath.TrimEnd('/');
        var body = await new StreamReader(request.InputStream, Encoding.UTF8).ReadToEndAsync();
        var form = HttpUtility.ParseQueryString(request.HttpMethod == "GET" ? request.Url.Query : body);
        var query = HttpUtility.ParseQueryString(request.Url.Query);
        var parts = path.Split('/', StringSplitOptions.RemoveEmptyEntries);
        (int code, string type, string text) answer;
        try
        {
            answer = (request.HttpMethod, parts) switch
            {
                ("POST", [.., "rest", "register.do"]) => Json(Register(form)),
                ("POST", [.., "rest", "getOrderStatusExtended.do"]) => Json(OrderStatus(form)),
                ("POST", [.., "rest", "refund.do"]) => Json(Refund(form)),
                ("POST", [.., "applepay", "payment.do"]) => Json(ApplePay(JsonNode.Parse(body))),
                ("GET", ["payment", "merchants", "pay"]) => Pay(query["mdOrder"], query),
                ("GET", ["webpay"]) => Json(WebPayPay(query)),
                ("GET", ["webpay", "transaction", var tid]) => WebPayTransaction(long.Parse(tid)),
                ("PUT", ["qiwi", "api", "v2", "prv", var shop, "bills", var bill]) => QiwiAuth(request, shop) ?? Json(PutBill(shop, bill, form)),
                ("GET", ["qiwi", "api", "v2", "prv", var shop, "bills", var bill]) => QiwiAuth(request, shop) ?? Json(BillAnswer(shop, bill)),
                ("PUT", ["qiwi", "api", "v2", "prv", var shop, "bills", var bill, "refund", var id]) => QiwiAuth(request, shop) ?? Json(QiwiRefund(shop, bill, id, form)),
                ("GET", ["qiwi", "order", "external", "main.action"]) => PayBill(query["shop"], query["transaction"]),
                ("GET", ["yamoney", "pay"]) => YandexPay(long.Parse(query["invoiceId"]), decimal.Parse(query["amount"], Inv)),
                ("POST", [.., "api", "returnPayment"]) => (200, "application/pkcs7-mime", ReturnPayment(body)),
                ("POST", ["alfa", "WSCustomerAlfaClick"]) => AlfaCheck(XDocument.Parse(body)),
                ("POST", ["alfa", "WSInvoiceCreate"]) => AlfaInvoice(XDocument.Parse(body)),
                _ => (404, "text/plain", "not found")
            };
        }
        catch (Exception ex)
        {
            answer = (400, "text/plain", ex.Message);
        }
        var bytes = Encoding.UTF8.GetBytes(answer.text);
        context.Response.StatusCode = answer.code;
        context.Response.ContentType = answer.type + "; charset=utf-8";
        context.Response.ContentLength64 = bytes.Length;
        await context.Response.OutputStream.WriteAsync(bytes);
        context.Response.Close();
    }

    static (int, string, string) Json(object value) => (200, "application/json", JsonSerializer.Serialize(value));

    static object Error(string code, string message) => new { errorCode = code, errorMessage = message };

    // ---- card acquiring gateway (amounts in kopecks) ----
    bool Authorized(string user, string password) => user != null && merchants.TryGetValue(user, out var p) && p == password;

    object Register(System.Collections.Specialized.NameValueCollection form)
    {
        if (!Authorized(form["userName"], form["password"]))
            return Error("5", "Доступ запрещён");
        if (!long.TryParse(form["amount"], out var amount) || amount <= 0)
            return Error("4", "Неверная сумма");
        if (string.IsNullOrEmpty(form["orderNumber"]))
            return Error("4", "Номер заказа не указан");
        if (orders.Values.Any(o => o.Merchant == form["userName"] && o.Number == form["orderNumber"]))
            return Error("1", "Заказ с таким номером уже обработан");
        var order = new Order { Id = Guid.NewGuid().ToString(), Merchant = form["userName"], Number = form["orderNumber"], Amount = amount, ReturnUrl = form["returnUrl"] };
        orders[order.Id] = order;
        return new { orderId = order.Id, formUrl = $"{prefix}payment/merchants/pay?mdOrder={order.Id}" };
    }

    (int, string, string) Pay(string id, System.Collections.Specialized.NameValueCollection query)
    {
        if (id == null || !orders.TryGetValue(id, out var order))
            return (404, "text/plain", "Заказ не найден");
        lock (order)
        {
            if (order.Status == 0)
            {
                order.Status = 2;
                order.Deposited = order.Amount;
                order.Pan = query["pan"] ?? order.Pan;
                order.Holder = query["cardholder"] ?? order.Holder;
            }
        }
        return (200, "text/plain", $"Заказ {order.Number} оплачен");
    }

    Order FindOrder(System.Collections.Specialized.NameValueCollection form, out object error)
    {
        error = null;
        if (!Authorized(form["userName"], form["password"]))
            error = Error("5", "Доступ запрещён");
        else if (form["orderId"] == null || !orders.TryGetValue(form["orderId"].ToLowerInvariant(), out var order) || order.Merchant != form["userName"])
            error = Error("6", "Заказ не найден");
        else
            return order;
        return null;
    }

    object OrderStatus(System.Collections.Specialized.NameValueCollection form)
    {
        var order = FindOrder(form, out var error);
        if (order == null)
            return error;
        return new
        {
            errorCode = "0",
            errorMessage = "Успешно",
            orderNumber = order.Number,
            orderStatus = order.Status,
            orderStatusDescription = order.Status == 2 ? "Проведена полная авторизация суммы заказа" : "Заказ зарегистрирован, но не оплачен",
            amount = order.Amount,
            depositAmount = order.Deposited - order.Refunded,
            cardAuthInfo = order.Status == 2 ? new { pan = order.Pan, expiration = order.Expiration, cardholderName = order.Holder } : null
        };
    }

    object Refund(System.Collections.Specialized.NameValueCollection form)
    {
        var order = FindOrder(form, out var error);
        if (order == null)
            return error;
        if (!long.TryParse(form["amount"], out var amount) || amount <= 0)
            return Error("4", "Неверная сумма");
        lock (order)
        {
            if (order.Status != 2)
                return Error("7", "Заказ не оплачен");
            if (amount > order.Deposited - order.Refunded)
                return Error("7", "Сумма возврата превышает сумму списания");
            order.Refunded += amount;
        }
        return Error("0", "Успешно");
    }

    object ApplePay(JsonNode request)
    {
        var merchant = (string)request["merchant"];
        if (merchant == null || !merchants.ContainsKey(merchant))
            return new { success = false, error = new { code = 5, message = "Мерчант не найден" } };
        JsonNode token;
        try
        {
            token = JsonNode.Parse(Convert.FromBase64String((string)request["paymentToken"] ?? ""));
        }
        catch (Exception)
        {
            token = null;
        }
        var amount = token?["amount"]?.GetValue<long>() ?? 0;
        if (amount <= 0)
            return new { success = false, error = new { code = 5, message = "Платежный токен не прочитан: [amount] не указана" } };
        var order = new Order
        {
            Id = Guid.NewGuid().ToString(), Merchant = merchant, Number = (string)request["orderNumber"], Amount = amount, Deposited = amount, Status = 2,
            Holder = (string)token["cardholderName"] ?? "APPLE PAY", Pan = (string)token["pan"] ?? "520000**0007"
        };
        orders[order.Id] = order;
        return new
        {
            success = true,
            data = new { orderId = order.Id },
            orderStatus = new
            {
                orderNumber = int.TryParse(order.Number, out var n) ? n : 0, orderStatus = order.Status, amount,
                cardAuthInfo = new { expiration = order.Expiration, cardholderName = order.Holder, pan = order.Pan }
            }
        };
    }

    // ---- WebPay ----
    object WebPayPay(System.Collections.Specialized.NameValueCollection query)
    {
        var orderNum = int.Parse(query["wsb_order_num"]);
        var tid = Interlocked.Increment(ref nextTransaction);
        transactions[tid] = (orderNum, long.TryParse(query["wsb_total"], out var total) ? total : 0);
        return new { transaction_id = tid, wsb_order_num = orderNum };
    }

    (int, string, string) WebPayTransaction(long tid) =>
        transactions.TryGetValue(tid, out var t)
            ? Json(new { orderNum = t.orderNum, transactionId = tid, success = true, status = "Completed" })
            : (404, "application/json", JsonSerializer.Serialize(new { error = "transaction not found" }));

    // ---- QIWI bills (amounts in roubles) ----
    (int, string, string)? QiwiAuth(HttpListenerRequest request, string shop)
    {
        var header = request.Headers["Authorization"];
        var given = header != null && header.StartsWith("Basic ") ? Encoding.UTF8.GetString(Convert.FromBase64String(header[6..])) : null;
        return qiwiShops.TryGetValue(shop, out var expected) && expected == given ? null : (401, "application/json", JsonSerializer.Serialize(new { response = new { result_code = 150 } }));
    }

    static object BillJson(Bill bill) => new
    {
        result_code = 0,
        bill = new { bill_id = bill.Id, amount = bill.Amount.ToString("0.00", Inv), ccy = bill.Ccy, status = bill.Status, error = 0, user = bill.User, comment = bill.Comment, lifetime = bill.Lifetime }
    };

    object PutBill(string shop, string id, System.Collections.Specialized.NameValueCollection form)
    {
        if (!decimal.TryParse(form["amount"], NumberStyles.Number, Inv, out var amount) || amount < 0.01m)
            return new { response = new { result_code = 241 } };
        if (string.IsNullOrEmpty(form["user"]) || !form["user"].StartsWith("tel:"))
            return new { response = new { result_code = 5 } };
        var bill = new Bill { Id = id, Shop = shop, Amount = amount, User = form["user"], Comment = form["comment"], Ccy = form["ccy"] ?? "RUB", Lifetime = form["lifetime"] };
        return bills.TryAdd(shop + "/" + id, bill) ? new { response = BillJson(bill) } : new { response = new { result_code = 215 } };
    }

    object BillAnswer(string shop, string id) =>
        bills.TryGetValue(shop + "/" + id, out var bill) ? new { response = BillJson(bill) } : new { response = new { result_code = 210 } };

    (int, string, string) PayBill(string shop, string id)
    {
        if (!bills.TryGetValue(shop + "/" + id, out var bill))
            return (404, "text/plain", "Счет не найден");
        lock (bill)
            bill.Status = bill.Status == "waiting" ? "paid" : bill.Status;
        return (200, "text/plain", $"Счет {id} {bill.Status}");
    }

    object QiwiRefund(string shop, string id, string refundId, System.Collections.Specialized.NameValueCollection form)
    {
        object Fail(int code) => new { response = new { result_code = code, refund = new { error = code } } };
        if (!bills.TryGetValue(shop + "/" + id, out var bill))
            return Fail(210);
        var amount = decimal.Parse(form["amount"], Inv);
        lock (bill)
        {
            if (bill.Status != "paid")
                return Fail(78);
            if (amount <= 0 || amount > bill.Amount - bill.Refunded)
                return Fail(242);
            bill.Refunded += amount;
        }
        return new { response = new { result_code = 0, refund = new { refund_id = long.Parse(refundId), amount = amount.ToString("0.00", Inv), status = "success", error = 0 } } };
    }

    // ---- Yandex.Money returnPayment (PKCS#7 signed XML both ways) ----
    (int, string, string) YandexPay(long invoice, decimal amount)
    {
        yandexPaid[invoice] = amount;
        return (200, "text/plain", $"Платеж {invoice} оплачен");
    }

    string ReturnPayment(string signed)
    {
        var request = XElement.Parse(OpenSsl("smime -verify -noverify -binary -inform PEM", signed));
        var invoice = (long)request.Attribute("invoiceId");
        var amount = decimal.Parse((string)request.Attribute("amount"), Inv);
        var (status, error, message) = (0, 0, "");
        lock (yandexPaid)
        {
            if (!yandexPaid.TryGetValue(invoice, out var paid))
                (status, error, message) = (3, 405, "Платеж не найден");
            else if (amount <= 0 || amount > paid - yandexReturned.GetValueOrDefault(invoice))
                (status, error, message) = (3, 417, "Сумма возврата превышает остаток платежа");
            else
                yandexReturned[invoice] = yandexReturned.GetValueOrDefault(invoice) + amount;
        }
        var response = new XElement("returnPaymentResponse",
            new XAttribute("clientOrderId", (string)request.Attribute("clientOrderId")), new XAttribute("status", status),
            new XAttribute("error", error), new XAttribute("techMessage", message),
            new XAttribute("processedDT", DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss.fffzzz")));
        return OpenSsl($"smime -sign -nodetach -binary -signer {keyDir}/cert.pem -inkey {keyDir}/key.pem -outform PEM",
            "<?xml version=\"1.0\" encoding=\"UTF-8\"?>" + response.ToString(SaveOptions.DisableFormatting));
    }

    static string MakeKey()
    {
        var dir = Directory.CreateTempSubdirectory("yamoney-").FullName;
        OpenSsl($"req -x509 -newkey rsa:2048 -nodes -days 30 -subj /CN=yamoney-stand-in -keyout {dir}/key.pem -out {dir}/cert.pem", null);
        return dir;
    }

    static string OpenSsl(string arguments, string input)
    {
        var info = new ProcessStartInfo("openssl", arguments) { RedirectStandardInput = true, RedirectStandardOutput = true, RedirectStandardError = true };
        using var process = Process.Start(info);
        var error = process.StandardError.ReadToEndAsync();
        if (input != null)
            process.StandardInput.Write(input);
        process.StandardInput.Close();
        var output = process.StandardOutput.ReadToEnd();
        process.WaitForExit();
        if (process.ExitCode != 0)
            throw new InvalidOperationException("openssl: " + error.Result);
        return output;
    }

    // ---- Alfa-Bank SOAP 1.1 ----
    static readonly XNamespace Soap = "http://schemas.xmlsoap.org/soap/envelope/";
    static readonly XNamespace CheckNs = "http://WSCustomerAlfaClick10.EQ.CS.ws.alfabank.ru";
    static readonly XNamespace InvoiceNs = "http://WSInvoiceCreate10.IV.AS.ws.alfabank.ru";

    static string Value(XDocument request, string name) => request.Descendants().FirstOrDefault(e => e.Name.LocalName == name)?.Value;

    static (int, string, string) Envelope(object body, int code = 200) =>
        (code, "text/xml", new XDocument(new XElement(Soap + "Envelope", new XAttribute(XNamespace.Xmlns + "s", Soap), new XElement(Soap + "Body", body))).ToString(SaveOptions.DisableFormatting));

    // the answer's top element takes the namespace that the request's top element came in
    static XNamespace Top(XDocument request) => request.Root.Element(Soap + "Body").Elements().First().Name.Namespace;

    static (int, string, string) Fault(string message) =>
        Envelope(new XElement(Soap + "Fault", new XElement("faultcode", "s:Client"), new XElement("faultstring", message)), 500);

    (int, string, string) AlfaCheck(XDocument request)
    {
        if (string.IsNullOrEmpty(Value(request, "externalSystemCode")))
            return Fault("Не указан код внешней системы");
        var valid = alfaCustomers.Contains(Value(request, "ID_client") ?? "") ? "Y" : "N";
        return Envelope(new XElement(Top(request) + "WSCustomerAlfaClickCheckResponse", new XElement(CheckNs + "outParms", new XElement(CheckNs + "Valid_client", valid))));
    }

    (int, string, string) AlfaInvoice(XDocument request)
    {
        if (!alfaCustomers.Contains(Value(request, "ID_client") ?? ""))
            return Fault("Клиент не подключен к Альфа-Клик");
        if (!decimal.TryParse(Value(request, "Amount"), NumberStyles.Number, Inv, out var amount) || amount <= 0)
            return Fault("Сумма счета должна быть больше 0");
        if (!DateTime.TryParse(Value(request, "End_date"), Inv, DateTimeStyles.None, out var end) || end.Date < DateTime.Today)
            return Fault("Срок действия счета истек");
        if (!int.TryParse(Value(request, "ID_invtype"), out var type) || type <= 0)
            return Fault("Неверный тип счета");
        if (string.IsNullOrEmpty(Value(request, "ID_statement")))
            return Fault("Не указан номер выставления");
        var invoice = Interlocked.Increment(ref nextInvoice);
        return Envelope(new XElement(Top(request) + "WSInvoiceCreateStartResponse", new XElement(InvoiceNs + "outParms",
            new XElement(InvoiceNs + "outCommonParms", new XElement(InvoiceNs + "outCommonParmsExt",
                new XElement(InvoiceNs + "name", "processId"), new XElement(InvoiceNs + "value", Guid.NewGuid().ToString()))),
            new XElement(InvoiceNs + "ID_invoice", invoice))));
    }
}
