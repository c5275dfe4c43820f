/*
 * Data shapes for parked orders. ParkedOrderDTO describes one product row of a parked order: a
 * lineNumber with product, price, VAT, discount, status-flag and audit fields, grouped under
 * parkedOrderUuid. The wrapper types either group such rows or, for the ApiResponse subclasses,
 * return them or a bare uuid. No logic runs here; values are only stored.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace TelreVo.DTO
{
    public class ParkedOrderDTO
    {
        /// <summary>
        /// These are non-nullable ints, so a new instance holds 0 until they are set, with no null
        /// to mark them as missing.
        /// </summary>
        public int tableId { get; set; }
        public int posId { get; set; }
        public Guid parkedOrderUuid { get; set; }
        /// <summary>
        /// Nullable, so null can mean no customer, kept apart from an id of 0.
        /// </summary>
        public int? customerId { get; set; }
        public int lineNumber { get; set; }
        public int productId { get; set; }
        public string productName { get; set; }
        public string comment { get; set; }
        /// <summary>
        /// Decimal, so fractional quantities can be held.
        /// </summary>
        public decimal quantity { get; set; }
        public decimal productPriceIncludingVat { get; set; }
        public decimal productPriceExcludingVat { get; set; }
        /// <summary>
        /// Totals are stored on their own, and nothing in this class derives them from quantity and
        /// unit price, so changing one value does not update the others.
        /// </summary>
        public decimal totalProductPriceIncludingVat { get; set; }
        public decimal totalProductPriceExcludingVat { get; set; }
        public decimal totalVatAmount { get; set; }
        public decimal? purchasePrice { get; set; }
        /// <summary>
        /// This is a double while the money fields are decimal, and C# has no implicit
        /// double-to-decimal conversion, so combining them needs an explicit cast.
        /// </summary>
        public double vatrateMultiplier { get; set; }
        public decimal? vatratePercent { get; set; }
        public float? discountPercentage { get; set; }
        public decimal? productDiscount { get; set; }
        public decimal? totalProductDiscount { get; set; }
        public DateTime createdAt { get; set; }
        public DateTime? updatedAt { get; set; }
        public int createdBy { get; set; }
        public int? updatedBy { get; set; }
        public decimal subTotal { get; set; }
        public bool isTakeaway { get; set; }
        public bool isPriceChanged { get; set; }
        public bool isLocked { get; set; }
        public bool isBonged { get; set; }
        public bool isPaymentDone { get; set; }
        public bool isActive { get; set; }
        public bool isDeleted { get; set; }
        public decimal? normalPriceIncludingVat { get; set; }
        public decimal? normalPriceExcludingVat { get; set; }
        public decimal? takeawayPriceIncludingVat { get; set; }
        public decimal? takeawayPriceExcludingVat { get; set; }
        public Guid rowNumberUuid { get; set; }
        /// <summary>
        /// Snake_case, unlike its neighbours; the nested object can be null.
        /// </summary>
        public CustomerDTO customer_info { get; set; }
        public bool isCombo { get; set; }
        public int? comboParentProductId { get; set; }
        public Guid cartIndexUuid { get; set; }
        public decimal? oldProductPriceInclVat { get; set; }
        public decimal? oldProductPriceExclVat { get; set; }
        public decimal? specialProductPriceInclVat { get; set; }
        public decimal? specialProductPriceExclVat { get; set; }
        /// <summary>
        /// Nullable bools give three states: true, false, or not set.
        /// </summary>
        public bool? isCampaign { get; set; }
        public bool isConnectedProduct { get; set; }
        public bool hasConnectedProduct { get; set; }
        public bool? isPerUnit { get; set; }
        public bool? isForce { get; set; }
        public bool? isEditable { get; set; }
        public string weightUnit { get; set; }
    }

    public class ParkedOrderListClass
    {
        /// <summary>
        /// Plain list holder that does not extend ApiResponse.
        /// </summary>
        public IList<ParkedOrderDTO> parkedOrderData { get; set; }
    }

    public class ParkedOrdersReponse : ApiResponse
    {
        public Guid parkedOrderUuid { get; set; }
    }

    public class ParkedOrderInfoClass : ApiResponse
    {
        /// <summary>
        /// Holds a single row; ParkedOrdersClass below uses the same property name for a list.
        /// </summary>
        public ParkedOrderDTO parked_order_info { get; set; }
    }

    public class ParkedOrdersClass : ApiResponse
    {
        public IList<ParkedOrderDTO> parked_order_info { get; set; }
    }

}
