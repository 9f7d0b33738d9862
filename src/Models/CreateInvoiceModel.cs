/*
 * Invoice-creation request that extends AlfaclickClient with amount, end date, customer,
 * description and comment fields checked by data annotations, plus invoice, balance and process
 * IDs and a status message from which the result is derived.
 */
namespace Renrilix.Partners.Api.Models
{
    using Domain;
    using Newtonsoft.Json;
    using System;
    using System.ComponentModel.DataAnnotations;
    using Renrilix.Partners.Domain.Partners.Epayment;

    public class CreateInvoiceModel : AlfaclickClient
    {

        [StringLength(30, ErrorMessage = "{0}- не более 30 символов")]
        public string IdStatement { get; set; }

        /// <summary>
        /// Amount must pass both the pattern and Range, so 0.50 matches the pattern yet fails
        /// because Range requires at least 1.
        /// </summary>
        [RegularExpression(@"\d{1,12}.?\d{0,2}",
            ErrorMessage = "{0} должна содержать до 12 цифр в целой части и не более 2 цифр в дробной")]
        [Required(ErrorMessage = "{0}-обязательное поле")]
        [Range(1, double.MaxValue, ErrorMessage = "{0}должна быть больше 0")]
        [JsonConverter(typeof(DecimalConverter))]
        public decimal Amount { get; set; }

        [DataType(DataType.Date)]
        [Required(ErrorMessage = "{0}-обязательно")]
        public DateTime EndDate { get; set; }

        [Required]
        public string CustomerNumber { get; set; }

        [Display(Name = "Ф.И.О.")]
        public string FIO { get; set; }

        public string ShortDescription { get; set; }

        [Required(ErrorMessage = "{0}-обязательно")]
        public string Comment { get; set; }

        public int MaxId { get; set; }

        public string ProcessId { get; set; }

        public int? IdInvoice { get; set; }

        public int? IdEpaymentBalance { get; set; }

        public string StatusMessage { get; set; }

        /// <summary>
        /// Depends only on StatusMessage: null or empty gives Success, while any other text, even a
        /// single space, gives Error.
        /// </summary>
        public Result StateResult
        {
            get
            {
                if (!string.IsNullOrEmpty(StatusMessage))
                {
                    return Result.Error;
                }

                return Result.Success;
            }
        }

    }
}
