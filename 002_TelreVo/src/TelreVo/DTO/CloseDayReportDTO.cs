/*
 * Data shapes for a close-of-day cash settlement report. CashSettlementDTO holds one settlement's
 * totals, cash counts and signing details, and nests lists of breakdown rows by category, payment
 * method, VAT rate, returns, counters, user and net turnover. Each breakdown row type shown here
 * carries its own cashSettlementId, matching the field of the same name on the settlement. The
 * types hold no logic, and values are stored exactly as set.
 */
using System;
using System.Collections.Generic;

namespace TelreVo.DTO
{
    /// <summary>
    /// Amounts are nullable decimals, so an amount never filled in stays null and can be told apart
    /// from zero; only cashSettlementId, posId, posUserId, the two DateTime fields and IsZReport
    /// are value types that cannot be null.
    /// </summary>
    public class CashSettlementDTO
    {
        public int cashSettlementId { get; set; }

        public Nullable<int> cashSettlementNumber { get; set; }

        public Nullable<decimal> openingBalance { get; set; }

        public Nullable<decimal> calculatedCashBalance { get; set; }

        public Nullable<decimal> countedCash { get; set; }

        public Nullable<decimal> differenceInCashBalance { get; set; }

        public Nullable<decimal> cashWithdraw { get; set; }

        public Nullable<decimal> nightSafeCash { get; set; }

        public Nullable<decimal> remainingCash { get; set; }

        public Nullable<decimal> issuedGiftCards { get; set; }

        public Nullable<decimal> issuedCreditNotes { get; set; }

        /// <summary>
        /// The signing date is kept as a string while the signing time is a nullable TimeSpan, so
        /// the two are not joined into one DateTime here.
        /// </summary>
        public string signDate { get; set; }

        public TimeSpan? signTime { get; set; }

        public DateTime cashSettlementDate { get; set; }

        public string comments { get; set; }

        public string userName { get; set; }

        public Nullable<decimal> totalRoundOff { get; set; }

        public string terminalResponse { get; set; }

        public Nullable<decimal> sumTurnover { get; set; }

        public Nullable<decimal> sumVat { get; set; }

        public Nullable<decimal> sumReturnTurnover { get; set; }

        public Nullable<decimal> sumReturnVat { get; set; }

        public Boolean IsZReport { get; set; }

        public DateTime createdDateTime { get; set; }

        public Nullable<decimal> sumTerminal { get; set; }

        /// <summary>
        /// Transaction counts use nullable int, kept apart from the nullable decimal amounts
        /// issuedGiftCards and issuedCreditNotes.
        /// </summary>
        public Nullable<int> issuedGiftCardsTransactions { get; set; }

        public Nullable<int> issuedCreditNotesTransactions { get; set; }

        public int posId { get; set; }

        public int posUserId { get; set; }

        public Nullable<decimal> sumTerminalManual { get; set; }

        public Nullable<decimal> grandTotalSales { get; set; }

        public Nullable<decimal> grandTotalReturns { get; set; }

        public Nullable<decimal> grandTotalNet { get; set; }

        public Nullable<decimal> sumNetTurnover { get; set; }

        public Nullable<decimal> sumNetVat { get; set; }

        /// <summary>
        /// The breakdown lists are null until assigned, not empty lists.
        /// </summary>
        public IList<CategoryTurnoverDTO> category_turnover { get; set; }

        public IList<PaymentMethodTurnoverDTO> payment_method_turnover { get; set; }

        public IList<VatTurnoverDTO> vat_turnover { get; set; }

        public IList<ReturnVatTurnoverDTO> return_vat_turnover { get; set; }

        public IList<ZReportCounterDTO> zreport_counters { get; set; }

        public IList<UserTurnoverDTO> user_turnover { get; set; }

        public IList<NetTurnoverDTO> net_turnover { get; set; }
        
    }

    public class CategoryTurnoverDTO
    {
        public int cashSettlementId { get; set; }

        public Nullable<int> categoryId { get; set; }

        public string categoryName { get; set; }

        /// <summary>
        /// The rate percent is a float while the amounts are decimal, so any arithmetic mixing them
        /// needs an explicit conversion.
        /// </summary>
        public float vatRatePercent { get; set; }

        public Nullable<decimal> turnoverExclVat { get; set; }

        public Nullable<decimal> vat { get; set; }

        public Nullable<int> totalProducts { get; set; }
    }

    public class PaymentMethodTurnoverDTO
    {
        public int cashSettlementId { get; set; }

        public int paymentTypeId { get; set; }

        public string paymentType { get; set; }

        public Nullable<decimal> amount { get; set; }

        public Nullable<int> numberOfTransactions { get; set; }
    }

    public class VatTurnoverDTO
    {
        public int cashSettlementId { get; set; }

        public float vatRatePercent { get; set; }

        public string vatRateTitle { get; set; }

        public Nullable<decimal> turnoverExclVat { get; set; }

        public Nullable<decimal> vat { get; set; }
    }

    /// <summary>
    /// Same fields as VatTurnoverDTO plus a nullable totalProducts count.
    /// </summary>
    public class ReturnVatTurnoverDTO
    {
        public int cashSettlementId { get; set; }

        public float vatRatePercent { get; set; }

        public string vatRateTitle { get; set; }

        public Nullable<decimal> turnoverExclVat { get; set; }

        public Nullable<decimal> vat { get; set; }

        public Nullable<int> totalProducts { get; set; }
    }

    /// <summary>
    /// One counter entry, identified by its counterCode string, with a nullable count and a
    /// nullable decimal value.
    /// </summary>
    public class ZReportCounterDTO
    {
        public int cashSettlementId { get; set; }

        public string counterCode { get; set; }

        public Nullable<int> counter { get; set; }

        public Nullable<decimal> value { get; set; }
    }

    
}
