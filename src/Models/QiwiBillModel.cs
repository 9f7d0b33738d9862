/*
 * QIWI bill request carrying client ID, phone, amount, comment, pay source, IP and lifetime; only
 * Tel, Amount and Comment carry validation attributes.
 */
namespace Renrilix.Partners.Api.Models
{
    using System;
    using System.ComponentModel.DataAnnotations;
    using Renrilix.Partners.Domain.Partners.Qiwi;
    using Qiwi.Entities;

    public class QiwiBillModel
    {
        public int ClientId { get; set; }

        /// <summary>
        /// Tel must be a plus sign followed by 1 to 15 digits: +79001234567 passes, 79001234567
        /// fails.
        /// </summary>
        [Required(ErrorMessage = "{0}-обязательное поле")]
        [RegularExpression(@"^\+\d{1,15}$", ErrorMessage = @"Формат: +7XXXXXXXXXX (10 цифр)")]
        public string Tel { get; set; }

        /// <summary>
        /// Range limits Amount to 0.01 through Int32.MaxValue.
        /// </summary>
        [Range(0.01, Int32.MaxValue)]
        [RegularExpression(@"^\d+(.\d{0,2})?$", ErrorMessage = "Некоректно указана сумма")]
        [Required(ErrorMessage = "{0}-обязательное поле")]
        public decimal Amount { get; set; }

        [Required(ErrorMessage = "{0}-обязательное поле")]
        [StringLength(255, ErrorMessage = "{0} не должен превыщать 255 символов")]
        public string Comment { get; set; }

        public PaySourceEnum PaySource { get; set; }

        public string Ip { get; set; }

        public DateTime LifeTime { get; set; }
    }
}
