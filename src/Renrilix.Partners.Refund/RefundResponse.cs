/*
 * Result of a refund attempt: a success flag and a message.
 */
namespace Renrilix.Partners.Refund
{
    public class RefundResponse
    {
        public bool Status { get; set; }
        public string Message { get; set; }
    }
}
