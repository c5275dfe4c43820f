/*
 * Describes a product with pricing, stock, takeaway and variant data, and wraps a product list in
 * an API response. Supplier and kitchen printer links arrive as single strings, while variants,
 * combo parts and connected products come as nested lists.
 */
using System.Collections.Generic;

namespace TelreVo.DTO
{
    public class ProductDTO
    {
        public int productId { get; set; }
        public int categoryId { get; set; }
        public int brandId { get; set; }
        public byte vatRateId { get; set; }
        public int productUnitId { get; set; }
        /// <summary>
        /// Nullable, unlike the other ids, so a product may have no weight unit.
        /// </summary>
        public int? weightUnitId { get; set; }
        public string barcode { get; set; }
        public string productNumber { get; set; }
        public string productName { get; set; }
        /// <summary>
        /// Both exclusive and inclusive prices are stored; neither is computed from the other or
        /// from vatRateId here.
        /// </summary>
        public decimal productPriceExclVat { get; set; }
        public decimal productPriceInclVat { get; set; }
        public decimal purchasePrice { get; set; }
        public string description { get; set; }
        public float weight { get; set; }
        public bool showOnWeb { get; set; }
        public bool isActive { get; set; }
        public bool isDeleted { get; set; }
        public bool hasVariant { get; set; }
        /// <summary>
        /// One string rather than a list; this type sets no separator format for it.
        /// </summary>
        public string supplierIds { get; set; }
        public string productImage { get; set; }
        public string productImageUrl { get; set; }
        public bool isTakeaway { get; set; }
        /// <summary>
        /// Takeaway sales carry their own VAT rate id and price pair alongside the normal ones.
        /// </summary>
        public byte takeawayVatRateId { get; set; }
        public decimal takeawayPriceExclVat { get; set; }
        public decimal takeawayPriceInclVat { get; set; }
        public bool stockControl { get; set; }
        public double stockQuantity { get; set; }
        public int ParentId { get; set; }
        public int productVariantId { get; set; }
        public int variantValuesId { get; set; }
        public int statusId { get; set; }
        public int variantGroupId { get; set; }
        public bool isCombo { get; set; }
        public bool isInvoiceFeeProduct { get; set; }
        public string kitchenPrinterIds { get; set; }

        public IList<ProductVariantDTO> product_variants { get; set; }
        public IList<ComboProductDTO> combo_product_details { get; set; }
        public IList<ConnectedProductsDTO> connected_product_details { get; set; }

        public bool childProductsOnReceipt { get; set; }
        public bool isScale { get; set; }
    }
    public class ProductClass:ApiResponse
    {
        public IList<ProductDTO> products { get; set; }
    }
}
