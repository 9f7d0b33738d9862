/*
 * Holds a client's login, ID, invoice-type and status fields for data-annotation validation:
 * ClientId is marked required and Reason is limited to 512 characters.
 */
namespace Renrilix.Partners.Api.Models
{
    using System.ComponentModel.DataAnnotations;

    public class AlfaclickClient
    {


        public string Login { get; set; }

        [Required(ErrorMessage = "{0}-обязателен")]
        public int ClientId { get; set; }

        public string IdInvType { get; set; }

        public bool Valid { get; set; }

        public string Message { get; set; }

        public string Code { get; set; }

        [StringLength(512, ErrorMessage = "{0}-до 210 символов")]
        public string Reason { get; set; }

        public int MaxId { get; set; }
    }
}
