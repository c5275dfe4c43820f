/*
 * Defines plain data holders for an order and its parts: lines, payments, gift cards, credit
 * notes, miscellaneous amounts and table entries, plus two classes that add a single gift card or
 * credit note to ApiResponse. Every property is a bare get/set over a private field, with no
 * validation, defaults or computed values, so whatever a caller or deserializer assigns is kept
 * exactly. No class declares a constructor, so each has the implicit parameterless one and starts
 * with value-type fields at their defaults and reference fields null. OrderDTO is the root and
 * nests the other types through lists and one CustomerDTO reference.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace TelreVo.DTO
{
    /// <summary>
    /// Root of the order graph. The collection fields are never created here, so after
    /// construction, or after deserializing JSON that omits them, order_details, payment_details
    /// and the other lists are null and readers must check before iterating.
    /// </summary>
    public class OrderDTO
    {
        private int _orderId;
        private int _posId;
        private int _posUserId;
        /// <summary>
        /// The including-VAT and excluding-VAT totals are stored independently of each other, of
        /// totalVat and of the line totals; nothing here keeps them consistent, so whoever fills
        /// the object must compute them together.
        /// </summary>
        private decimal _totalPriceIncludingVat;
        private decimal _totalPriceExcludingVat;
        /// <summary>
        /// Nullable, unlike the totals above, so an unset discount (null) stays distinguishable
        /// from a discount of zero.
        /// </summary>
        private decimal? _totalDiscount;
        /// <summary>
        /// A float rather than a decimal. C# will not mix float and decimal implicitly, so
        /// combining it with the amounts needs a cast such as
        /// (decimal)averageDiscountPercentage.Value. A float also carries only about seven
        /// significant digits.
        /// </summary>
        private float? _averageDiscountPercentage;
        private decimal? _roundOffAmount;
        private decimal _totalPay;
        private string _receiptNumber;
        private decimal _totalVat;
        private string _comments;
        private string _orderReference;
        /// <summary>
        /// Not nullable, so a value that is never assigned reads as DateTime.MinValue rather than
        /// null. The same holds for createdAt and updatedAt below.
        /// </summary>
        private DateTime _reportingDate;
        /// <summary>
        /// Nothing ties these three together: returnOrderNumber and returnOrderUuid can be set or
        /// left null whatever isReturn holds.
        /// </summary>
        private bool _isReturn;
        private string _returnOrderNumber;
        private Guid? _returnOrderUuid;
        private bool _isTakeaway;
        private Guid _orderUuid;
        /// <summary>
        /// byte? limits the count to 0–255, or null when it is not set.
        /// </summary>
        private byte? _receiptCopyCount;
        private DateTime _createdAt;
        private DateTime _updatedAt;
        /// <summary>
        /// Backing fields whose names differ from the public properties, for example _payment backs
        /// payment_details. A serializer working on public members sees only the property names.
        /// </summary>
        private IList<OrderDetailsDTO> _orderDetails;
        private IList<PaymentDTO> _payment;
        private IList<OrderMiscDTO> _orderMisc;
        private IList<GiftCardDTO> _giftCard;
        private IList<CreditNotesDTO> _creditNotes;
        private CustomerDTO _customer;
        private IList<OrderTableMiscDTO> _orderTableMisc;
        private string _receiptType;
        private string _receiptTypeValue;
        private string _returnPaymentDescription;
        private string _orderHandlingReceiptNumber;

        /// <summary>
        /// Properties are camelCase except ReceiptCopyCount, and the collections are snake_case. No
        /// JsonProperty attributes are applied, so with Newtonsoft.Json's default settings these
        /// exact names become the JSON keys.
        /// </summary>
        public int orderId
        {
            get { return _orderId; }
            set { _orderId = value; }
        }

        public int posId
        {
            get { return _posId; }
            set { _posId = value; }
        }

        public int posUserId
        {
            get { return _posUserId; }
            set { _posUserId = value; }
        }

        public decimal totalPriceIncludingVat
        {
            get { return _totalPriceIncludingVat; }
            set { _totalPriceIncludingVat = value; }
        }

        public decimal totalPriceExcludingVat
        {
            get { return _totalPriceExcludingVat; }
            set { _totalPriceExcludingVat = value; }
        }

        public decimal? totalDiscount
        {
            get { return _totalDiscount; }
            set { _totalDiscount = value; }
        }

        public float? averageDiscountPercentage
        {
            get { return _averageDiscountPercentage; }
            set { _averageDiscountPercentage = value; }
        }

        public decimal? roundOffAmount
        {
            get { return _roundOffAmount; }
            set { _roundOffAmount = value; }
        }

        public decimal totalPay
        {
            get { return _totalPay; }
            set { _totalPay = value; }
        }

        public string receiptNumber
        {
            get { return _receiptNumber; }
            set { _receiptNumber = value; }
        }

        public decimal totalVat
        {
            get { return _totalVat; }
            set { _totalVat = value; }
        }

        public string comments
        {
            get { return _comments; }
            set { _comments = value; }
        }

        public string orderReference
        {
            get { return _orderReference; }
            set { _orderReference = value; }
        }

        public DateTime reportingDate
        {
            get { return _reportingDate; }
            set { _reportingDate = value; }
        }

        public bool isReturn
        {
            get { return _isReturn; }
            set { _isReturn = value; }
        }

        public string returnOrderNumber
        {
            get { return _returnOrderNumber; }
            set { _returnOrderNumber = value; }
        }

        public Guid? returnOrderUuid
        {
            get { return _returnOrderUuid; }
            set { _returnOrderUuid = value; }
        }

        public bool isTakeaway
        {
            get { return _isTakeaway; }
            set { _isTakeaway = value; }
        }

        public Guid orderUuid
        {
            get { return _orderUuid; }
            set { _orderUuid = value; }
        }

        /// <summary>
        /// PascalCase, unlike its neighbours, so default Newtonsoft.Json serialization writes the
        /// key "ReceiptCopyCount". Reading still accepts a camelCase key, because Newtonsoft.Json
        /// falls back to a case-insensitive name match when deserializing.
        /// </summary>
        public byte? ReceiptCopyCount
        {
            get { return _receiptCopyCount; }
            set { _receiptCopyCount = value; }
        }

        public DateTime createdAt
        {
            get { return _createdAt; }
            set { _createdAt = value; }
        }
        public DateTime updatedAt
        {
            get { return _updatedAt; }
            set { _updatedAt = value; }
        }

        /// <summary>
        /// Renaming any of these snake_case properties changes the JSON key, for example
        /// "order_details" or "payment_details", and with it the wire format.
        /// </summary>
        public IList<OrderDetailsDTO> order_details
        {
            get { return _orderDetails; }
            set { _orderDetails = value; }
        }

        public IList<PaymentDTO> payment_details
        {
            get { return _payment; }
            set { _payment = value; }
        }

        public IList<OrderMiscDTO> order_misc
        {
            get { return _orderMisc; }
            set { _orderMisc = value; }
        }

        /// <summary>
        /// A list of gift cards here, whereas PaymentDTO.giftcard_info and
        /// GiftCardClass.giftcard_info hold a single object under the same name.
        /// </summary>
        public IList<GiftCardDTO> giftcard_info
        {
            get { return _giftCard; }
            set { _giftCard = value; }
        }
        public IList<CreditNotesDTO> creditnote_info
        {
            get { return _creditNotes; }
            set { _creditNotes = value; }
        }
        /// <summary>
        /// A single object rather than a list, and null unless assigned.
        /// </summary>
        public CustomerDTO customer_info
        {
            get { return _customer; }
            set { _customer = value; }
        }
        public IList<OrderTableMiscDTO> order_table_misc
        {
            get { return _orderTableMisc; }
            set { _orderTableMisc = value; }
        }

        public string receiptType
        {
            get { return _receiptType; }
            set { _receiptType = value; }
        }
        public string receiptTypeValue
        {
            get { return _receiptTypeValue; }
            set { _receiptTypeValue = value; }
        }
        public string returnPaymentDescription
        {
            get { return _returnPaymentDescription; }
            set { _returnPaymentDescription = value; }
        }
        public string orderHandlingReceiptNumber
        {
            get { return _orderHandlingReceiptNumber; }
            set { _orderHandlingReceiptNumber = value; }
        }
    }

    /// <summary>
    /// One order line. orderId and lineNumber are plain ints, with no check that they match the
    /// owning OrderDTO or are unique within its list.
    /// </summary>
    public class OrderDetailsDTO
    {
        private int _orderId;
        private int _lineNumber;
        private int _productId;
        private string _productName;
        /// <summary>
        /// A decimal rather than an int, so fractional quantities such as 0.25 can be stored.
        /// weightUnit is a separate free string.
        /// </summary>
        private decimal _quantity;
        private decimal _productPriceIncludingVat;
        private decimal _productPriceExcludingVat;
        /// <summary>
        /// Per-unit prices and line totals are independent fields. Setting quantity 2 and
        /// productPriceIncludingVat 10.00 does not make totalProductPriceIncludingVat 20.00; the
        /// caller must set it.
        /// </summary>
        private decimal _totalProductPriceIncludingVat;

        private decimal _totalProductPriceExcludingVat;
        private decimal _totalVatAmount;
        private decimal? _purchasePrice;
        /// <summary>
        /// The only double in the class, beside a decimal? vatratePercent. Multiplying a decimal
        /// price by it needs a cast such as price * (decimal)vatrateMultiplier, and the double may
        /// carry binary rounding error that the decimal fields avoid.
        /// </summary>
        private double _vatrateMultiplier;
        private decimal? _vatratePercent;
        private float? _discountPercentage;
        private decimal? _productDiscount;
        private decimal? _totalProductDiscount;
        private decimal _subTotal;
        private decimal _vatAmount;
        private bool _isCombo;
        /// <summary>
        /// A nullable int, so it can be left unset. Nothing here relates it to isCombo or
        /// childProductsOnReceipt, or checks that it matches any productId in the same order.
        /// </summary>
        private int? _comboParentProductId;
        private bool _childProductsOnReceipt;
        private Guid? _cartIndexUuid;
        private string _weightUnit;

        /// <summary>
        /// The free-text comment and the defect flag have no defaults beyond null and false.
        /// </summary>
        private string _comment;
        private bool _isProductDefective;

        public int orderId
        {
            get { return _orderId; }
            set { _orderId = value; }
        }

        public int lineNumber
        {
            get { return _lineNumber; }
            set { _lineNumber = value; }
        }

        public int productId
        {
            get { return _productId; }
            set { _productId = value; }
        }

        public string productName
        {
            get { return _productName; }
            set { _productName = value; }
        }

        public decimal quantity
        {
            get { return _quantity; }
            set { _quantity = value; }
        }

        public decimal productPriceIncludingVat
        {
            get { return _productPriceIncludingVat; }
            set { _productPriceIncludingVat = value; }
        }

        public decimal productPriceExcludingVat
        {
            get { return _productPriceExcludingVat; }
            set { _productPriceExcludingVat = value; }
        }

        public decimal totalProductPriceIncludingVat
        {
            get { return _totalProductPriceIncludingVat; }
            set { _totalProductPriceIncludingVat = value; }
        }

        public decimal totalProductPriceExcludingVat
        {
            get { return _totalProductPriceExcludingVat; }
            set { _totalProductPriceExcludingVat = value; }
        }

        public decimal totalVatAmount
        {
            get { return _totalVatAmount; }
            set { _totalVatAmount = value; }
        }

        public decimal? purchasePrice
        {
            get { return _purchasePrice; }
            set { _purchasePrice = value; }
        }

        public double vatrateMultiplier
        {
            get { return _vatrateMultiplier; }
            set { _vatrateMultiplier = value; }
        }

        public decimal? vatratePercent
        {
            get { return _vatratePercent; }
            set { _vatratePercent = value; }
        }

        public float? discountPercentage
        {
            get { return _discountPercentage; }
            set { _discountPercentage = value; }
        }

        public decimal? productDiscount
        {
            get { return _productDiscount; }
            set { _productDiscount = value; }
        }

        public decimal? totalProductDiscount
        {
            get { return _totalProductDiscount; }
            set { _totalProductDiscount = value; }
        }

        public decimal subTotal
        {
            get { return _subTotal; }
            set { _subTotal = value; }
        }

        public decimal vatAmount
        {
            get { return _vatAmount; }
            set { _vatAmount = value; }
        }

        public bool isCombo
        {
            get { return _isCombo; }
            set { _isCombo = value; }
        }

        public int? comboParentProductId
        {
            get { return _comboParentProductId; }
            set { _comboParentProductId = value; }
        }

        public bool childProductsOnReceipt
        {
            get { return _childProductsOnReceipt; }
            set { _childProductsOnReceipt = value; }
        }

        public Guid? cartIndexUuid
        {
            get { return _cartIndexUuid; }
            set { _cartIndexUuid = value; }
        }

        public string weightUnit
        {
            get { return _weightUnit; }
            set { _weightUnit = value; }
        }

        public string comment
        {
            get { return _comment; }
            set { _comment = value; }
        }

        public bool isProductDefective
        {
            get { return _isProductDefective; }
            set { _isProductDefective = value; }
        }
    }

    /// <summary>
    /// One payment entry. amount is not nullable, but paidAmount is decimal?, so a payload that
    /// omits paidAmount yields null while a missing amount yields 0.
    /// </summary>
    public class PaymentDTO
    {
        private int _orderId;
        private int _lineNumber;
        private int _paymentMethodId;
        private decimal _amount;
        private decimal? _paidAmount;
        private string _terminalOperator;
        private string _terminalText;
        private string _referenceNumber;
        /// <summary>
        /// Each payment holds at most one gift card and one credit note object, while OrderDTO
        /// holds lists of both types. Nothing here links a payment's objects to the entries in
        /// those lists.
        /// </summary>
        private GiftCardDTO _giftCardInfo;
        private CreditNotesDTO _creditNoteInfo;
        /// <summary>
        /// Non-nullable timestamps here, unlike the nullable createdAt and updatedAt in GiftCardDTO
        /// and CreditNotesDTO.
        /// </summary>
        private DateTime _createdAt;
        private DateTime _updatedAt;
        public int orderId
        {
            get { return _orderId; }
            set { _orderId = value; }
        }

        public int lineNumber
        {
            get { return _lineNumber; }
            set { _lineNumber = value; }
        }

        public int paymentMethodId
        {
            get { return _paymentMethodId; }
            set { _paymentMethodId = value; }
        }

        public decimal amount
        {
            get { return _amount; }
            set { _amount = value; }
        }

        public decimal? paidAmount
        {
            get { return _paidAmount; }
            set { _paidAmount = value; }
        }

        public string terminalOperator
        {
            get { return _terminalOperator; }
            set { _terminalOperator = value; }
        }

        public string terminalText
        {
            get { return _terminalText; }
            set { _terminalText = value; }
        }

        public string referenceNumber
        {
            get { return _referenceNumber; }
            set { _referenceNumber = value; }
        }

        public GiftCardDTO giftcard_info
        {
            get { return _giftCardInfo; }
            set { _giftCardInfo = value; }
        }

        public CreditNotesDTO creditnote_info
        {
            get { return _creditNoteInfo; }
            set { _creditNoteInfo = value; }
        }

        public DateTime createdAt
        {
            get { return _createdAt; }
            set { _createdAt = value; }
        }

        public DateTime updatedAt
        {
            get { return _updatedAt; }
            set { _updatedAt = value; }
        }
    }

    /// <summary>
    /// In this class createdAt and updatedAt are nullable but expiryDate is not, so an absent
    /// expiry reads as DateTime.MinValue rather than null.
    /// </summary>
    public class GiftCardDTO
    {
        private string _giftCardNumber;
        /// <summary>
        /// originalAmount and restAmount are stored separately; nothing keeps restAmount within 0
        /// and originalAmount.
        /// </summary>
        private decimal _originalAmount;
        private decimal _restAmount;
        private DateTime _expiryDate;
        private string _title;
        private int _posId;
        private Guid _orderUuid;
        private DateTime? _createdAt;
        /// <summary>
        /// createdBy is a plain int, so 0 stands for unset, while updatedBy is int? and can be
        /// null.
        /// </summary>
        private int _createdBy;
        private DateTime? _updatedAt;
        private int? _updatedBy;
        private string _comment;
        /// <summary>
        /// Nullable, and present here but absent from CreditNotesDTO.
        /// </summary>
        private int? _lineNumber;

        public string giftCardNumber
        {
            get { return _giftCardNumber; }
            set { _giftCardNumber = value; }
        }

        public decimal originalAmount
        {
            get { return _originalAmount; }
            set { _originalAmount = value; }
        }

        public decimal restAmount
        {
            get { return _restAmount; }
            set { _restAmount = value; }
        }

        public DateTime expiryDate
        {
            get { return _expiryDate; }
            set { _expiryDate = value; }
        }

        public string title
        {
            get { return _title; }
            set { _title = value; }
        }

        public int posId
        {
            get { return _posId; }
            set { _posId = value; }
        }

        public Guid orderUuid
        {
            get { return _orderUuid; }
            set { _orderUuid = value; }
        }

        public DateTime? createdAt
        {
            get { return _createdAt; }
            set { _createdAt = value; }
        }

        public int createdBy
        {
            get { return _createdBy; }
            set { _createdBy = value; }
        }

        public DateTime? updatedAt
        {
            get { return _updatedAt; }
            set { _updatedAt = value; }
        }

        public int? updatedBy
        {
            get { return _updatedBy; }
            set { _updatedBy = value; }
        }

        public string comment
        {
            get { return _comment; }
            set { _comment = value; }
        }

        public int? lineNumber
        {
            get { return _lineNumber; }
            set { _lineNumber = value; }
        }
    }

    /// <summary>
    /// Adds one giftcard_info object to whatever ApiResponse carries, so a response deserialized
    /// into this type exposes both the base members and the nested gift card.
    /// </summary>
    public class GiftCardClass : ApiResponse
    {
        private GiftCardDTO _giftcard_info;
        public GiftCardDTO giftcard_info
        {
            get { return _giftcard_info; }
            set { _giftcard_info = value; }
        }
    }

    /// <summary>
    /// Same shape as GiftCardDTO, with creditNoteNumber in place of giftCardNumber but without
    /// comment and lineNumber. Code that maps between the two types must handle those two fields
    /// separately.
    /// </summary>
    public class CreditNotesDTO
    {
        private string _creditNoteNumber;
        private decimal _originalAmount;
        private decimal _restAmount;
        private DateTime _expiryDate;
        private string _title;
        private int _posId;
        private Guid _orderUuid;
        private DateTime? _createdAt;
        private int _createdBy;
        private DateTime? _updatedAt;
        private int? _updatedBy;

        public string creditNoteNumber
        {
            get { return _creditNoteNumber; }
            set { _creditNoteNumber = value; }
        }

        public decimal originalAmount
        {
            get { return _originalAmount; }
            set { _originalAmount = value; }
        }

        public decimal restAmount
        {
            get { return _restAmount; }
            set { _restAmount = value; }
        }

        public DateTime expiryDate
        {
            get { return _expiryDate; }
            set { _expiryDate = value; }
        }

        public string title
        {
            get { return _title; }
            set { _title = value; }
        }

        public int posId
        {
            get { return _posId; }
            set { _posId = value; }
        }

        public Guid orderUuid
        {
            get { return _orderUuid; }
            set { _orderUuid = value; }
        }

        public DateTime? createdAt
        {
            get { return _createdAt; }
            set { _createdAt = value; }
        }

        public int createdBy
        {
            get { return _createdBy; }
            set { _createdBy = value; }
        }

        public DateTime? updatedAt
        {
            get { return _updatedAt; }
            set { _updatedAt = value; }
        }

        public int? updatedBy
        {
            get { return _updatedBy; }
            set { _updatedBy = value; }
        }
    }

    /// <summary>
    /// Counterpart of GiftCardClass: it adds one creditnote_info object to ApiResponse, where
    /// OrderDTO holds a list under the same key.
    /// </summary>
    public class CreditNotesClass : ApiResponse
    {
        private CreditNotesDTO _creditnote_info;
        public CreditNotesDTO creditnote_info
        {
            get { return _creditnote_info; }
            set { _creditnote_info = value; }
        }
    }

    /// <summary>
    /// type is a free string and amount a decimal. No set of allowed type values is enforced, and
    /// the == operator on strings compares case-sensitively.
    /// </summary>
    public class OrderMiscDTO
    {
        private int _orderMiscId;
        private int _orderId;
        private string _type;
        private decimal _amount;

        public int orderMiscId
        {
            get { return _orderMiscId; }
            set { _orderMiscId = value; }
        }

        public int orderId
        {
            get { return _orderId; }
            set { _orderId = value; }
        }

        public string type
        {
            get { return _type; }
            set { _type = value; }
        }

        public decimal amount
        {
            get { return _amount; }
            set { _amount = value; }
        }
    }

    /// <summary>
    /// Holds only ints, none nullable, so a zero in any id cannot be told apart from a value that
    /// was never set.
    /// </summary>
    public class OrderTableMiscDTO
    {
        private int _orderTableMiscId;
        private int _orderId;
        private int _roomId;
        private int _tableId;

        public int orderTableMiscId
        {
            get { return _orderTableMiscId; }
            set { _orderTableMiscId = value; }
        }

        public int orderId
        {
            get { return _orderId; }
            set { _orderId = value; }
        }

        public int roomId
        {
            get { return _roomId; }
            set { _roomId = value; }
        }

        public int tableId
        {
            get { return _tableId; }
            set { _tableId = value; }
        }
    }
}
