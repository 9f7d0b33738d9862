namespace Renrilix.Partners.Config.Abstract
{
    /// <summary>
    /// The acquiring gateway's operation paths (appended to a merchant's payment URL) and the Alfa-Bank codes.
    /// </summary>
    public interface IPaymentServiceSettings
    {
        string RegisterDo { get; }
        string RegisterPreAuthDo { get; }
        string DepositDo { get; }
        string ReverseDo { get; }
        string RefundDo { get; }
        string GetOrderStatusDo { get; }
        string ExternalSystemCode { get; }
        string NotifyCert { get; }
    }
}
