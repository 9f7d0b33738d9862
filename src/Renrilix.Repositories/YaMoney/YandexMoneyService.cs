/*
 * Loads a Yandex.Money payment balance with its shop id from PostgreSQL, mapping one joined row
 * into YamoneyBalance.
 */
using System;
using Renrilix.Models.YaMoney;
using Renrilix.Partners.Domain.DbStore;

namespace Renrilix.Repositories.YaMoney
{
    public class YandexMoneyService : IYandexMoneyService
    {
        private readonly string _connectionString;

        public YandexMoneyService(string connectionString)
        {
            _connectionString = connectionString;
        }

        public YamoneyBalance GetYamoneyPaymentById(int idEpaymentBalance)
        {
            // The join keeps only accounts with id_epayment_system 9, so a balance paid through
            // another system throws the same ApplicationException as an unknown id. code is filled
            // from the comment column, and invoice_id may be null.
            return PgStore.Single(_connectionString,
                "select b.*, c.shop_id from epayment_balance b join epayment_client c on c.id_epayment_clients = b.id_epayment_clients " +
                "where b.id_epayment_balance = @idEpaymentBalance and c.id_epayment_system = 9", new { idEpaymentBalance },
                r => new YamoneyBalance
                {
                    id_epayment_balance = r.Get<int>("id_epayment_balance"),
                    summa_rur = r.Get<decimal>("summa_rur"),
                    return_summa_rur = r.Get<decimal?>("return_summa_rur"),
                    payment_type = r.Get<string>("payment_type"),
                    return_payment_date_time = r.Get<DateTime?>("return_payment_date_time"),
                    is_test = r.Get<bool>("is_test"),
                    shop_id = r.Get<string>("shop_id"),
                    code = r.Get<string>("comment"),
                    invoice_id = r.Get<long?>("invoice_id"),
                    payment_date_time = r.Get<DateTime?>("payment_date_time")
                }) ?? throw new ApplicationException($"Платеж Яндекс.Денег {idEpaymentBalance} не найден");
        }
    }
}
