/*
 * Maps the sales data to dbo tables named after each class: customers, login sessions, orders with
 * their lines and payments, waste records and parked order lines. Every key here carries the
 * identity attribute, so the database assigns it on insert and SaveChanges fills it in; customers,
 * logins and orders also carry a Guid of their own. Child rows such as OrderDetails, OrderPayments
 * and Waste refer to their order by plain OrderId or OrderUuid values, with no navigation
 * properties or configured relationships. Customers, LoginHistory, Orders, Waste and ParkedOrders
 * share the sync columns: a success flag, a byte failure count and the last attempt time.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace PTEntityModel
{
    public class Customers
    {
        [Key, DatabaseGenerated(DatabaseGeneratedOption.Identity)] public virtual int CustomerId { get; set; }
        public virtual Guid CustomerUuid { get; set; }
        /// <summary>
        /// Nullable and separate from the local identity CustomerId, so a customer can be stored
        /// without it.
        /// </summary>
        public virtual int? ServerCustomerId { get; set; }
        public virtual string CustomerName { get; set; }
        public virtual string Address { get; set; }
        public virtual string ZipCode { get; set; }
        public virtual string Location { get; set; }
        public virtual string PhoneNumber { get; set; }
        public virtual string Email { get; set; }
        public virtual bool IsActive { get; set; }
        public virtual bool IsDeleted { get; set; }
        /// <summary>
        /// Nullable, unlike the required datetime columns, so an unset value is stored as NULL
        /// instead of failing the datetime range.
        /// </summary>
        public virtual DateTime? CreatedDateTime { get; set; }
        public virtual int? CreatedBy { get; set; }
        public virtual DateTime? UpdatedDateTime { get; set; }
        public virtual int? UpdatedBy { get; set; }
        public virtual bool IsSyncSuccess { get; set; }
        /// <summary>
        /// A byte, so failed attempts range from 0 to 255; in an unchecked context an increment
        /// past 255 wraps to 0.
        /// </summary>
        public virtual byte FailSyncAttemptCount { get; set; }
        public virtual DateTime? SyncAttemptDate { get; set; }
    }

    public class LoginHistory
    {
        /// <summary>
        /// A long identity, unlike the int keys of the other sales tables.
        /// </summary>
        [Key, DatabaseGenerated(DatabaseGeneratedOption.Identity)] public virtual long LoginHistoryId { get; set; }
        public virtual long? ServerLoginHistoryId { get; set; }
        public virtual Guid LoginHistoryUuid { get; set; }
        public virtual int UserId { get; set; }
        public virtual int PosId { get; set; }
        public virtual DateTime LoginDateTime { get; set; }
        /// <summary>
        /// Nullable, so a login can be stored with no logout time.
        /// </summary>
        public virtual DateTime? LogoutDateTime { get; set; }
        public virtual bool IsSyncSuccess { get; set; }
        public virtual byte FailSyncAttemptCount { get; set; }
        public virtual DateTime? SyncAttemptDate { get; set; }
    }

    public class Orders
    {
        [Key, DatabaseGenerated(DatabaseGeneratedOption.Identity)] public virtual int OrderId { get; set; }
        public virtual Guid OrderUuid { get; set; }
        public virtual int PosId { get; set; }
        public virtual int PosUserId { get; set; }
        public virtual int? CustomerId { get; set; }
        public virtual string ReceiptNumber { get; set; }
        public virtual string ReceiptType { get; set; }
        public virtual string ReceiptTypeValue { get; set; }
        /// <summary>
        /// A nullable byte: either no copy count or a count from 0 to 255.
        /// </summary>
        public virtual byte? ReceiptCopyCount { get; set; }
        public virtual int ReceiptCopyCountSyncStatus { get; set; }
        /// <summary>
        /// The amounts match no precision rule, so they are stored as decimal(18,2).
        /// </summary>
        public virtual decimal TotalPriceInclVat { get; set; }
        public virtual decimal TotalPriceExclVat { get; set; }
        public virtual decimal? TotalDiscount { get; set; }
        public virtual float? AverageDiscountPercentage { get; set; }
        public virtual decimal? RoundOffAmount { get; set; }
        public virtual decimal TotalPay { get; set; }
        public virtual decimal TotalVat { get; set; }
        public virtual string Comments { get; set; }
        public virtual string OrderReference { get; set; }
        /// <summary>
        /// A required datetime column, so it must be set to a date from 1753 onward before the
        /// order is saved.
        /// </summary>
        public virtual DateTime ReportingDate { get; set; }
        public virtual bool IsReturn { get; set; }
        public virtual string ReturnOrderNumber { get; set; }
        public virtual Guid? ReturnOrderUuid { get; set; }
        public virtual string ReturnPaymentDescription { get; set; }
        public virtual string OrderHandlingReceiptNumber { get; set; }
        public virtual bool IsTakeaway { get; set; }
        public virtual DateTime CreatedDateTime { get; set; }
        public virtual DateTime UpdatedDateTime { get; set; }
        public virtual bool IsSyncSuccess { get; set; }
        public virtual byte FailSyncAttemptCount { get; set; }
        public virtual DateTime? SyncAttemptDate { get; set; }
    }

    public class OrderDetails
    {
        [Key, DatabaseGenerated(DatabaseGeneratedOption.Identity)] public virtual int OrderDetailId { get; set; }
        /// <summary>
        /// A plain id of the parent Orders row with no configured relationship. Because that id is
        /// generated on insert, the order has to be saved before its lines can carry it.
        /// </summary>
        public virtual int OrderId { get; set; }
        public virtual int LineNumber { get; set; }
        public virtual int ProductId { get; set; }
        public virtual string ProductName { get; set; }
        /// <summary>
        /// The name matches the Quantity rule in OnModelCreating, so the column is decimal(18,3).
        /// </summary>
        public virtual decimal Quantity { get; set; }
        public virtual decimal ProductPriceInclVat { get; set; }
        public virtual decimal ProductPriceExclVat { get; set; }
        public virtual decimal TotalProductPriceInclVat { get; set; }
        public virtual decimal TotalProductPriceExclVat { get; set; }
        public virtual decimal TotalVatAmount { get; set; }
        public virtual decimal? PurchasePrice { get; set; }
        /// <summary>
        /// A double, so the decimal-only Multiplier rule leaves it as a SQL float, while
        /// VatRatePercent below is a nullable decimal with default precision.
        /// </summary>
        public virtual double VatRateMultiplier { get; set; }
        public virtual decimal? VatRatePercent { get; set; }
        public virtual float? DiscountPercentage { get; set; }
        public virtual decimal? ProductDiscount { get; set; }
        public virtual decimal? TotalProductDiscount { get; set; }
        public virtual decimal SubTotal { get; set; }
        public virtual decimal VatAmount { get; set; }
        public virtual bool IsCombo { get; set; }
        public virtual int? ComboParentProductId { get; set; }
        public virtual bool ChildProductsOnReceipt { get; set; }
        public virtual Guid? CartIndexUuid { get; set; }
        public virtual string WeightUnit { get; set; }
        public virtual string Comment { get; set; }
        public virtual bool IsProductDefective { get; set; }
    }

    public class OrderPayments
    {
        [Key, DatabaseGenerated(DatabaseGeneratedOption.Identity)] public virtual int OrderPaymentId { get; set; }
        /// <summary>
        /// Linked to its order by this plain id, like OrderDetails, so the order must be saved
        /// first to obtain it.
        /// </summary>
        public virtual int OrderId { get; set; }
        public virtual int LineNumber { get; set; }
        public virtual int PaymentMethodId { get; set; }
        public virtual decimal Amount { get; set; }
        /// <summary>
        /// Amount is required while PaidAmount is nullable, so a payment line can be stored without
        /// a paid figure.
        /// </summary>
        public virtual decimal? PaidAmount { get; set; }
        public virtual string TerminalOperator { get; set; }
        public virtual string TerminalText { get; set; }
        public virtual string ReferenceNumber { get; set; }
        public virtual DateTime CreatedDateTime { get; set; }
        public virtual DateTime UpdatedDateTime { get; set; }
    }

    public class Waste
    {
        [Key, DatabaseGenerated(DatabaseGeneratedOption.Identity)] public virtual int WasteId { get; set; }
        public virtual int ProductId { get; set; }
        public virtual string ProductName { get; set; }
        /// <summary>
        /// Named Quantity, so it also gets decimal(18,3).
        /// </summary>
        public virtual decimal Quantity { get; set; }
        public virtual decimal PurchasePrice { get; set; }
        public virtual string DefectType { get; set; }
        public virtual string Comment { get; set; }
        /// <summary>
        /// OrderId is required while OrderUuid is nullable, so a waste record always carries an
        /// order id but may lack the Guid.
        /// </summary>
        public virtual int OrderId { get; set; }
        public virtual Guid? OrderUuid { get; set; }
        public virtual int PosId { get; set; }
        public virtual int CreatedBy { get; set; }
        public virtual DateTime CreatedDateTime { get; set; }
        public virtual bool IsSyncSuccess { get; set; }
        public virtual byte FailSyncAttemptCount { get; set; }
        public virtual DateTime? SyncAttemptDate { get; set; }
    }

    // Columns shared by the parked order lines received from the server and those parked on this till.
    public abstract class ParkedOrderLine
    {
        /// <summary>
        /// Because the base is ignored by the model, each derived table has its own identity: a
        /// ServerParkedOrders row and a ParkedOrders row can share an Id, while ParkedOrderUuid and
        /// RowNumberUuid do not depend on either table's counter.
        /// </summary>
        [Key, DatabaseGenerated(DatabaseGeneratedOption.Identity)] public virtual int Id { get; set; }
        public virtual Guid ParkedOrderUuid { get; set; }
        public virtual Guid RowNumberUuid { get; set; }
        public virtual Guid CartIndexUuid { get; set; }
        public virtual int TableId { get; set; }
        public virtual int PosId { get; set; }
        public virtual int? CustomerId { get; set; }
        /// <summary>
        /// A byte, so a parked order can number its lines only from 0 to 255, whereas OrderDetails
        /// uses int.
        /// </summary>
        public virtual byte LineNumber { get; set; }
        public virtual int ProductId { get; set; }
        public virtual string ProductName { get; set; }
        public virtual string Comment { get; set; }
        public virtual string WeightUnit { get; set; }
        /// <summary>
        /// Named Quantity, so both parked tables store it as decimal(18,3).
        /// </summary>
        public virtual decimal Quantity { get; set; }
        public virtual decimal ProductPriceInclVat { get; set; }
        public virtual decimal ProductPriceExclVat { get; set; }
        public virtual decimal TotalProductPriceInclVat { get; set; }
        public virtual decimal TotalProductPriceExclVat { get; set; }
        public virtual decimal TotalVatAmount { get; set; }
        public virtual decimal SubTotal { get; set; }
        public virtual decimal? PurchasePrice { get; set; }
        public virtual double VatRateMultiplier { get; set; }
        public virtual decimal? VatRatePercent { get; set; }
        public virtual float? DiscountPercentage { get; set; }
        public virtual decimal? ProductDiscount { get; set; }
        public virtual decimal? TotalProductDiscount { get; set; }
        public virtual decimal? NormalPriceInclVat { get; set; }
        public virtual decimal? NormalPriceExclVat { get; set; }
        public virtual decimal? TakeAwayPriceInclVat { get; set; }
        public virtual decimal? TakeAwayPriceExclVat { get; set; }
        public virtual decimal? OldProductPriceInclVat { get; set; }
        public virtual decimal? OldProductPriceExclVat { get; set; }
        public virtual decimal? SpecialProductPriceInclVat { get; set; }
        public virtual decimal? SpecialProductPriceExclVat { get; set; }
        public virtual int? ComboParentProductId { get; set; }
        public virtual bool IsCombo { get; set; }
        public virtual bool? IsCampaign { get; set; }
        public virtual bool IsConnectedProduct { get; set; }
        public virtual bool HasConnectedProduct { get; set; }
        public virtual bool? IsPerUnit { get; set; }
        public virtual bool? IsForce { get; set; }
        public virtual bool? IsEditable { get; set; }
        public virtual bool IsTakeAway { get; set; }
        public virtual bool IsPriceChanged { get; set; }
        public virtual bool IsLocked { get; set; }
        public virtual bool IsBonged { get; set; }
        public virtual bool IsPaymentDone { get; set; }
        public virtual bool IsActive { get; set; }
        public virtual bool IsDeleted { get; set; }
        public virtual int CreatedBy { get; set; }
        /// <summary>
        /// CreatedDateTime is a required datetime and must be set before saving; UpdatedDateTime
        /// may stay null.
        /// </summary>
        public virtual DateTime CreatedDateTime { get; set; }
        public virtual int? UpdatedBy { get; set; }
        public virtual DateTime? UpdatedDateTime { get; set; }
        /// <summary>
        /// The only sync column in both tables: ServerParkedOrders adds nothing, while ParkedOrders
        /// adds the failure count and attempt time below.
        /// </summary>
        public virtual bool IsSyncSuccess { get; set; }
    }

    /// <summary>
    /// Adds no members, so its table holds exactly the inherited columns.
    /// </summary>
    public class ServerParkedOrders : ParkedOrderLine
    {
    }

    public class ParkedOrders : ParkedOrderLine
    {
        /// <summary>
        /// A byte, so the failure count can only range from 0 to 255.
        /// </summary>
        public virtual byte FailSyncAttemptCount { get; set; }
        public virtual DateTime? SyncAttemptDate { get; set; }
    }
}
