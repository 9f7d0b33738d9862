/*
 * QIWI bill service contract plus shared constants: PutBill creates a bill and GetBillStatus reads
 * one, both taking the shop id and API credentials on each call, and Constants holds bill settings
 * and result-code messages.
 */
using System.Collections.Generic;
using Renrilix.Partners.Qiwi.Entities;

namespace Renrilix.Partners.Qiwi
{
    public interface IQiwiService
    {
        /// <summary>
        /// Credentials are passed on every call; EpaymentClient's ShopId, ApiId and ApiPassword are
        /// the stored counterparts.
        /// </summary>
        QiwiBillResponse PutBill(int shopId, Bill bill, string apiId, string apiPassword);
        QiwiBillResponse GetBillStatus(int shopId, string billId, string apiId, string apiPassword);
    }

    /// <summary>
    /// Code 300 in statuses is also the fallback that QiwiBillResponse.GetResponseStatus reports
    /// when no response was parsed.
    /// </summary>
    public static class Constants
    {
        public const int LifeTimeDeltaInDays = 3;
        public const string RENRILIX = "Renrilix";
        public const bool RedirectToQiwiAfterBill = false;

        /// <summary>
        /// QIWI's result and refund error codes.
        /// </summary>
        public static readonly Dictionary<int, string> statuses = new Dictionary<int, string>
        {
            { 0, "Успех" },
            { 5, "Неверный формат параметров запроса" },
            { 78, "Недопустимая операция" },
            { 150, "Ошибка авторизации" },
            { 210, "Счет не найден" },
            { 215, "Счет с таким bill_id уже существует" },
            { 241, "Сумма слишком мала" },
            { 242, "Сумма возврата превышает сумму оплаты" },
            { 300, "Техническая ошибка" }
        };
    }
}
