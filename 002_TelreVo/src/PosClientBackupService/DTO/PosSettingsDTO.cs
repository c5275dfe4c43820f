using System;

namespace TelreVo.DTO
{
    /// <summary>
    /// POS settings data transfer object
    /// </summary>
    public class PosSettingsDTO
    {
        /// <summary>
        /// POS machine id
        /// </summary>
        public int posId { get; set; }

        /// <summary>
        /// Receipt action
        /// </summary>
        public string receiptAction { get; set; }

        /// <summary>
        /// Receipt logo
        /// </summary>
        public string receiptLogo { get; set; }

        /// <summary>
        /// Whether customer display is used
        /// </summary>
        public bool useCustomerDisplay { get; set; }

        /// <summary>
        /// Customer display line 1
        /// </summary>
        public string customerDisplayLine1 { get; set; }

        /// <summary>
        /// Customer display line 2
        /// </summary>
        public string customerDisplayLine2 { get; set; }

        /// <summary>
        /// Whether ask pin number
        /// </summary>
        public bool askPinNumber { get; set; }

        /// <summary>
        /// Whether allowed to add customer
        /// </summary>
        public bool isAllowAddCustomer { get; set; }

        /// <summary>
        /// Whether allowed to change price
        /// </summary>
        public bool isAllowChangePrice { get; set; }

        /// <summary>
        /// Receipt bottom text
        /// </summary>
        public string receiptBottomText { get; set; }

        /// <summary>
        /// Gift card bottom text
        /// </summary>
        public string giftCardBottomText { get; set; }

        /// <summary>
        /// Credit notes bottom text
        /// </summary>
        public string creditNotesBottomText { get; set; }

        /// <summary>
        /// Terminal operator
        /// </summary>
        public string terminalOperator { get; set; }

        /// <summary>
        /// Point connection type
        /// </summary>
        public string pointConnectionType { get; set; }

        /// <summary>
        /// Point connection value
        /// </summary>
        public string pointConnectionValue { get; set; }

        /// <summary>
        /// Point log level
        /// </summary>
        public int? pointLogLevel { get; set; }

        /// <summary>
        /// Customer display model
        /// </summary>
        public string customerDisplayModel { get; set; }

        /// <summary>
        /// Customer display com port
        /// </summary>
        public string customerDisplayComPort { get; set; }

        /// <summary>
        /// Created at
        /// </summary>
        public DateTime? createdAt { get; set; }

        /// <summary>
        /// Created by
        /// </summary>
        public int? createdBy { get; set; }

        /// <summary>
        /// Updated at
        /// </summary>
        public DateTime? updatedAt { get; set; }

        /// <summary>
        /// Updated by
        /// </summary>
        public int? updatedBy { get; set; }

        /// <summary>
        /// Kitchen printer ip 1
        /// </summary>
        public string kitchenPrinterIp1 { get; set; }

        /// <summary>
        /// Kitchen printer ip 2
        /// </summary>
        public string kitchenPrinterIp2 { get; set; }

        /// <summary>
        /// Kitchen printer ip 3
        /// </summary>
        public string kitchenPrinterIp3 { get; set; }

        /// <summary>
        /// Kitchen printer ip 4
        /// </summary>
        public string kitchenPrinterIp4 { get; set; }

        /// <summary>
        /// Kitchen printer ip 5
        /// </summary>
        public string kitchenPrinterIp5 { get; set; }

        /// <summary>
        /// Receipt printer ip
        /// </summary>
        public string receiptPrinterIp { get; set; }

        /// <summary>
        /// Receipt printer port
        /// </summary>
        public string receiptPrinterPort { get; set; }

        /// <summary>
        /// Whether cost price is displayed
        /// </summary>
        public bool isDisplayCostPrice { get; set; }

        /// <summary>
        /// Logo option
        /// </summary>
        public string logoOption { get; set; }

        /// <summary>
        /// App version
        /// </summary>
        public string appVersion { get; set; }

        /// <summary>
        /// Whether invoice payment is allowed
        /// </summary>
        public bool isInvoicePayment { get; set; }

        /// <summary>
        /// Whether disable Z report if active table
        /// </summary>
        public bool disableZReportIfActiveTable { get; set; }

        /// <summary>
        /// Whether integrated terminal
        /// </summary>
        public bool isIntegratedTerminal { get; set; }

        /// <summary>
        /// Whether manual terminal
        /// </summary>
        public bool isManualTerminal { get; set; }

        /// <summary>
        /// Whether integrated drawer
        /// </summary>
        public bool isIntegratedDrawer { get; set; }

        /// <summary>
        /// Whether use OSK
        /// </summary>
        public bool useOsk { get; set; }

        /// <summary>
        /// Whether disable Z report if hold order
        /// </summary>
        public bool disableZReportIfHoldOrder { get; set; }

        /// <summary>
        /// Cash drawer name
        /// </summary>
        public string cashDrawerName { get; set; }

        /// <summary>
        /// Drawer connection type
        /// </summary>
        public string drawerConnectionType { get; set; }

        /// <summary>
        /// Quick pay method
        /// </summary>
        public string quickPayMethod { get; set; }

        /// <summary>
        /// Whether print and go
        /// </summary>
        public bool isPrintNGo { get; set; }
    }
}
