/*
 * Product data holders: a combo line with unit and total prices, including and excluding VAT, for
 * regular and takeaway sale; links between products with flags; and per-department stock figures.
 * Two of the classes extend ApiResponse and carry lists of the item classes, so a list type and
 * its item type travel together. No class computes anything. Every total, VAT amount and rate is
 * stored exactly as set, so totals agree with unit prices and quantity only if the code filling
 * them makes them agree.
 */
using System;
using System.Collections.Generic;

namespace TelreVo.DTO
{
    public class ComboProductDTO
    {
        /// <summary>
        /// Fields without an access modifier are private by default, so the public properties are
        /// the only way to read or write them.
        /// </summary>
        int _comboProductId;
        int _parentProductId;
        int _childProductId;
        string _childProductName;
        decimal _purchasePrice;
        /// <summary>
        /// The total is set on its own and is not derived here from purchasePrice and quantity.
        /// </summary>
        decimal _totalPurchasePrice;
        decimal _productPriceExclVat;
        decimal _takeawayProductPriceExclVat;
        decimal _productPriceInclVat;
        decimal _takeawayProductPriceInclVat;
        /// <summary>
        /// Quantity is decimal rather than int, so fractional quantities can be stored.
        /// </summary>
        decimal _quantity;
        decimal _totalProductPriceExclVat;
        decimal _totalTakeawayProductPriceExclVat;
        decimal _totalProductPriceInclVat;
        decimal _totalTakeawayProductPriceInclVat;
        /// <summary>
        /// Rates are float while amounts are decimal. C# has no implicit conversion between the
        /// two, so arithmetic mixing them needs an explicit cast, and float values carry binary
        /// rounding.
        /// </summary>
        float _vatrateMultiplier;
        float _vatratePercent;
        decimal _vatAmount;
        decimal _totalVatAmount;
        /// <summary>
        /// Takeaway has its own rate, multiplier and VAT amounts, so they can differ from the
        /// regular ones.
        /// </summary>
        float _takeawayVatrateMultiplier;
        float _takeawayVatratePercent;
        decimal _takeawayVatAmount;
        decimal _totalTakeawayVatAmount;
        /// <summary>
        /// Both timestamps are nullable here, so an unset value reads as null.
        /// </summary>
        DateTime? _createdAt;
        DateTime? _updatedAt;

        public int comboProductId { get => _comboProductId; set => _comboProductId = value; }
        public int parentProductId { get => _parentProductId; set => _parentProductId = value; }
        public int childProductId { get => _childProductId; set => _childProductId = value; }
        public string childProductName { get => _childProductName; set => _childProductName = value; }
        public decimal purchasePrice { get => _purchasePrice; set => _purchasePrice = value; }
        public decimal totalPurchasePrice { get => _totalPurchasePrice; set => _totalPurchasePrice = value; }
        public decimal productPriceExclVat { get => _productPriceExclVat; set => _productPriceExclVat = value; }
        public decimal takeawayProductPriceExclVat { get => _takeawayProductPriceExclVat; set => _takeawayProductPriceExclVat = value; }
        public decimal productPriceInclVat { get => _productPriceInclVat; set => _productPriceInclVat = value; }
        public decimal takeawayProductPriceInclVat { get => _takeawayProductPriceInclVat; set => _takeawayProductPriceInclVat = value; }
        public decimal quantity { get => _quantity; set => _quantity = value; }
        public decimal totalProductPriceExclVat { get => _totalProductPriceExclVat; set => _totalProductPriceExclVat = value; }
        public decimal totalTakeawayProductPriceExclVat { get => _totalTakeawayProductPriceExclVat; set => _totalTakeawayProductPriceExclVat = value; }
        public decimal totalProductPriceInclVat { get => _totalProductPriceInclVat; set => _totalProductPriceInclVat = value; }
        public decimal totalTakeawayProductPriceInclVat { get => _totalTakeawayProductPriceInclVat; set => _totalTakeawayProductPriceInclVat = value; }
        public float vatrateMultiplier { get => _vatrateMultiplier; set => _vatrateMultiplier = value; }
        public float vatratePercent { get => _vatratePercent; set => _vatratePercent = value; }
        public decimal vatAmount { get => _vatAmount; set => _vatAmount = value; }
        public decimal totalVatAmount { get => _totalVatAmount; set => _totalVatAmount = value; }
        public float takeawayVatrateMultiplier { get => _takeawayVatrateMultiplier; set => _takeawayVatrateMultiplier = value; }
        public float takeawayVatratePercent { get => _takeawayVatratePercent; set => _takeawayVatratePercent = value; }
        public decimal takeawayVatAmount { get => _takeawayVatAmount; set => _takeawayVatAmount = value; }
        public decimal totalTakeawayVatAmount { get => _totalTakeawayVatAmount; set => _totalTakeawayVatAmount = value; }
        public DateTime? createdAt { get => _createdAt; set => _createdAt = value; }
        public DateTime? updatedAt { get => _updatedAt; set => _updatedAt = value; }
    }

