/*
 * Defines plain data holders for point-of-sale settings, login history, stock updates, licensing,
 * customers and departments. They have only public get/set properties and no behavior. Some
 * classes wrap a single DTO or a list of DTOs in one property. Those deriving from ApiResponse add
 * reply fields such as ids or a stock figure on top of that base. The types are linked only by
 * containment, so a record travels inside its wrapper class.
 */
using PTEntityModel;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace TelreVo.DTO
{
    #region DTO for Department

    /// <summary>
    /// Holds one terminal's settings, keyed by posSettingsId and tied to a terminal by posId. Bool
    /// members default to false and int members to zero when never set. Nullable members such as
    /// pointLogLevel and the audit fields stay null instead, so only those can show that a value
    /// was never set.
    /// </summary>
    public class PosSettingsDTO
    {
        public int posSettingsId { get; set; }

        public int posId { get; set; }

        public string receiptAction { get; set; }

        public string receiptLogo { get; set; }

        public bool useCustomerDisplay { get; set; }

        public string customerDisplayLine1 { get; set; }

        public string customerDisplayLine2 { get; set; }

        public bool askPinNumber { get; set; }

        public bool isAllowAddCustomer { get; set; }

        public bool isAllowChangePrice { get; set; }

        public string receiptBottomText { get; set; }

        public string giftCardBottomText { get; set; }

        public string creditNotesBottomText { get; set; }

        public string terminalOperator { get; set; }

        public string pointConnectionType { get; set; }

        public string pointConnectionValue { get; set; }

        public int? pointLogLevel { get; set; }

        public string customerDisplayModel { get; set; }

        public string customerDisplayComPort { get; set; }

        public DateTime? createdAt { get; set; }

        public int? createdBy { get; set; }

        public DateTime? updatedAt { get; set; }

        public int? updatedBy { get; set; }

        /// <summary>
        /// The five kitchen printer addresses are separate string properties rather than a
        /// collection, so code that handles them must name each one.
        /// </summary>
        public string kitchenPrinterIp1 { get; set; }

        public string kitchenPrinterIp2 { get; set; }

        public string kitchenPrinterIp3 { get; set; }

        public string kitchenPrinterIp4 { get; set; }

        public string kitchenPrinterIp5 { get; set; }

        public string receiptPrinterIp { get; set; }

        /// <summary>
        /// The port is kept as a string, so any code that needs a number has to parse it.
        /// </summary>
        public string receiptPrinterPort { get; set; }
        public bool isDisplayCostPrice { get; set; }

        public string logoOption { get; set; }

        public string appVersion { get; set; }

        public bool isInvoicePayment { get; set; }

        public bool disableZReportIfActiveTable { get; set; }

        public bool isIntegratedTerminal { get; set; }

        public bool isManualTerminal { get; set; }

        public bool isIntegratedDrawer { get; set; }

        public bool useOsk { get; set; }

        public bool disableZReportIfHoldOrder { get; set; }

        public string cashDrawerName { get; set; }

        public string drawerConnectionType { get; set; }

        public string quickPayMethod { get; set; }

        public bool isPrintNGo { get; set; }
    }

    public class PosSettingsClass
    {
        /// <summary>
        /// This is null until assigned, so readers of the wrapper should check it before reading
        /// settings.
        /// </summary>
        public PosSettingsDTO posSettingsData { get; set; }
    }

    public class LoginHistoryDTO
    {
        /// <summary>
        /// This local id is a non-nullable long. serverLoginHistoryId, by contrast, is nullable,
        /// and it has the same type as the field in LoginHistoryClassResponse, so a response value
        /// can be copied straight across.
        /// </summary>
        public long loginHistoryId { get; set; }

        public Nullable<long> serverLoginHistoryId { get; set; }

        public string loginStatus { get; set; }

        public string ipAddress { get; set; }

        public Guid loginHistoryUuid { get; set; }

        public int posUserId { get; set; }

        public int posId { get; set; }

        public DateTime? fromDateTime { get; set; }

        public DateTime? toDateTime { get; set; }

    }

    public class LoginHistoryClass
    {
        /// <summary>
        /// The property name is posUserActivity even though it holds a LoginHistoryDTO, and code
        /// that reads the wrapper must use that name.
        /// </summary>
        public LoginHistoryDTO posUserActivity { get; set; }
    }

    public class LoginHistoryClassResponse : ApiResponse
    {
        public Nullable<long> serverLoginHistoryId { get; set; }
    }

    public class ProductStockUpdateDTO
    {
        public int productId { get; set; }

        /// <summary>
        /// Quantity is a decimal, matching stockQuantity in ProductStockUpdateClass, so fractional
        /// amounts pass through without conversion.
        /// </summary>
        public decimal quantity { get; set; }
    }

    public class ProductStockUpdateClass : ApiResponse
    {
        public decimal stockQuantity { get; set; }
    }

    public class LicenseResponseDTO
    {
        public string[] message { get; set; }

        public bool status { get; set; }


    }

    /// <summary>
    /// Repeats status and the message array from LicenseResponseDTO and adds a code, an
    /// unauthorized flag and names. It does not derive from ApiResponse, so it can't be handled as
    /// one.
    /// </summary>
    public class LicenseResponseClass
    {
        public bool status { get; set; }

        public int code { get; set; }
        public string[] message { get; set; }
        public bool isUnauthorized { get; set; }

        public string clientName { get; set; }

        public string departmentName { get; set; }
    }


    public class CustomerDTO
    {
        /// <summary>
        /// The int customerId and the Guid customerUuid have the same types as customer_id and
        /// customer_uuid in CustomersReponse, so a reply can fill both directly.
        /// </summary>
        public int customerId { get; set; }

        public string name { get; set; }

        public string address { get; set; }

        public string zip { get; set; }

        public string location { get; set; }

        public string phoneNumber { get; set; }

        public string email { get; set; }

        public Guid customerUuid { get; set; }

        public bool isActive { get; set; }

        public bool isDeleted { get; set; }
        public DateTime? createdAt { get; set; }
        public int? createdBy { get; set; }
        public DateTime? updatedAt { get; set; }
        public int? updatedBy { get; set; }
    }
    public class CustomersListClass
    {
        /// <summary>
        /// The list is null until assigned, so iterating it without a check throws.
        /// </summary>
        public IList<CustomerDTO> customerData { get; set; }
    }

    public class CustomerInfoClass : ApiResponse
    {
        public CustomerDTO customer_info { get; set; }
    }

    public class ReceiveCustomersListClass : ApiResponse
    {
        public IList<CustomerDTO> customers { get; set; }
    }

    public class CustomersReponse : ApiResponse
    {
        public int customer_id { get; set; }
        public Guid customer_uuid { get; set; }
    }

    /// <summary>
    /// Unlike CustomerDTO, this class keeps createdAt and updatedAt but has no createdBy or
    /// updatedBy. It also carries updatedStatus alongside isActive and isDeleted.
    /// </summary>
    public class DepartmentDTO
    {
        public int departmentId { get; set; }

        public string departmentName { get; set; }

        public string companyName { get; set; }

        public string type { get; set; }

        public string companyNumber { get; set; }

        public string address { get; set; }

        public string zip { get; set; }

        public string location { get; set; }

        public string phoneNumber { get; set; }

        public string email { get; set; }

        public string url { get; set; }

        public bool isActive { get; set; }

        public bool isDeleted { get; set; }

        public bool updatedStatus { get; set; }

        public DateTime? createdAt { get; set; }

        public DateTime? updatedAt { get; set; }

        public string departmentImage { get; set; }

        public string departmentImageUrl { get; set; }
    }

    public class DepartmentClass : ApiResponse
    {
        public DepartmentDTO department_info { get; set; }
    }
    #endregion
}
