/*
 * Combines the bill model that was sent to Qiwi with Qiwi's response into one PutBillInfo record.
 * Client id, amount, comment, lifetime, IP and pay source come from the model. User, bill id,
 * result code, currency, status and error come from the response.
 */
namespace Renrilix.Partners.Api.Mapping {
    using System;

    using Renrilix.Partners.Api.Models;
    using Renrilix.Partners.Domain.Partners.Qiwi;
    using Renrilix.Partners.Qiwi.Entities;

    using Status = Renrilix.Partners.Domain.Partners.Qiwi.Status;

    public static class QiwiBillExtentions {
        /// <summary>
        /// Currency and status are parsed by name, ignoring case, from the response values' string
        /// form; a name that is not a member of Valute or Status makes Enum.Parse throw
        /// ArgumentException. PaymentType is stored as the enum name, for example "qw" or "card",
        /// and idEpaymentClients is passed through unchanged.
        /// </summary>
        public static PutBillInfo PutBillInfo(this QiwiBillResponse qiwiBillResponse, QiwiBillModel qiwiBillModel, int idEpaymentClients) {
            return new PutBillInfo {
                                       IdClients          = qiwiBillModel.ClientId,
                                       User               = qiwiBillResponse.Response.Bill.user,
                                       Amount             = qiwiBillModel.Amount,
                                       Comment            = qiwiBillModel.Comment,
                                       Valute             = (Valute) Enum.Parse(typeof(Valute), qiwiBillResponse.Response.Bill.ccy.ToString(), true),
                                       ResultCode         = qiwiBillResponse.Response.ResultCode,
                                       IdEpaymentClients  = idEpaymentClients,
                                       BillId             = qiwiBillResponse.Response.Bill.bill_id,
                                       Status             = (Status) Enum.Parse(typeof(Status), qiwiBillResponse.Response.Bill.status.ToString(), true),
                                       Error              = qiwiBillResponse.Response.Bill.error,
                                       LifeTime           = qiwiBillModel.LifeTime,
                                       Ip                 = qiwiBillModel.Ip,
                                       PaymentType        = qiwiBillModel.PaySource.ToString()
                                   };
        }
    }
}
