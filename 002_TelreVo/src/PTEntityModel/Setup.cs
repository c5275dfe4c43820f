/*
 * Entity Framework entity classes for the client database's setup data: per-table sync dates, the
 * client, departments, POS terminals with their modules and settings, payment types, users with
 * groups and permissions, support contacts, zip codes and journal events. Each class maps one
 * table, and [Key] marks its key. Rows refer to one another only through plain id columns such as
 * DepartmentId, PosId and UserGroupId. No class has navigation properties, so EF builds no
 * relationships, and any joining is left to the queries that read them.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace PTEntityModel
{
    /// <summary>
    /// Keyed by table name, at most 100 characters by StringLength, so each table has a single last
    /// sync date, and that date may be null.
    /// </summary>
    public class SyncDetails
    {
        [Key, StringLength(100)] public virtual string TableName { get; set; }
        public virtual DateTime? LastSyncDate { get; set; }
    }

    public class ClientDetails
    {
        /// <summary>
        /// A byte key only allows ids 0 to 255, so the table can hold at most 256 clients.
        /// </summary>
        [Key] public virtual byte ClientId { get; set; }
        public virtual string ClientName { get; set; }
        public virtual string ClientNumber { get; set; }
        public virtual string Address { get; set; }
        public virtual string ZipCode { get; set; }
        public virtual string Location { get; set; }
        public virtual string PhoneNumber { get; set; }
        public virtual string Email { get; set; }
        public virtual string Url { get; set; }
        public virtual string ClientImage { get; set; }
        public virtual string Comment { get; set; }
        /// <summary>
        /// IsActive and IsDeleted are separate columns, so a row can be marked deleted and still
        /// read as active; a filter has to test both flags.
        /// </summary>
        public virtual bool IsActive { get; set; }
        public virtual bool IsDeleted { get; set; }
    }

    public class DepartmentDetails
    {
        [Key] public virtual int DepartmentId { get; set; }
        public virtual string DepartmentName { get; set; }
        public virtual string CompanyName { get; set; }
        public virtual string OrgNumber { get; set; }
        public virtual string Type { get; set; }
        public virtual string Address { get; set; }
        public virtual string ZipCode { get; set; }
        public virtual string Location { get; set; }
        public virtual string PhoneNumber { get; set; }
        public virtual string Email { get; set; }
        public virtual string Url { get; set; }
        public virtual string DepartmentImage { get; set; }
        public virtual bool IsActive { get; set; }
        public virtual bool IsDeleted { get; set; }
        /// <summary>
        /// This is a flag on each row, and nothing in the model limits it to one department.
        /// </summary>
        public virtual bool IsCurrentDepartment { get; set; }
    }

    public class PosDetails
    {
        [Key] public virtual int PosId { get; set; }
        /// <summary>
        /// This is a plain id with no navigation property, so the model sets up no relationship to
        /// DepartmentDetails and doesn't check the value.
        /// </summary>
        public virtual int DepartmentId { get; set; }
        public virtual string PosName { get; set; }
        public virtual string PosNumber { get; set; }
        public virtual string PosDesign { get; set; }
        /// <summary>
        /// It is not a key: the model puts no uniqueness constraint on this column.
        /// </summary>
        public virtual string UniqueKey { get; set; }
        public virtual string Comments { get; set; }
        public virtual bool IsActive { get; set; }
        public virtual bool IsDeleted { get; set; }
    }

    public class PosModules
    {
        /// <summary>
        /// The string key (up to 100 characters) identifies a module, while ModuleId is an ordinary
        /// column the model doesn't require to be unique.
        /// </summary>
        [Key, StringLength(100)] public virtual string ModuleKey { get; set; }
        public virtual int ModuleId { get; set; }
        public virtual string ModuleName { get; set; }
        public virtual bool IsActive { get; set; }
        public virtual bool IsDeleted { get; set; }
    }

    public class PosSettings
    {
        /// <summary>
        /// It uses the same key name as PosDetails.PosId, so there is at most one settings row per
        /// PosId, though no attribute ties the two tables together.
        /// </summary>
        [Key] public virtual int PosId { get; set; }
        public virtual string ReceiptAction { get; set; }
        public virtual string ReceiptLogo { get; set; }
        public virtual bool UseCustomerDisplay { get; set; }
        public virtual string CustomerDisplayLine1 { get; set; }
        public virtual string CustomerDisplayLine2 { get; set; }
        public virtual bool AskPinNumber { get; set; }
        public virtual bool IsAllowAddCustomer { get; set; }
        public virtual bool IsAllowChangePrice { get; set; }
        public virtual string ReceiptBottomText { get; set; }
        public virtual string GiftCardBottomText { get; set; }
        public virtual string CreditNotesBottomText { get; set; }
        public virtual string TerminalOperator { get; set; }
        public virtual string PointConnectionType { get; set; }
        public virtual string PointConnectionValue { get; set; }
        public virtual int? PointLogLevel { get; set; }
        public virtual string CustomerDisplayModel { get; set; }
        public virtual string CustomerDisplayComPort { get; set; }
        /// <summary>
        /// The five kitchen printers are fixed slots in separate columns, so a sixth would need a
        /// new property and a new column.
        /// </summary>
        public virtual string KitchenPrinterIp1 { get; set; }
        public virtual string KitchenPrinterIp2 { get; set; }
        public virtual string KitchenPrinterIp3 { get; set; }
        public virtual string KitchenPrinterIp4 { get; set; }
        public virtual string KitchenPrinterIp5 { get; set; }
        public virtual string ReceiptPrinterIp { get; set; }
        public virtual string ReceiptPrinterPort { get; set; }
        public virtual bool IsDisplayCostPrice { get; set; }
        public virtual string LogoOption { get; set; }
        public virtual string AppVersion { get; set; }
        public virtual bool IsInvoicePayment { get; set; }
        public virtual bool DisableZReportIfActiveTable { get; set; }
        public virtual bool IsIntegratedTerminal { get; set; }
        public virtual bool IsManualTerminal { get; set; }
        public virtual bool IsIntegratedDrawer { get; set; }
        public virtual bool UseOsk { get; set; }
        public virtual bool DisableZReportIfHoldOrder { get; set; }
        public virtual string CashDrawerName { get; set; }
        public virtual string DrawerConnectionType { get; set; }
        public virtual string QuickPayMethod { get; set; }
        public virtual bool IsPrintNGo { get; set; }
        /// <summary>
        /// The Created fields are non-nullable and the Updated fields nullable, so a row that was
        /// never updated holds null in UpdatedDateTime and UpdatedBy.
        /// </summary>
        public virtual DateTime CreatedDateTime { get; set; }
        public virtual int CreatedBy { get; set; }
        public virtual DateTime? UpdatedDateTime { get; set; }
        public virtual int? UpdatedBy { get; set; }
        public virtual bool IsSyncSuccess { get; set; }
        /// <summary>
        /// A byte holds 0 to 255; in unchecked C# arithmetic, incrementing it at 255 wraps it to 0.
        /// </summary>
        public virtual byte FailSyncAttemptCount { get; set; }
        public virtual DateTime? SyncAttemptDate { get; set; }
    }

    public class PaymentTypes
    {
        [Key] public virtual byte PaymentTypeId { get; set; }
        public virtual string PaymentType { get; set; }
        public virtual string Comments { get; set; }
    }

    public class Permissions
    {
        [Key] public virtual int PermissionId { get; set; }
        public virtual string PermissionName { get; set; }
        public virtual bool IsActive { get; set; }
    }

    public class UserGroups
    {
        [Key] public virtual int UserGroupId { get; set; }
        public virtual string UserGroupName { get; set; }
        public virtual bool IsActive { get; set; }
        public virtual bool IsDeleted { get; set; }
    }

    public class UserGroupPermissions
    {
        /// <summary>
        /// A composite key on the pair, so each group and permission pair can be stored once. EF6
        /// needs Column(Order) to know the key order, here UserGroupId then PermissionId, and
        /// throws without it.
        /// </summary>
        [Key, Column(Order = 0)] public virtual int UserGroupId { get; set; }
        [Key, Column(Order = 1)] public virtual int PermissionId { get; set; }
    }

    public class Users
    {
        [Key] public virtual int UserId { get; set; }
        /// <summary>
        /// These group and department ids are plain columns with no navigation properties, so the
        /// model doesn't check them.
        /// </summary>
        public virtual int UserGroupId { get; set; }
        public virtual int DepartmentId { get; set; }
        public virtual string UserName { get; set; }
        public virtual string Password { get; set; }
        public virtual string FirstName { get; set; }
        public virtual string LastName { get; set; }
        public virtual string NameOnReceipt { get; set; }
        public virtual string SSN { get; set; }
        public virtual string Address { get; set; }
        public virtual string ZipCode { get; set; }
        public virtual string Location { get; set; }
        public virtual string PhoneNumber { get; set; }
        public virtual string Email { get; set; }
        public virtual string Url { get; set; }
        public virtual string Position { get; set; }
        public virtual string CardNumber { get; set; }
        public virtual string PinCode { get; set; }
        public virtual string UserImage { get; set; }
        public virtual bool IsActive { get; set; }
        public virtual bool IsDeleted { get; set; }
    }

    public class SASettings
    {
        [Key] public virtual int Id { get; set; }
        public virtual string Code { get; set; }
        public virtual bool IsActive { get; set; }
    }

    public class SupportContactDetails
    {
        [Key] public virtual int SupportContactDetailsId { get; set; }
        public virtual string SupportName { get; set; }
        public virtual string Phone { get; set; }
        public virtual string Email { get; set; }
    }

    public class ZipCode
    {
        [Key] public virtual int Id { get; set; }
        /// <summary>
        /// C# doesn't allow a member with the same name as its enclosing class, so the property is
        /// ZipCode1, and Column maps it back to the ZipCode column.
        /// </summary>
        [Column("ZipCode")] public virtual string ZipCode1 { get; set; }
        public virtual string City { get; set; }
    }

    public class JournalEvents
    {
        /// <summary>
        /// The string key is limited to 32 characters by StringLength.
        /// </summary>
        [Key, StringLength(32)] public virtual string EventId { get; set; }
        public virtual string EventType { get; set; }
        public virtual string EventText { get; set; }
        /// <summary>
        /// Date and time of day are kept in separate properties. EF maps TimeSpan to a SQL Server
        /// time column, which only holds 00:00 up to just under 24 hours, so a negative TimeSpan or
        /// one of a day or more can't be stored.
        /// </summary>
        public virtual DateTime EventDate { get; set; }
        public virtual TimeSpan EventTime { get; set; }
        public virtual string TransId { get; set; }
        public virtual string EmpId { get; set; }
        public virtual int PosId { get; set; }
    }
}
