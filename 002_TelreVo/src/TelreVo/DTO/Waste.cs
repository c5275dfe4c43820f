/*
 * Describes wasted product entries and the two shapes that carry them: WasteDTOClass wraps a list
 * of entries under wasteProductsData, and WasteReponse extends ApiResponse with the ids returned
 * as saved_waste_product_ids. Each entry ties a quantity, defect type and purchase price to a
 * product, an order, posId and createdBy.
 */
using System;
using System.Collections.Generic;

namespace TelreVo.DTO
{
    public class WasteDTO
    {
        int _wasteProductId;
        string _comment;
        decimal _quantity;
        string _defectType;
        int _productId;
        decimal _purchasePrice;
        int _orderId;
        /// <summary>
        /// Nullable, unlike orderId, so an entry can lack an order UUID while orderId still
        /// defaults to 0.
        /// </summary>
        Guid? _orderUuid;
        int _posId;
        int _createdBy;
        /// <summary>
        /// Non-nullable, so an entry never given a creation time holds DateTime.MinValue.
        /// </summary>
        DateTime _createdAt;

        string _productName;

        public WasteDTO() { }

        public int wasteProductId { get => _wasteProductId; set => _wasteProductId = value; }
        public string comment { get => _comment; set => _comment = value; }
        public decimal quantity { get => _quantity; set => _quantity = value; }
        public string defectType { get => _defectType; set => _defectType = value; }
        public int productId { get => _productId; set => _productId = value; }
        public decimal purchasePrice { get => _purchasePrice; set => _purchasePrice = value; }
        public int orderId { get => _orderId; set => _orderId = value; }
        public Guid? orderUuid { get => _orderUuid; set => _orderUuid = value; }
        public int posId { get => _posId; set => _posId = value; }
        public int createdBy { get => _createdBy; set => _createdBy = value; }
        public DateTime createdAt { get => _createdAt; set => _createdAt = value; }

        public string productName { get => _productName; set => _productName = value; }
    }

    /// <summary>
    /// Unlike the other wrappers in this file, it does not derive from ApiResponse.
    /// </summary>
    public class WasteDTOClass
    {
        IList<WasteDTO> _waste_products;
        public IList<WasteDTO> wasteProductsData { get => _waste_products; set => _waste_products = value; }
    }

    public class WasteReponse : ApiResponse
    {
        int[] _waste_product_ids;
        public int[] saved_waste_product_ids { get => _waste_product_ids; set => _waste_product_ids = value; }
    }
}
