/*
 * Turns a payment order into a Qiwi bill request model, adding the caller's IP address. A null
 * order gives null, and the phone, comment, amount and client id are copied as they are.
 */
namespace Renrilix.Partners.Api.Mapping {
    using System;

    using Renrilix.Partners.Api.Models;
    using Renrilix.Partners.Domain.Partners.Epayment;
    using Renrilix.Partners.Qiwi.Entities;

    public static class PaymentOrderExtentions {
        public static QiwiBillModel ToQiwiBill(this PaymentOrder paymentOrder, string ip) {
            if (paymentOrder == null) {
                return null;
            }

            // PaySource is qw when PaymentType equals the name "qw" ignoring case, so "QW" gives
            // qw, while any other value, null included, gives card.
            return new QiwiBillModel {
                                         PaySource = string.Compare(paymentOrder.PaymentType, PaySourceEnum.qw.ToString(), StringComparison.InvariantCultureIgnoreCase) == 0
                                                         ? PaySourceEnum.qw
                                                         : PaySourceEnum.card,
                                         Tel = paymentOrder.PhoneNumber, Comment = paymentOrder.Comment, Amount = paymentOrder.Amount, Ip = ip, ClientId = paymentOrder.ClientId
                                     };
        }
    }
}
