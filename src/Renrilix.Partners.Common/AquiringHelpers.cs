/*
 * Holds small shared helpers: amount rounding for orders and the JSON serializer contract.
 */
using System;
using Renrilix.Partners.Domain.Partners.Epayment;

namespace Renrilix.Partners.Common
{
    public static class AquiringHelpers
    {
        /// <summary>
        /// Rounds the order's amount to kopecks.
        /// </summary>
        public static PaymentOrder Round(PaymentOrder order)
        {
            // AwayFromZero makes 10.005 round to 10.01, where the default banker's rounding would
            // give 10.00. The order is changed in place and then returned.
            order.Amount = Math.Round(order.Amount, 2, MidpointRounding.AwayFromZero);
            return order;
        }
    }

    public interface IJsonSerializer
    {
        string Serialize(object value);
        T Deserialize<T>(string json);
    }
}
