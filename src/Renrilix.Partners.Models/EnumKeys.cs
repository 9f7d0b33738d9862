namespace Renrilix.Partners.Models
{
    public static class EnumKeys
    {
        /// <summary>
        /// Gateway order states that end a payment unpaid: 3 reversed, 6 declined.
        /// </summary>
        public static readonly int[] FailedPaymentCodes = { 3, 6 };

        /// <summary>
        /// Key of a client's QIWI account in epayment_client.
        /// </summary>
        public const string QIWI_INFO = "QIWI_INFO";

        /// <summary>
        /// Key of a client's acquiring merchant account in epayment_client.
        /// </summary>
        public const string MERCHANT = "MERCHANT";

        public const string defaultlang = "ru";

        /// <summary>
        /// Banner id that pages send as a bot marker instead of a real banner.
        /// </summary>
        public const int bot_banner_id = 1000;
    }
}