    public class ConnectedProductsDTO
    {
        int _id;
        int _productId;
        int _connectedProductId;
        /// <summary>
        /// The four flags default to false until set, so a link that is never filled in reads as
        /// not per unit, not forced, not editable and not deleted.
        /// </summary>
        bool _isPerUnit;
        bool _isForce;
        bool _isEditable;
        bool _isDeleted;
        /// <summary>
        /// Unlike updatedAt, createdAt is not nullable, so an unset value reads as DateTime's
        /// default value rather than null.
        /// </summary>
        DateTime _createdAt;
        DateTime? _updatedAt;

        public int id { get => _id; set => _id = value; }
        public int productId { get => _productId; set => _productId = value; }
        public int connectedProductId { get => _connectedProductId; set => _connectedProductId = value; }
        public bool isPerUnit { get => _isPerUnit; set => _isPerUnit = value; }
        public bool isForce { get => _isForce; set => _isForce = value; }
        public bool isEditable { get => _isEditable; set => _isEditable = value; }
        public bool isDeleted { get => _isDeleted; set => _isDeleted = value; }
        public DateTime createdAt { get => _createdAt; set => _createdAt = value; }
        public DateTime? updatedAt { get => _updatedAt; set => _updatedAt = value; }
    }

    public class ConnectedProductsDTOClass : ApiResponse
    {
        /// <summary>
        /// The list reference is null until assigned, so readers must handle null as well as an
        /// empty list.
        /// </summary>
        private IList<ConnectedProductsDTO> _connected_products_details;

        public IList<ConnectedProductsDTO> connected_products_details { get => _connected_products_details; set => _connected_products_details = value; }
    }

    public class DepartmentStockDTO
    {
        int _departmentId;
        string _departmentName;
        /// <summary>
        /// Stock is held as decimal, so fractional and negative quantities are representable.
        /// </summary>
        decimal _stockQuantity;
        bool _departmentIsActive;
        bool _departmentIsDeleted;
        /// <summary>
        /// This flag is stored for each department entry, separately from the department's own
        /// active and deleted flags.
        /// </summary>
        bool _productIsActive;

        public int departmentId { get => _departmentId; set => _departmentId = value; }
        public string departmentName { get => _departmentName; set => _departmentName = value; }
        public decimal stockQuantity { get => _stockQuantity; set => _stockQuantity = value; }
        public bool departmentIsActive { get => _departmentIsActive; set => _departmentIsActive = value; }
        public bool departmentIsDeleted { get => _departmentIsDeleted; set => _departmentIsDeleted = value; }
        public bool productIsActive { get => _productIsActive; set => _productIsActive = value; }
    }

    public class DepartmentStockClass : ApiResponse
    {
        private IList<DepartmentStockDTO> _department_stock_information;
        private int _productId;
        /// <summary>
        /// Stock control is a single product-level flag held beside the per-department list rather
        /// than inside each entry.
        /// </summary>
        private bool _productStockControl;

        public IList<DepartmentStockDTO> department_stock_information { get => _department_stock_information; set => _department_stock_information = value; }
        public int productId { get => _productId; set => _productId = value; }
        public bool productStockControl { get => _productStockControl; set => _productStockControl = value; }
    }

}
