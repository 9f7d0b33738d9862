/*
 * Builds a PutBillInfo from a Qiwi bill response, copying the result code and the bill's id, user,
 * amount and comment.
 */
namespace Renrilix.Partners.Api.Mapping {
    using Renrilix.Partners.Domain.Partners.Qiwi;
    using Renrilix.Partners.Qiwi.Entities;

    public static class BillExtentions {
        public static PutBillInfo ToBill(this QiwiBillResponse qiwiBillResponse) {
            // Nothing is null-checked, so a response without Response or Bill throws
            // NullReferenceException.
            return new PutBillInfo {
                                       ResultCode = qiwiBillResponse.Response.ResultCode,
                                       BillId     = qiwiBillResponse.Response.Bill.bill_id,
                                       User       = qiwiBillResponse.Response.Bill.user,
                                       Amount     = qiwiBillResponse.Response.Bill.amount,
                                       Comment    = qiwiBillResponse.Response.Bill.comment
                                   };
        }
    }
}
