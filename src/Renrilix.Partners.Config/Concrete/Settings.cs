/*
 * Reads two configuration sections. Each property reads its attribute through the section indexer,
 * and a declared default applies when the attribute is missing. The "eq" paths are relative and
 * RenrilixPaymentService appends them to a merchant's payment URL, so they should not start with a
 * slash when that URL ends with one. The WebPay section picks the test or live base URL through
 * Test and holds the billing, currency, key, return and notify values.
 */
using System.Configuration;
using Renrilix.Partners.Config.Abstract;

namespace Renrilix.Partners.Config.Concrete
{
    /// <summary>
    /// The "eq" section.
    /// </summary>
    public class PaymentServiceSettings : ConfigurationSection, IPaymentServiceSettings
    {
        /// <summary>
        /// RegisterOrder posts to this path.
        /// </summary>
        [ConfigurationProperty("registerDo", DefaultValue = "register.do")]
        public string RegisterDo => (string)this["registerDo"];

        [ConfigurationProperty("registerPreAuthDo", DefaultValue = "registerPreAuth.do")]
        public string RegisterPreAuthDo => (string)this["registerPreAuthDo"];

        [ConfigurationProperty("depositDo", DefaultValue = "deposit.do")]
        public string DepositDo => (string)this["depositDo"];

        [ConfigurationProperty("reverseDo", DefaultValue = "reverse.do")]
        public string ReverseDo => (string)this["reverseDo"];

        [ConfigurationProperty("refundDo", DefaultValue = "refund.do")]
        public string RefundDo => (string)this["refundDo"];

        /// <summary>
        /// RequestStateOrder posts to this path.
        /// </summary>
        [ConfigurationProperty("getOrderStatusDo", DefaultValue = "getOrderStatusExtended.do")]
        public string GetOrderStatusDo => (string)this["getOrderStatusDo"];

        /// <summary>
        /// This value and notifyCert have no default, so they must be set in the section.
        /// </summary>
        [ConfigurationProperty("externalSystemCode")]
        public string ExternalSystemCode => (string)this["externalSystemCode"];

        [ConfigurationProperty("notifyCert")]
        public string NotifyCert => (string)this["notifyCert"];
    }

    /// <summary>
    /// The "webPay" section.
    /// </summary>
    public class WebPaySettings : ConfigurationSection
    {
        /// <summary>
        /// False by default, so WebPayUrl is used unless test is set.
        /// </summary>
        [ConfigurationProperty("test", DefaultValue = false)]
        public bool Test => (bool)this["test"];

        [ConfigurationProperty("billingId")]
        public string BillingId => (string)this["billingId"];

        /// <summary>
        /// Defaults to "BYN" when the attribute is missing.
        /// </summary>
        [ConfigurationProperty("currencyId", DefaultValue = "BYN")]
        public string CurrencyId => (string)this["currencyId"];

        [ConfigurationProperty("secureKey")]
        public string SecureKey => (string)this["secureKey"];

        [ConfigurationProperty("cancelReturnUrl")]
        public string CancelReturnUrl => (string)this["cancelReturnUrl"];

        [ConfigurationProperty("notifyUrl")]
        public string NotifyUrl => (string)this["notifyUrl"];

        [ConfigurationProperty("returnUrl")]
        public string ReturnUrl => (string)this["returnUrl"];

        /// <summary>
        /// RequestStateWebPayOrderAsync trims a trailing slash from this and from webPayUrl before
        /// appending "transaction".
        /// </summary>
        [ConfigurationProperty("webPayTestUrl")]
        public string WebPayTestUrl => (string)this["webPayTestUrl"];

        [ConfigurationProperty("webPayUrl")]
        public string WebPayUrl => (string)this["webPayUrl"];

        /// <summary>
        /// An int attribute that defaults to 2; a value that is not an integer fails when the
        /// section is read.
        /// </summary>
        [ConfigurationProperty("version", DefaultValue = 2)]
        public int Version => (int)this["version"];
    }
}
