/*
 * Copies Code, Reason and MaxId from an AlfaClient onto an AlfaclickClient and stores idInvtype as
 * a decimal string in IdInvType; if either object is null, nothing is changed.
 */
namespace Renrilix.Partners.Api.Mapping {
    using Renrilix.Partners.Api.Models;
    using Renrilix.Partners.Domain.Partners.Alfa;

    public static class AlfaclickClientExtentions {
        public static void AttachData(this AlfaclickClient alfaclickClient, AlfaClient alfaClient, int idInvtype) {
            if (alfaClient != null && alfaclickClient != null) {
                alfaclickClient.IdInvType = idInvtype.ToString();
                alfaclickClient.Code      = alfaClient.Code;
                alfaclickClient.Reason    = alfaClient.Reason;
                alfaclickClient.MaxId     = alfaClient.MaxId;
            }
        }
    }
}
