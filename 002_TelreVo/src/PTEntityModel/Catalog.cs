/*
 * Maps the product catalogue to dbo tables named after each class: products with their variants,
 * combos, connected products, stock and suppliers, plus categories, VAT rates, brands, suppliers
 * and campaign prices. Most keys carry no identity attribute, and PTEntities removes the
 * convention that would make them store-generated, so the caller must set those ids before an
 * insert. Only ProductSuppliers, ProductKitchenPrinters and CampaignDiscountDetails get their ids
 * from the database. Products reaches four child sets through required one-to-many relationships
 * set up in OnModelCreating, while its stock list is unmapped and written by
 * PTEntities.SaveChanges.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace PTEntityModel
{
    public class Products
    {
        /// <summary>
        /// Supplied by the caller, not generated; it is also the value that each child set below
        /// uses as its foreign key.
        /// </summary>
        [Key] public virtual int ProductId { get; set; }
        public virtual int CategoryId { get; set; }
        public virtual int? BrandId { get; set; }
        public virtual int VatRateId { get; set; }
        public virtual int? TakeAwayVatRateId { get; set; }
        public virtual int? ProductUnitId { get; set; }
        public virtual int? WeightUnitId { get; set; }
        public virtual long? ParentId { get; set; }
        public virtual string Barcode { get; set; }
        public virtual string ProductNumber { get; set; }
        public virtual string ProductName { get; set; }
        public virtual string Description { get; set; }
        public virtual string ProductImage { get; set; }
        /// <summary>
        /// No precision rule in OnModelCreating matches the price names, so these keep the default
        /// decimal(18,2).
        /// </summary>
        public virtual decimal PriceExclVat { get; set; }
        public virtual decimal PriceInclVat { get; set; }
        public virtual decimal PurchasePrice { get; set; }
        public virtual decimal TakeAwayPriceExclVat { get; set; }
        public virtual decimal TakeAwayPriceInclVat { get; set; }
        public virtual float Weight { get; set; }
        public virtual bool ShowOnWeb { get; set; }
        public virtual bool PrintOnBong { get; set; }
        public virtual bool IsActive { get; set; }
        public virtual bool IsDeleted { get; set; }
        public virtual bool HasVariant { get; set; }
        public virtual bool IsCombo { get; set; }
        public virtual bool IsTakeAway { get; set; }
        public virtual bool StockControl { get; set; }
        public virtual bool ChildProductsOnReceipt { get; set; }
        public virtual bool RequireWeight { get; set; }
        public virtual bool IsInvoiceFeeProduct { get; set; }
        // Not virtual: ProductDAO assigns these lists to loaded products, which a change-tracking proxy refuses.
        public ICollection<ProductVariants> ProductVariants { get; set; }
        /// <summary>
        /// Without virtual there is no lazy loading, so these collections stay null on a queried
        /// product unless they are included in the query, loaded into the same context or assigned.
        /// OnModelCreating makes each one a required relationship keyed by ProductId, or by
        /// ParentProductId for ComboProducts.
        /// </summary>
        public ICollection<ComboProducts> ComboProducts { get; set; }
        public ICollection<ConnectedProductsDetails> ConnectedProductsDetails { get; set; }
        public ICollection<ProductSuppliers> ProductSuppliers { get; set; }
        // One row per product: PTEntities.SaveChanges inserts or updates the rows listed here.
        [NotMapped] public ICollection<ProductStock> ProductStock { get; set; }
    }

    /// <summary>
    /// Holds a product id, a variant group id and a variant value id; ProductVariantId is supplied
    /// by the caller.
    /// </summary>
    public class ProductVariants
    {
        [Key] public virtual int ProductVariantId { get; set; }
        public virtual int ProductId { get; set; }
        public virtual int VariantGroupId { get; set; }
        public virtual int VariantValueId { get; set; }
    }

    public class ComboProducts
    {
        [Key] public virtual int ComboProductId { get; set; }
        public virtual int ParentProductId { get; set; }
        public virtual int ChildProductId { get; set; }
        public virtual string ChildProductName { get; set; }
        /// <summary>
        /// The name matches the Quantity rule in OnModelCreating, so the column is decimal(18,3)
        /// and a quantity such as 0.125 keeps all three decimals.
        /// </summary>
        public virtual decimal Quantity { get; set; }
        /// <summary>
        /// A double, so the Multiplier precision rule, which only covers decimal properties, does
        /// not reach it, and it maps to a SQL float.
        /// </summary>
        public virtual double VatRateMultiplier { get; set; }
        public virtual double VatRatePercent { get; set; }
        public virtual double TakeAwayVatRateMultiplier { get; set; }
        public virtual double TakeAwayVatRatePercent { get; set; }
    }

    public class ConnectedProductsDetails
    {
        [Key] public virtual int Id { get; set; }
        public virtual int ProductId { get; set; }
        public virtual int ConnectedProductId { get; set; }
        public virtual bool IsPerUnit { get; set; }
        public virtual bool IsForce { get; set; }
        public virtual bool IsEditable { get; set; }
        public virtual bool IsDeleted { get; set; }
        /// <summary>
        /// CreatedAt must be set before saving because the datetime column cannot hold
        /// default(DateTime); UpdatedAt may stay null.
        /// </summary>
        public virtual DateTime CreatedAt { get; set; }
        public virtual DateTime? UpdatedAt { get; set; }
        public virtual int? CreatedBy { get; set; }
        public virtual int? UpdatedBy { get; set; }
    }

    public class ProductStock
    {
        /// <summary>
        /// ProductId is both the key and the link to the product, so a product has at most one
        /// stock row. PTEntities.SaveProductStock relies on this when it looks the row up with
        /// Find(ProductId).
        /// </summary>
        [Key] public virtual int ProductId { get; set; }
        /// <summary>
        /// Named InStock, so OnModelCreating gives it decimal(18,3).
        /// </summary>
        public virtual decimal InStock { get; set; }
        public virtual DateTime UpdatedDateTime { get; set; }
    }

    public class ProductSuppliers
    {
        /// <summary>
        /// One of the few catalogue keys generated by the database; SaveChanges fills it in after
        /// the insert.
        /// </summary>
        [Key, DatabaseGenerated(DatabaseGeneratedOption.Identity)] public virtual int Id { get; set; }
        public virtual int ProductId { get; set; }
        public virtual int SupplierId { get; set; }
    }

    public class ProductKitchenPrinters
    {
        /// <summary>
        /// Identity, like ProductSuppliers, so the id is not set by the caller.
        /// </summary>
        [Key, DatabaseGenerated(DatabaseGeneratedOption.Identity)] public virtual int Id { get; set; }
        public virtual int ProductId { get; set; }
        public virtual int KitchenPrinterId { get; set; }
    }

    public class ProductPrinters
    {
        [Key] public virtual int ProductPrinterId { get; set; }
        public virtual int ProductId { get; set; }
        public virtual int PrinterId { get; set; }
    }

    public class ProductUnit
    {
        [Key] public virtual int ProductUnitId { get; set; }
        public virtual string Unit { get; set; }
        public virtual bool IsDeleted { get; set; }
    }

    public class VariantGroups
    {
        [Key] public virtual int VariantGroupId { get; set; }
        public virtual string VariantGroupName { get; set; }
        public virtual bool IsActive { get; set; }
        public virtual bool IsDeleted { get; set; }
    }

    /// <summary>
    /// IsActive and IsDeleted are separate flags, so a value can be inactive without being deleted.
    /// </summary>
    public class VariantGroupValues
    {
        [Key] public virtual int VariantValueId { get; set; }
        public virtual int VariantGroupId { get; set; }
        public virtual string VariantValue { get; set; }
        public virtual bool IsActive { get; set; }
        public virtual bool IsDeleted { get; set; }
    }

    public class Categories
    {
        [Key] public virtual int CategoryId { get; set; }
        public virtual string CategoryName { get; set; }
        public virtual string CategoryImage { get; set; }
        public virtual int ParentCategoryId { get; set; }
        public virtual short SortOrder { get; set; }
        public virtual bool IsActive { get; set; }
        public virtual bool IsDeleted { get; set; }
    }

    public class VatRate
    {
        [Key] public virtual int VatRateId { get; set; }
        public virtual string VatRateTitle { get; set; }
        /// <summary>
        /// Both are stored as double and map to SQL float. OrderDetails and ComboProducts also keep
        /// the multiplier as double, while CampaignDiscountDetails uses decimal.
        /// </summary>
        public virtual double VatRatePercent { get; set; }
        public virtual double VatRateMultiplier { get; set; }
        public virtual bool IsDeleted { get; set; }
    }

    public class Brands
    {
        [Key] public virtual int BrandId { get; set; }
        public virtual string BrandName { get; set; }
        public virtual string Notes { get; set; }
        public virtual bool IsActive { get; set; }
        public virtual bool IsDeleted { get; set; }
    }

    public class BrandSuppliers
    {
        /// <summary>
        /// Composite key whose Column Order fixes the key order. Find on this set takes the brand
        /// id first and the supplier id second, and each brand and supplier pair can appear only
        /// once.
        /// </summary>
        [Key, Column(Order = 0)] public virtual int BrandId { get; set; }
        [Key, Column(Order = 1)] public virtual int SupplierId { get; set; }
    }

    public class Suppliers
    {
        [Key] public virtual int SupplierId { get; set; }
        public virtual string SupplierName { get; set; }
        public virtual string OrgNumber { get; set; }
        public virtual string CustomerNumber { get; set; }
        public virtual string Address { get; set; }
        public virtual string ZipCode { get; set; }
        public virtual string Location { get; set; }
        public virtual string PhoneNumber { get; set; }
        public virtual string Email { get; set; }
        public virtual string Url { get; set; }
        public virtual string Notes { get; set; }
        public virtual bool IsActive { get; set; }
        public virtual bool IsDeleted { get; set; }
    }

    public class SupplierContactPersons
    {
        /// <summary>
        /// Several contacts can share one SupplierId; the key is supplied by the caller.
        /// </summary>
        [Key] public virtual int Id { get; set; }
        public virtual int SupplierId { get; set; }
        public virtual string SupplierContactName { get; set; }
        public virtual string PhoneNumber { get; set; }
        public virtual string Email { get; set; }
    }

    public class CampaignDiscount
    {
        [Key] public virtual int CampaignDiscountId { get; set; }
        public virtual string Name { get; set; }
        /// <summary>
        /// StartAt, EndAt, CreatedAt and UpdatedAt are all non-null datetime columns, so each must
        /// be a date from 1753 onward before saving.
        /// </summary>
        public virtual DateTime StartAt { get; set; }
        public virtual DateTime EndAt { get; set; }
        public virtual DateTime CreatedAt { get; set; }
        public virtual DateTime UpdatedAt { get; set; }
        public virtual bool IsActive { get; set; }
        public virtual bool IsDeleted { get; set; }
    }

    public class CampaignDiscountDetails
    {
        [Key, DatabaseGenerated(DatabaseGeneratedOption.Identity)] public virtual int Id { get; set; }
        /// <summary>
        /// Links a campaign and a product by plain ids, with no configured relationship.
        /// </summary>
        public virtual int CampaignDiscountId { get; set; }
        public virtual int ProductId { get; set; }
        public virtual bool IsTakeaway { get; set; }
        /// <summary>
        /// The normal-sale special prices are required, while their takeaway counterparts below are
        /// nullable, so a detail may carry no takeaway price.
        /// </summary>
        public virtual decimal SpecialProductPriceExclVat { get; set; }
        public virtual decimal SpecialProductPriceInclVat { get; set; }
        /// <summary>
        /// A decimal whose name ends in Multiplier, so OnModelCreating gives it decimal(18,4),
        /// unlike the double multipliers on VatRate and ComboProducts.
        /// </summary>
        public virtual decimal VatrateMultiplier { get; set; }
        public virtual decimal VatratePercent { get; set; }
        public virtual decimal? SpecialTaProductPriceExclVat { get; set; }
        public virtual decimal? SpecialTaProductPriceInclVat { get; set; }
        public virtual decimal? TakeawayVatrateMultiplier { get; set; }
        public virtual decimal? TakeawayVatratePercent { get; set; }
    }
}
