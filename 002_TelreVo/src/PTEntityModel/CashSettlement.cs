/*
 * Maps a cash settlement and its turnover breakdowns to database tables through PTEntities.
 * CashSettlement holds the totals of one settlement. Each row type derived from SettlementRow
 * points back to it through CashSettlementId, a plain number with no navigation property. Because
 * OnModelCreating ignores SettlementRow, every row type becomes its own table with the two
 * inherited columns next to its own. The nullable totals let a settlement be stored before every
 * figure is known, and IsSyncSuccess, FailSyncAttemptCount and SyncAttemptDate record the sync
 * attempts.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace PTEntityModel
{
    public class CashSettlement
    {
        /// <summary>
        /// Marked as identity explicitly because PTEntities removes the convention that would make
        /// int keys store-generated; without the attribute the caller would have to supply the id.
        /// SaveChanges fills the value in after the insert.
        /// </summary>
        [Key, DatabaseGenerated(DatabaseGeneratedOption.Identity)] public virtual int CashSettlementId { get; set; }
        public virtual int? CashSettlementNumber { get; set; }
        public virtual int PosId { get; set; }
        public virtual int UserId { get; set; }
        public virtual string UserName { get; set; }
        /// <summary>
        /// OnModelCreating maps every DateTime to SQL datetime, so this must be set before saving:
        /// default(DateTime), year 1, lies before the type's 1753 lower bound and the insert fails.
        /// </summary>
        public virtual DateTime CashSettlementDate { get; set; }
        public virtual DateTime CreatedDateTime { get; set; }
        public virtual bool IsZReport { get; set; }
        public virtual string Comments { get; set; }
        public virtual string TerminalResponse { get; set; }
        public virtual DateTime? SignDate { get; set; }
        /// <summary>
        /// A TimeSpan maps to a SQL time column, which only holds values under 24 hours.
        /// </summary>
        public virtual TimeSpan? SignTime { get; set; }
        /// <summary>
        /// No precision rule in OnModelCreating matches these names, so the amounts use the default
        /// decimal(18,2) and keep two decimal places.
        /// </summary>
        public virtual decimal? OpeningBalance { get; set; }
        public virtual decimal? CalculatedCashBalance { get; set; }
        public virtual decimal? CountedCash { get; set; }
        public virtual decimal? DifferenceInCashBalance { get; set; }
        public virtual decimal? NightSafeCash { get; set; }
        public virtual decimal? RemainingCash { get; set; }
        public virtual decimal? CashWithdraw { get; set; }
        public virtual decimal? IssuedGiftCards { get; set; }
        public virtual int? IssuedGiftCardsTransactions { get; set; }
        public virtual decimal? IssuedCreditNotes { get; set; }
        public virtual int? IssuedCreditNotesTransactions { get; set; }
        public virtual decimal? TotalRoundOff { get; set; }
        public virtual decimal? SumTerminal { get; set; }
        public virtual decimal? SumTerminalManual { get; set; }
        public virtual decimal? SumTurnover { get; set; }
        public virtual decimal? SumVat { get; set; }
        public virtual decimal? SumReturnTurnover { get; set; }
        public virtual decimal? SumReturnVat { get; set; }
        public virtual decimal? GrandTotalSales { get; set; }
        public virtual decimal? GrandTotalReturns { get; set; }
        public virtual decimal? GrandTotalNet { get; set; }
        public virtual decimal? SumNetTurnover { get; set; }
        public virtual decimal? SumNetVat { get; set; }
        public virtual int? ServerCashSettlementId { get; set; }
        public virtual bool IsSyncSuccess { get; set; }
        /// <summary>
        /// A byte, so the count of failed attempts can only range from 0 to 255.
        /// </summary>
        public virtual byte FailSyncAttemptCount { get; set; }
        public virtual DateTime? SyncAttemptDate { get; set; }
    }

    // The turnover rows of a cash settlement; the till writes them, the sync only reads them.
    public abstract class SettlementRow
    {
        /// <summary>
        /// Because the base type is ignored by the model, Id is a separate identity column in each
        /// derived table, so two different row types can hold the same Id.
        /// </summary>
        [Key, DatabaseGenerated(DatabaseGeneratedOption.Identity)] public virtual int Id { get; set; }
        /// <summary>
        /// A plain number with no navigation property, so a settlement's rows are found by querying
        /// each row set for this value.
        /// </summary>
        public virtual int CashSettlementId { get; set; }
    }

    public class CategoryTurnover : SettlementRow
    {
        public virtual int? CategoryId { get; set; }
        public virtual string CategoryName { get; set; }
        /// <summary>
        /// Not nullable, unlike the amounts beside it; the rate is kept as decimal here, while
        /// VatRate stores its percent as double.
        /// </summary>
        public virtual decimal VatRatePercent { get; set; }
        public virtual decimal? Turnover { get; set; }
        public virtual decimal? Vat { get; set; }
        public virtual int? TotalProducts { get; set; }
    }

    public class PaymentMethodTurnover : SettlementRow
    {
        public virtual int PaymentTypeId { get; set; }
        public virtual string PaymentType { get; set; }
        public virtual decimal? Amount { get; set; }
        public virtual int? NumberOfTransactions { get; set; }
    }

    public class VatTurnover : SettlementRow
    {
        public virtual string VatRateTitle { get; set; }
        /// <summary>
        /// Same shape as NetTurnover and ReturnVatTurnover; each is still a separate table, and
        /// rows are told apart by VatRatePercent and the title.
        /// </summary>
        public virtual decimal VatRatePercent { get; set; }
        public virtual decimal? Turnover { get; set; }
        public virtual decimal? Vat { get; set; }
    }

    public class NetTurnover : SettlementRow
    {
        public virtual string VatRateTitle { get; set; }
        public virtual decimal VatRatePercent { get; set; }
        public virtual decimal? Turnover { get; set; }
        public virtual decimal? Vat { get; set; }
    }

    public class ReturnVatTurnover : SettlementRow
    {
        public virtual string VatRateTitle { get; set; }
        public virtual decimal VatRatePercent { get; set; }
        public virtual decimal? Turnover { get; set; }
        public virtual decimal? Vat { get; set; }
        /// <summary>
        /// Nullable, so a return row can be stored without a product count.
        /// </summary>
        public virtual int? TotalProducts { get; set; }
    }

    public class UserTurnover : SettlementRow
    {
        public virtual int UserId { get; set; }
        public virtual string Name { get; set; }
        public virtual decimal? Turnover { get; set; }
        public virtual decimal? Vat { get; set; }
    }

    public class ZReportCounters : SettlementRow
    {
        public virtual string CounterCode { get; set; }
        public virtual int? Counter { get; set; }
        public virtual decimal? Value { get; set; }
    }
}
