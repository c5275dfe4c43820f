/*
 * Synchronises product data received as ProductDTO lists into the local database through the PTDB
 * context inherited from BaseDA. For each product it writes a journal event and downloads the
 * product image into the Images\Products folder. Each save method first asks TelreVoClass for the
 * server time, which stamps the journal events. It then maps every DTO to a Products entity graph,
 * inserts or updates that graph, and rebuilds the supplier and kitchen printer links and the
 * PrintOnBong flag of products and their combo parents. Both save methods return true when any
 * error was logged, not when they succeed. GetProductLastSyncDate and UpdateSyncDateTime read and
 * write the LastSyncDate kept in SyncDetails.
 */
using TelreVo.Common;
using TelreVo.DTO;
using PTEntityModel;
using System;
using System.Collections.Generic;
using System.Data.Entity.Core;
using System.Data.Entity.Infrastructure;
using System.Data.Entity.Validation;
using System.IO;
using System.Linq;

namespace TelreVo.DAO
{
    /// <summary>
    /// All queries and SaveChanges calls in the save methods go through the one inherited PTDB
    /// context. Changes staged by one step are therefore committed by whichever SaveChanges runs
    /// next on it, not only by the save written next to them.
    /// </summary>
    public class ProductDAO : BaseDA
    {
        /// <summary>
        /// Supplies the server date and time through StartReceiveServerDateTime at the start of
        /// each save call.
        /// </summary>
        public TelreVoClass _syncClass = new TelreVoClass();

        /// <summary>
        /// Returns the stored sync time of the Products table moved two minutes back. A sync
        /// started from it therefore covers the two minutes before the recorded time again; a
        /// stored 10:30 yields 10:28.
        /// </summary>
        public DateTime GetProductLastSyncDate()
        {
            // SingleOrDefault gives null when no Products row exists and throws when more than one
            // row carries that table name.
            var syncDate = PTDB.SyncDetails.Where(p => p.TableName == "Products").Select(p => p.LastSyncDate).SingleOrDefault();

            // With no row the method returns CoreHelper.DefaultDateTime rather than subtracting
            // from a missing value.
            return (syncDate != null) ? Convert.ToDateTime(syncDate).AddMinutes(-2) : CoreHelper.DefaultDateTime;
        }

        /// <summary>
        /// Save path that commits after nearly every step and handles suppliers and kitchen
        /// printers in two extra passes over ProductData after all products are written. Returns
        /// true if any error was logged, false if every record went through.
        /// </summary>
        public bool SaveProductsOld(IList<ProductDTO> ProductData, string accessToken, string mainUrl, string headerName, string headerValuePrefix, int posId)
        {
            DateTime serverDateTime;

            // The server time becomes the date of every journal event written in this call. When
            // the request reports failure, the local clock is used instead, so events still get a
            // date.
            ApiResponse apiResponse = _syncClass.StartReceiveServerDateTime(accessToken, mainUrl, headerName, headerValuePrefix);
            if (apiResponse.status)
                serverDateTime = apiResponse.dateTimeBeforeQryExec;
            else
                serverDateTime = DateTime.Now;

            // Holds the tracked row loaded from the database in the update branch; it is reused
            // for each product.
            Products product = null;

            // Set by every catch block and returned. One failed record makes the whole call report
            // an error, while the per-record handlers let the loop go on with the next record.
            bool isException = false;
            // Image URL of the DTO currently being processed; it is not copied onto the entity, so
            // it is carried here.
            string tempImageUrl = string.Empty;

            int[] productIds = PTDB.ProductStock.Select(m => m.ProductId).ToArray();

            int[] suppliersIds = new int[0];
            int[] kitchenPrinterIds = new int[0];
            int[] productVariantIds = PTDB.ProductVariants.Select(m => m.ProductVariantId).ToArray();
            // Snapshot of the product ids that had supplier links when the call began. The
            // supplier pass uses it to decide whether old links must be deleted before new ones
            // are added.
            int[] prodIds = PTDB.ProductSuppliers.Select(m => m.ProductId).ToArray();
            // Same snapshot for kitchen printer links, taken before any change in this call.
            int[] kPrinterIds = PTDB.ProductKitchenPrinters.Select(m => m.ProductId).ToArray();

            // Shared by all passes and set before each risky step, so every log message names the
            // product being handled when the error occurred.
            int ProductId = 0;

            // Supplier id being added, kept for the log messages of the supplier pass.
            int supplierId = 0;
            // Kitchen printer id being added, kept for the log messages of the kitchen printer
            // pass.
            int kitchenPrinterId = 0;
            ProductSuppliers productSuppliers = null;
            ProductStock productstock = null;
            ProductKitchenPrinters productKitchenPrinters = null;

            // Ids of products that exist in the database at the start of the call. This array
            // decides between the insert and the update branch for each mapped product.
            int[] previousProducts = PTDB.Products.Select(m => m.ProductId).ToArray();
            List<PTEntityModel.ProductSuppliers> suppliers = null;
            List<PTEntityModel.ProductKitchenPrinters> kitchenPrinters = null;

            // The outer try catches what the per-record handlers do not cover: the projection, the
            // product and stock saves, and the supplier and printer deletions.
            try
            {
                // Maps each DTO to a complete Products entity graph in one projection. ToList runs
                // it at once, so a non-numeric supplier id makes Convert.ToInt32 throw here,
                // before any record is saved, and the outer catch ends the whole call. Foreign key
                // ids of zero become null; brandId 0 gives BrandId null, and ParentId 0 gives a
                // null ParentId.
                var tempProducts = ProductData.Select(Product => new Products()
                {
                    ProductId = Product.productId,
                    CategoryId = Product.categoryId,
                    BrandId = (Product.brandId == 0) ? default(int?) : Product.brandId,
                    VatRateId = (Int32)Product.vatRateId,
                    TakeAwayVatRateId = (Product.takeawayVatRateId == 0) ? default(int?) : (int)Product.takeawayVatRateId,
                    ProductUnitId = (Product.productUnitId == 0) ? default(int?) : Product.productUnitId,
                    WeightUnitId = (Product.weightUnitId == 0 ? default(int?) : Product.weightUnitId),
                    Barcode = Product.barcode,
                    ProductNumber = Product.productNumber,
                    ProductName = Product.productName,
                    PriceExclVat = Product.productPriceExclVat,
                    PriceInclVat = Product.productPriceInclVat,
                    PurchasePrice = Product.purchasePrice,
                    Description = Product.description,
                    Weight = Product.weight,
                    ShowOnWeb = Product.showOnWeb,
                    PrintOnBong = false,
                    IsActive = Product.isActive,
                    IsDeleted = Product.isDeleted,
                    HasVariant = Product.hasVariant,
                    IsCombo = Product.isCombo,
                    ProductImage = Product.productImage,
                    IsTakeAway = Product.isTakeaway,
                    TakeAwayPriceExclVat = Product.takeawayPriceExclVat,
                    TakeAwayPriceInclVat = Product.takeawayPriceInclVat,
                    StockControl = Product.stockControl,
                    ParentId = Product.ParentId == 0 ? default(long?) : (long)Product.ParentId,
                    ChildProductsOnReceipt = Product.childProductsOnReceipt,
                    RequireWeight = Product.isScale,
                    ProductVariants = Product.product_variants != null ?
                        Product.product_variants.Select(pv => new ProductVariants
                        {
                            ProductId = pv.productId,
                            ProductVariantId = pv.productVariantId,
                            VariantGroupId = pv.variantGroupId,
                            VariantValueId = pv.variantValueId
                        }).ToList() : null,
                    ComboProducts = Product.combo_product_details != null ?
                        Product.combo_product_details.Select(cp => new ComboProducts
                        {
                            ComboProductId = cp.comboProductId,
                            ParentProductId = cp.parentProductId,
                            ChildProductId = cp.childProductId,
                            ChildProductName = cp.childProductName,
                            Quantity = cp.quantity,
                            VatRateMultiplier = Math.Round(cp.vatrateMultiplier, 2, MidpointRounding.AwayFromZero),
                            VatRatePercent = Math.Round(cp.vatratePercent, 2, MidpointRounding.AwayFromZero),
                            TakeAwayVatRateMultiplier = Math.Round(cp.takeawayVatrateMultiplier, 2, MidpointRounding.AwayFromZero),
                            TakeAwayVatRatePercent = Math.Round(cp.takeawayVatratePercent, 2, MidpointRounding.AwayFromZero)
                        }).ToList() : null,
                    ProductStock = Product.stockControl ? new List<ProductStock>
                    {
                        new ProductStock
                        {
                            // A stock row is built only when stockControl is set. The quantity is
                            // cast to decimal and stamped with the local time.
                            ProductId = Product.productId,
                            InStock = (decimal)Product.stockQuantity,
                            UpdatedDateTime = DateTime.Now
                        }
                    }.ToList() : null,
                    ConnectedProductsDetails = Product.connected_product_details != null ?
                        Product.connected_product_details.Select(cpd => new ConnectedProductsDetails
                        {
                            Id = cpd.id,
                            ProductId = cpd.productId,
                            ConnectedProductId = cpd.connectedProductId,
                            IsPerUnit = cpd.isPerUnit,
                            IsForce = cpd.isForce,
                            IsEditable = cpd.isEditable,
                            IsDeleted = cpd.isDeleted,
                            CreatedAt = cpd.createdAt,
                            UpdatedAt = cpd.updatedAt
                        }).ToList() : null,
                    ProductSuppliers = !string.IsNullOrEmpty(Product.supplierIds) ?
                    Product.supplierIds.Split(',').Select(sid => new ProductSuppliers
                    {
                        ProductId = Product.productId,
                        SupplierId = Convert.ToInt32(sid)
                    }).ToList() : null,
                    IsInvoiceFeeProduct = Product.isInvoiceFeeProduct
                }
                ).ToList();

                // The projection keeps the order of ProductData, so index i pairs each entity with
                // its DTO. The image URL is read from the DTO at the same position.
                int i = 0;
                foreach (var Product in tempProducts)
                {
                    ProductId = Product.ProductId;
                    tempImageUrl = ProductData[i++].productImageUrl;

                    // Insert branch. The product row does not exist yet, but variant, combo and
                    // connected rows keyed by its id may still be present. They are deleted first
                    // so that only the children sent in this DTO remain after the insert.
                    if (!previousProducts.Contains(Product.ProductId))
                    {
                        // EF - Remove Variants.
                        var productVariants = PTDB.ProductVariants.Where(m => m.ProductId == ProductId).ToList();
                        // The delete and its save run only when matching rows were found.
                        if (productVariants != null && productVariants.Count() > 0)
                        {
                            PTDB.ProductVariants.RemoveRange(productVariants);
                            PTDB.SaveChanges();
                        }

                        // EF - Remove Combo Detail
                        var comboProducts = PTDB.ComboProducts.Where(m => m.ParentProductId == ProductId).ToList();
                        if (comboProducts != null && comboProducts.Count() > 0)
                        {
                            PTDB.ComboProducts.RemoveRange(comboProducts);
                            PTDB.SaveChanges();
                        }

                        // EF - Remove Connected Products.
                        var connectedProducts = PTDB.ConnectedProductsDetails.Where(m => m.ProductId == ProductId).ToList();
                        if (connectedProducts != null && connectedProducts.Count() > 0)
                        {
                            PTDB.ConnectedProductsDetails.RemoveRange(connectedProducts);
                            PTDB.SaveChanges();
                        }

                        // Adding the product inserts its whole graph at this SaveChanges:
                        // variants, combo details, stock, connected products and supplier links
                        // built in the projection.
                        PTDB.Products.Add(Product);
                        PTDB.SaveChanges();
                        // insert journal                       
                        InsertJournalEvent(ApplicationVariables.EnumJournalEventCodes.Other.ToString(), "Produkt opprettet. Produkt-ID: " + Product.ProductId + ", Varenavn: " + Product.ProductName, posId, serverDateTime);
                    }
                    else
                    {
                        // Update branch. When no row is found, the product is left unchanged, but
                        // the update journal entry below is still written.
                        product = PTDB.Products.Where(m => m.ProductId == Product.ProductId).FirstOrDefault();

                        if (product != null)
                        {
                            // EF - Remove Variants.
                            var productVariants = PTDB.ProductVariants.Where(m => m.ProductId == ProductId).ToList();
                            // Existing children are deleted and saved before the new collections
                            // are assigned below, so the product ends up with the children sent in
                            // this DTO.
                            if (productVariants != null && productVariants.Count() > 0)
                            {
                                PTDB.ProductVariants.RemoveRange(productVariants);
                                PTDB.SaveChanges();
                            }

                            // EF - Remove Combo Detail
                            var comboProducts = PTDB.ComboProducts.Where(m => m.ParentProductId == ProductId).ToList();
                            if (comboProducts != null && comboProducts.Count() > 0)
                            {
                                PTDB.ComboProducts.RemoveRange(comboProducts);
                                PTDB.SaveChanges();
                            }

                            // EF - Remove Connected Products.
                            var connectedProducts = PTDB.ConnectedProductsDetails.Where(m => m.ProductId == ProductId).ToList();
                            if (connectedProducts != null && connectedProducts.Count() > 0)
                            {
                                PTDB.ConnectedProductsDetails.RemoveRange(connectedProducts);
                                PTDB.SaveChanges();
                            }

                            // EF - Update Product
                            product.ProductId = Product.ProductId;
                            // Copies every field from the mapped entity onto the tracked row.
                            // PrintOnBong is reset to false here and set again by the kitchen
                            // printer pass when the product still has printers.
                            product.CategoryId = Product.CategoryId;
                            product.BrandId = Product.BrandId;
                            product.VatRateId = Product.VatRateId;
                            product.TakeAwayVatRateId = Product.TakeAwayVatRateId;
                            product.ProductUnitId = Product.ProductUnitId;
                            product.Barcode = Product.Barcode;
                            product.ProductNumber = Product.ProductNumber;
                            product.ProductName = Product.ProductName;
                            product.PriceExclVat = Product.PriceExclVat;
                            product.PriceInclVat = Product.PriceInclVat;
                            product.PurchasePrice = Product.PurchasePrice;
                            product.Description = Product.Description;
                            product.Weight = Product.Weight;
                            product.ShowOnWeb = Product.ShowOnWeb;
                            product.PrintOnBong = false;
                            product.IsActive = Product.IsActive;
                            product.IsDeleted = Product.IsDeleted;
                            product.HasVariant = Product.HasVariant;
                            product.IsCombo = Product.IsCombo;
                            product.ProductImage = Product.ProductImage;
                            product.IsTakeAway = Product.IsTakeAway;
                            product.TakeAwayPriceExclVat = Product.TakeAwayPriceExclVat;
                            product.TakeAwayPriceInclVat = Product.TakeAwayPriceInclVat;
                            product.StockControl = Product.StockControl;
                            product.ParentId = Product.ParentId;
                            product.ChildProductsOnReceipt = Product.ChildProductsOnReceipt;
                            product.RequireWeight = Product.RequireWeight;
                            // Assigning the freshly built collections makes EF insert them as new
                            // children at the following SaveChanges.
                            product.ProductVariants = Product.ProductVariants;
                            product.ComboProducts = Product.ComboProducts;
                            product.ProductUnitId = Product.ProductUnitId;
                            product.WeightUnitId = Product.WeightUnitId;
                            product.ConnectedProductsDetails = Product.ConnectedProductsDetails;
                            product.IsInvoiceFeeProduct = Product.IsInvoiceFeeProduct;
                            // Commits the field changes and the new child collections of the
                            // updated product.
                            PTDB.SaveChanges();
                        }

                        // insert journal                        
                        InsertJournalEvent(ApplicationVariables.EnumJournalEventCodes.Other.ToString(), "Produkt oppdatert. Produkt-ID: " + Product.ProductId + ", Varenavn: " + Product.ProductName, posId, serverDateTime);
                    }
                    // Commits anything still pending on the shared context before the stock step.
                    PTDB.SaveChanges();

                    // moved product stock out of above if-else and handle it as spereate entity
                    if (Product.ProductStock != null)
                    {
                        // Upserts the stock row. An existing row for the product gets the new
                        // quantity and time; otherwise the entity built in the projection is
                        // added. For a product just inserted with its graph, the query finds that
                        // same row and rewrites it.
                        foreach (var item in Product.ProductStock)
                        {
                            ProductId = item.ProductId;

                            productstock = PTDB.ProductStock.Where(m => m.ProductId == item.ProductId).FirstOrDefault();

                            if (productstock != null)
                            {
                                productstock.ProductId = item.ProductId;
                                productstock.InStock = item.InStock;
                                productstock.UpdatedDateTime = DateTime.Now;
                            }
                            else
                            {
                                PTDB.ProductStock.Add(item);
                            }
                            // Each stock item is saved on its own, before the image step.
                            PTDB.SaveChanges();
                        }
                    }

                    // Only the image download sits in this try. A failed download is logged and
                    // the loop continues with the next product. Database errors earlier in the
                    // iteration reach the outer catch instead and stop the remaining records.
                    try
                    {
                        if (!string.IsNullOrEmpty(Product.ProductImage) && !string.IsNullOrEmpty(tempImageUrl))
                        {
                            // Creates Images\Products under the application path on first use, so
                            // DownloadFile has a folder to write into.
                            if (!Directory.Exists(Path.Combine(ApplicationVariables.ApplicationPath, @"Images\Products")))
                                Directory.CreateDirectory(Path.Combine(ApplicationVariables.ApplicationPath, @"Images\Products"));
                            // GetProductImagePath returns null when the name would resolve outside
                            // the product image folder; in that case nothing is downloaded.
                            string imagePath = GetProductImagePath(Product.ProductImage);
                            if (imagePath != null)
                            {
                                using (var client = new System.Net.WebClient())
                                {
                                    // In this method an existing file with the same name is
                                    // overwritten on every sync.
                                    client.DownloadFile(tempImageUrl, imagePath);
                                }
                            }
                        }
                    }
                    catch (DbEntityValidationException ex)
                    {
                        // Retrieve the error messages as a list of strings.
                        foreach (var validationErrors in ex.EntityValidationErrors)
                        {
                            // Each property-level validation failure is logged as its own line
                            // with the property name and message.
                            foreach (var validationError in validationErrors.ValidationErrors)
                            {
                                AppLog.Error("ProductDAO", "SaveProducts(1)", "Error in record - Product Id: " + ProductId + ", == >Property: " + validationError.PropertyName + ", Error: " + validationError.ErrorMessage, "");
                            }
                        }
                        isException = true;
                    }
                    catch (UpdateException updateException)
                    {
                        AppLog.Error("ProductDAO", "SaveProducts(2)", "Error in record - Product Id: " + ProductId + ", Error Message: " + updateException.ToString(), "");
                        isException = true;
                    }
                    catch (DbUpdateException dbUpdateException)
                    {
                        AppLog.Error("ProductDAO", "SaveProducts(3)", "Error in record - Product Id: " + ProductId + ", Error Message: " + dbUpdateException.ToString(), "");
                        isException = true;
                    }
                    catch (Exception err)
                    {
                        isException = true;
                        AppLog.Error("ProductDAO", "SaveProducts(4)", "Error in record - Product Id: " + ProductId + ", Error Message: " + err.ToString(), "");
                    }
                }

                // Second pass over the DTOs. It rebuilds the supplier links of every product that
                // lists suppliers; a DTO with an empty or null list keeps its existing links.
                foreach (var ProductSup in ProductData)
                {
                    if (!string.IsNullOrEmpty(ProductSup.supplierIds))
                    {
                        // EF - set supplier Ids
                        suppliersIds = ProductSup.supplierIds.Split(',').ToList().ConvertAll(s => Convert.ToInt32(s)).ToArray();

                        // EF - Remove extra supplier entries for product.
                        if (prodIds.Contains(ProductSup.productId))
                        {
                            // When the product had links at the start of the call, all of them are
                            // deleted and saved before the new ones are added.
                            suppliers = PTDB.ProductSuppliers.Where(m => m.ProductId == ProductSup.productId).ToList();
                            PTDB.ProductSuppliers.RemoveRange(suppliers);
                            PTDB.SaveChanges();
                        }

                        // Each supplier link is added and saved on its own, so a failing pair only
                        // logs an error for that pair. For example, supplierIds "3,7" for product
                        // 12 adds (12,3) and (12,7).
                        foreach (var ID in suppliersIds)
                        {
                            try
                            {
                                // Set before the add so the handlers below can name the product
                                // and supplier.
                                ProductId = ProductSup.productId;
                                supplierId = ID;

                                productSuppliers = new ProductSuppliers
                                {
                                    ProductId = ProductSup.productId,
                                    SupplierId = ID
                                };
                                PTDB.ProductSuppliers.Add(productSuppliers);
                                PTDB.SaveChanges();
                            }
                            catch (DbEntityValidationException ex)
                            {
                                // Retrieve the error messages as a list of strings.
                                foreach (var validationErrors in ex.EntityValidationErrors)
                                {
                                    foreach (var validationError in validationErrors.ValidationErrors)
                                    {
                                        AppLog.Error("ProductDAO", "SaveProducts(5)", "Error in record - Product Id: " + ProductId + ", Supplier Id:" + supplierId + ", == >Property: " + validationError.PropertyName + ", Error: " + validationError.ErrorMessage, "");
                                    }
                                }
                                isException = true;
                            }
                            catch (UpdateException updateException)
                            {
                                AppLog.Error("ProductDAO", "SaveProducts(6)", "Error in record - Product Id: " + ProductId + ", Supplier Id:" + supplierId + ", Error Message: " + updateException.ToString(), "");
                                isException = true;
                            }
                            catch (DbUpdateException dbUpdateException)
                            {
                                AppLog.Error("ProductDAO", "SaveProducts(7)", "Error in record - Product Id: " + ProductId + ", Supplier Id:" + supplierId + ", Error Message: " + dbUpdateException.ToString(), "");
                                isException = true;
                            }
                            catch (Exception err)
                            {
                                isException = true;
                                AppLog.Error("ProductDAO", "SaveProducts(8)", "Error in record - Product Id: " + ProductId + ", Supplier Id:" + supplierId + ", Error Message: " + err.ToString(), "");
                            }
                        }
                    }
                }

                // Third pass. It replaces kitchen printer links in the same way and marks products
                // that print to the kitchen.
                foreach (var bongProduct in ProductData)
                {
                    // A DTO with no kitchen printer ids keeps its existing links, and its
                    // PrintOnBong stays false from the earlier reset.
                    if (!string.IsNullOrEmpty(bongProduct.kitchenPrinterIds))
                    {
                        // EF - set kitchenprinter Ids
                        kitchenPrinterIds = bongProduct.kitchenPrinterIds.Split(',').ToList().ConvertAll(s => Convert.ToInt32(s)).ToArray();

                        // EF - Remove extra kitchen printer entries for product.
                        if (kPrinterIds.Contains(bongProduct.productId))
                        {
                            // Old links are removed only for products that had links when the call
                            // began.
                            kitchenPrinters = PTDB.ProductKitchenPrinters.Where(m => m.ProductId == bongProduct.productId).ToList();
                            PTDB.ProductKitchenPrinters.RemoveRange(kitchenPrinters);
                            PTDB.SaveChanges();
                        }

                        // Each link is saved separately, so one bad pair does not stop the others.
                        foreach (var kpid in kitchenPrinterIds)
                        {
                            try
                            {
                                ProductId = bongProduct.productId;
                                kitchenPrinterId = kpid;
                                productKitchenPrinters = new ProductKitchenPrinters
                                {
                                    ProductId = bongProduct.productId,
                                    KitchenPrinterId = kpid
                                };
                                PTDB.ProductKitchenPrinters.Add(productKitchenPrinters);

                                // When the last id of the list is reached, the product gets
                                // PrintOnBong set, and so does a combo parent that contains it as
                                // a child. The Products lookup throws when the row is missing, and
                                // the generic catch below logs that with the printer id.
                                if (kpid == kitchenPrinterIds.Last())
                                {
                                    PTDB.Products.Where(m => m.ProductId == ProductId).FirstOrDefault().PrintOnBong = true;
                                    // FirstOrDefault on an int projection yields 0 when the
                                    // product is no combo child, and the > 0 test filters that
                                    // out; only the first parent found is marked.
                                    int tempParentProductId = PTDB.ComboProducts.Where(m => m.ChildProductId == bongProduct.productId).Select(x => x.ParentProductId).FirstOrDefault();
                                    if (tempParentProductId > 0)
                                    {
                                        PTDB.Products.Where(m => m.ProductId == tempParentProductId).FirstOrDefault().PrintOnBong = true;
                                    }
                                }

                                // This save commits the link and, on the last id, the PrintOnBong
                                // changes.
                                PTDB.SaveChanges();
                            }
                            catch (DbEntityValidationException ex)
                            {
                                // Retrieve the error messages as a list of strings.
                                foreach (var validationErrors in ex.EntityValidationErrors)
                                {
                                    foreach (var validationError in validationErrors.ValidationErrors)
                                    {
                                        AppLog.Error("ProductDAO", "SaveProducts(9)", "Error in record - Product Id: " + ProductId + ", Kitchen Printer Id:" + kitchenPrinterId + ", == >Property: " + validationError.PropertyName + ", Error: " + validationError.ErrorMessage, "");
                                    }
                                }
                                isException = true;
                            }
                            catch (UpdateException updateException)
                            {
                                AppLog.Error("ProductDAO", "SaveProducts(10)", "Error in record - Product Id: " + ProductId + ", Kitchen Printer Id:" + kitchenPrinterId + ", Error Message: " + updateException.ToString(), "");
                                isException = true;
                            }
                            catch (DbUpdateException dbUpdateException)
                            {
                                AppLog.Error("ProductDAO", "SaveProducts(11)", "Error in record - Product Id: " + ProductId + ", Kitchen Printer Id:" + kitchenPrinterId + ", Error Message: " + dbUpdateException.ToString(), "");
                                isException = true;
                            }
                            catch (Exception err)
                            {
                                isException = true;
                                AppLog.Error("ProductDAO", "SaveProducts(12)", "Error in record - Product Id: " + ProductId + ", Kitchen Printer Id:" + kitchenPrinterId + ", Error Message: " + err.ToString(), "");
                            }
                        }
                    }
                }
            }
            catch (DbEntityValidationException ex)
            {
                // Retrieve the error messages as a list of strings.
                foreach (var validationErrors in ex.EntityValidationErrors)
                {
                    // Errors reaching these handlers end the call and are logged with the id last
                    // held in ProductId; records processed before the failure stay saved.
                    foreach (var validationError in validationErrors.ValidationErrors)
                    {
                        AppLog.Error("ProductDAO", "SaveProducts(13)", "Error in record - Product Id: " + ProductId + ", == >Property: " + validationError.PropertyName + ", Error: " + validationError.ErrorMessage, "");
                    }
                }

                isException = true;
            }
            catch (UpdateException updateException)
            {
                AppLog.Error("ProductDAO", "SaveProducts(14)", "Error in record - Product Id: " + ProductId + ", Error Message: " + updateException.ToString(), "");
                isException = true;
            }
            catch (DbUpdateException dbUpdateException)
            {
                AppLog.Error("ProductDAO", "SaveProducts(15)", "Error in record - Product Id: " + ProductId + ", Error Message: " + dbUpdateException.ToString(), "");
                isException = true;
            }
            catch (Exception err)
            {
                isException = true;
                AppLog.Error("ProductDAO", "SaveProducts(16)", "Error in record - Product Id: " + ProductId + ", Error Message: " + err.ToString(), "");
            }

            // True means at least one error was logged.
            return isException;
        }

        /// <summary>
        /// New - / Perform batch update - Change Tracking is off.
        /// </summary>
        public bool SaveProducts(IList<ProductDTO> ProductData, string accessToken, string mainUrl, string headerName, string headerValuePrefix, int posId)
        {
            DateTime serverDateTime;

            // The server time stamps every journal event of this call; the local clock is used
            // when the request fails.
            ApiResponse apiResponse = _syncClass.StartReceiveServerDateTime(accessToken, mainUrl, headerName, headerValuePrefix);
            if (apiResponse.status)
                serverDateTime = apiResponse.dateTimeBeforeQryExec;
            else
                serverDateTime = DateTime.Now;

            Products product = null;

            bool isException = false;
            string tempImageUrl = string.Empty;            

            int[] productIds = PTDB.ProductStock.Select(m => m.ProductId).ToArray();

            int[] suppliersIds = new int[0];
            int[] kitchenPrinterIds = new int[0];
            int[] productVariantIds = PTDB.ProductVariants.Select(m => m.ProductVariantId).ToArray();
            int[] prodIds = PTDB.ProductSuppliers.Select(m => m.ProductId).ToArray();
            int[] kPrinterIds = PTDB.ProductKitchenPrinters.Select(m => m.ProductId).ToArray();

            int ProductId = 0;

            // Kept as a list because ids of products inserted during this call are appended. A
            // second DTO with the same id in one batch therefore takes the update branch.
            List<int> previousProducts = PTDB.Products.Select(m => m.ProductId).ToList();
            List<PTEntityModel.ProductSuppliers> suppliers = null;
            List<PTEntityModel.ProductKitchenPrinters> kitchenPrinters = null;            

            try
            {
                // EF - Set flag to false.
                PTDB.Configuration.AutoDetectChangesEnabled = false;

                // With automatic change detection off, EF skips the scan of all tracked entities
                // on each Add, RemoveRange and SaveChanges, which keeps long batches fast. The
                // flag is set back to true at the end of the method. Combo VAT values are rounded
                // to two decimals with halves away from zero, so 0.125 becomes 0.13.
                var tempProducts = ProductData.Select(Product => new Products()
                {
                    ProductId = Product.productId,
                    CategoryId = Product.categoryId,
                    BrandId = (Product.brandId == 0) ? default(int?) : Product.brandId,
                    VatRateId = (Int32)Product.vatRateId,
                    TakeAwayVatRateId = (Product.takeawayVatRateId == 0) ? default(int?) : (int)Product.takeawayVatRateId,
                    ProductUnitId = (Product.productUnitId == 0) ? default(int?) : Product.productUnitId,
                    WeightUnitId = (Product.weightUnitId == 0 ? default(int?) : Product.weightUnitId),
                    Barcode = Product.barcode,
                    ProductNumber = Product.productNumber,
                    ProductName = Product.productName,
                    PriceExclVat = Product.productPriceExclVat,
                    PriceInclVat = Product.productPriceInclVat,
                    PurchasePrice = Product.purchasePrice,
                    Description = Product.description,
                    Weight = Product.weight,
                    ShowOnWeb = Product.showOnWeb,
                    PrintOnBong = false,
                    IsActive = Product.isActive,
                    IsDeleted = Product.isDeleted,
                    HasVariant = Product.hasVariant,
                    IsCombo = Product.isCombo,
                    ProductImage = Product.productImage,
                    IsTakeAway = Product.isTakeaway,
                    TakeAwayPriceExclVat = Product.takeawayPriceExclVat,
                    TakeAwayPriceInclVat = Product.takeawayPriceInclVat,
                    StockControl = Product.stockControl,
                    ParentId = Product.ParentId == 0 ? default(long?) : (long)Product.ParentId,
                    ChildProductsOnReceipt = Product.childProductsOnReceipt,                    
                    RequireWeight = Product.isScale,
                    IsInvoiceFeeProduct = Product.isInvoiceFeeProduct,
                    ProductVariants = Product.product_variants != null ?
                        Product.product_variants.Select(pv => new ProductVariants
                        {
                            ProductId = pv.productId,
                            ProductVariantId = pv.productVariantId,
                            VariantGroupId = pv.variantGroupId,
                            VariantValueId = pv.variantValueId
                        }).ToList() : null,
                    ComboProducts = Product.combo_product_details != null ?
                        Product.combo_product_details.Select(cp => new ComboProducts
                        {
                            ComboProductId = cp.comboProductId,
                            ParentProductId = cp.parentProductId,
                            ChildProductId = cp.childProductId,
                            ChildProductName = cp.childProductName,
                            Quantity = cp.quantity,
                            VatRateMultiplier = Math.Round(cp.vatrateMultiplier, 2, MidpointRounding.AwayFromZero),
                            VatRatePercent = Math.Round(cp.vatratePercent, 2, MidpointRounding.AwayFromZero),
                            TakeAwayVatRateMultiplier = Math.Round(cp.takeawayVatrateMultiplier, 2, MidpointRounding.AwayFromZero),
                            TakeAwayVatRatePercent = Math.Round(cp.takeawayVatratePercent, 2, MidpointRounding.AwayFromZero)
                        }).ToList() : null,
                    ProductStock = Product.stockControl ? new List<ProductStock>
                    {
                        new ProductStock
                        {
                            // The stock list travels as a child of the product and, in the update
                            // branch, is assigned to the tracked row.
                            ProductId = Product.productId,
                            InStock = (decimal)Product.stockQuantity,
                            UpdatedDateTime = DateTime.Now
                        }
                    }.ToList() : null,
                    ConnectedProductsDetails = Product.connected_product_details != null ?
                        Product.connected_product_details.Select(cpd => new ConnectedProductsDetails
                        {
                            Id = cpd.id,
                            ProductId = cpd.productId,
                            ConnectedProductId = cpd.connectedProductId,
                            IsPerUnit = cpd.isPerUnit,
                            IsForce = cpd.isForce,
                            IsEditable = cpd.isEditable,
                            IsDeleted = cpd.isDeleted,
                            CreatedAt = cpd.createdAt,
                            UpdatedAt = cpd.updatedAt
                        }).ToList() : null,
                    ProductSuppliers = !string.IsNullOrEmpty(Product.supplierIds) ?
                    Product.supplierIds.Split(',').Select(sid => new ProductSuppliers
                    {
                        ProductId = Product.productId,
                        SupplierId = Convert.ToInt32(sid)
                    }).ToList() : null,                    
                }
                ).ToList();

                // Index i pairs each entity with its DTO by position, as the projection keeps the
                // order of ProductData.
                int i = 0;                
                foreach (var Product in tempProducts)
                {
                    ProductId = Product.ProductId;
                    tempImageUrl = ProductData[i++].productImageUrl;

                    // New products are only staged here. They are written, together with their
                    // children, by the SaveChanges in the try below.
                    if (!previousProducts.Contains(Product.ProductId))
                    {
                        PTDB.Products.Add(Product);
                        previousProducts.Add(Product.ProductId);
                        // insert journal                       
                        InsertJournalEvent(ApplicationVariables.EnumJournalEventCodes.Other.ToString(), "Produkt opprettet. Produkt-ID: " + Product.ProductId + ", Varenavn: " + Product.ProductName, posId, serverDateTime);                        
                    }
                    else
                    {
                        // Update branch. The removals of variants, combos, connected products and
                        // suppliers are only staged, then the new collections are assigned. The
                        // single SaveChanges below deletes the old children and inserts the new
                        // ones together.
                        product = PTDB.Products.Where(m => m.ProductId == Product.ProductId).FirstOrDefault();

                        // EF - Remove Variants.
                        var productVariants = PTDB.ProductVariants.Where(m => m.ProductId == ProductId).ToList();
                        if (productVariants != null && productVariants.Count() > 0)
                        {
                            PTDB.ProductVariants.RemoveRange(productVariants);
                        }

                        // EF - Remove Combo Detail
                        var comboProducts = PTDB.ComboProducts.Where(m => m.ParentProductId == ProductId).ToList();
                        if (comboProducts != null && comboProducts.Count() > 0)
                        {
                            PTDB.ComboProducts.RemoveRange(comboProducts);
                        }

                        // EF - Remove Connected Products.
                        var connectedProducts = PTDB.ConnectedProductsDetails.Where(m => m.ProductId == ProductId).ToList();
                        if (connectedProducts != null && connectedProducts.Count() > 0)
                        {
                            PTDB.ConnectedProductsDetails.RemoveRange(connectedProducts);
                        }

                        // EF - Remove Suppliers.
                        suppliers = PTDB.ProductSuppliers.Where(m => m.ProductId == ProductId).ToList();
                        // Supplier links are replaced here as part of the product update, unlike
                        // the separate supplier pass of SaveProductsOld.
                        if (suppliers != null && suppliers.Count() > 0)
                        {
                            PTDB.ProductSuppliers.RemoveRange(suppliers);
                        }

                        // EF - Update Product
                        product.ProductId = Product.ProductId;
                        // Copies all fields onto the tracked row. PrintOnBong is reset to false
                        // and set again by the kitchen printer step after the loop.
                        product.CategoryId = Product.CategoryId;
                        product.BrandId = Product.BrandId;
                        product.VatRateId = Product.VatRateId;
                        product.TakeAwayVatRateId = Product.TakeAwayVatRateId;
                        product.ProductUnitId = Product.ProductUnitId;
                        product.Barcode = Product.Barcode;
                        product.ProductNumber = Product.ProductNumber;
                        product.ProductName = Product.ProductName;
                        product.PriceExclVat = Product.PriceExclVat;
                        product.PriceInclVat = Product.PriceInclVat;
                        product.PurchasePrice = Product.PurchasePrice;
                        product.Description = Product.Description;
                        product.Weight = Product.Weight;
                        product.ShowOnWeb = Product.ShowOnWeb;
                        product.PrintOnBong = false;
                        product.IsActive = Product.IsActive;
                        product.IsDeleted = Product.IsDeleted;
                        product.HasVariant = Product.HasVariant;
                        product.IsCombo = Product.IsCombo;
                        product.ProductImage = Product.ProductImage;
                        product.IsTakeAway = Product.IsTakeAway;
                        product.TakeAwayPriceExclVat = Product.TakeAwayPriceExclVat;
                        product.TakeAwayPriceInclVat = Product.TakeAwayPriceInclVat;
                        product.StockControl = Product.StockControl;
                        product.ParentId = Product.ParentId;
                        product.ChildProductsOnReceipt = Product.ChildProductsOnReceipt;
                        product.RequireWeight = Product.RequireWeight;
                        product.ProductVariants = Product.ProductVariants;
                        product.ComboProducts = Product.ComboProducts;
                        product.ProductUnitId = Product.ProductUnitId;
                        product.WeightUnitId = Product.WeightUnitId;
                        product.ConnectedProductsDetails = Product.ConnectedProductsDetails;
                        product.ProductSuppliers = Product.ProductSuppliers;
                        product.IsInvoiceFeeProduct = Product.IsInvoiceFeeProduct;
                        // Stock is assigned as a collection here rather than upserted row by row.
                        product.ProductStock = Product.ProductStock;

                        // insert journal                        
                        InsertJournalEvent(ApplicationVariables.EnumJournalEventCodes.Other.ToString(), "Produkt oppdatert. Produkt-ID: " + Product.ProductId + ", Varenavn: " + Product.ProductName, posId, serverDateTime);
                    }

                    // The journal entry above was already saved through its own context in
                    // InsertJournalEvent, so it stays even when this SaveChanges fails.
                    try
                    {
                        // One save per product, so a failing product is logged without stopping
                        // the batch.
                        PTDB.SaveChanges();

                        if (!string.IsNullOrEmpty(Product.ProductImage) && !string.IsNullOrEmpty(tempImageUrl))
                        {
                             // Creates the image folder on first use so DownloadFile can write
                             // into it.
                             if (!Directory.Exists(Path.Combine(ApplicationVariables.ApplicationPath, @"Images\Products")))
                                Directory.CreateDirectory(Path.Combine(ApplicationVariables.ApplicationPath, @"Images\Products"));
                            // A null result means the name resolves outside the product image
                            // folder, and no download happens.
                            string imagePath = GetProductImagePath(Product.ProductImage);
                            // An image file that already exists is kept, so a file with the same
                            // name is not fetched again.
                            if (imagePath != null && !File.Exists(imagePath))
                            {
                                using (var client = new System.Net.WebClient())
                                {
                                    client.DownloadFile(tempImageUrl, imagePath);
                                }
                            }
                        }
                    }
                    catch (DbEntityValidationException ex)
                    {
                        // Retrieve the error messages as a list of strings.
                        foreach (var validationErrors in ex.EntityValidationErrors)
                        {
                            foreach (var validationError in validationErrors.ValidationErrors)
                            {
                                AppLog.Error("ProductDAO", "SaveProducts(1)", "Error in record - Product Id: " + ProductId + ", == >Property: " + validationError.PropertyName + ", Error: " + validationError.ErrorMessage, "");
                            }
                        }
                        isException = true;
                    }
                    catch (UpdateException updateException)
                    {
                        AppLog.Error("ProductDAO", "SaveProducts(2)", "Error in record - Product Id: " + ProductId + ", Error Message: " + updateException.ToString(), "");
                        isException = true;
                    }
                    catch (DbUpdateException dbUpdateException)
                    {
                        AppLog.Error("ProductDAO", "SaveProducts(3)", "Error in record - Product Id: " + ProductId + ", Error Message: " + dbUpdateException.ToString(), "");
                        isException = true;
                    }
                    catch (Exception err)
                    {
                        isException = true;
                        AppLog.Error("ProductDAO", "SaveProducts(4)", "Error in record - Product Id: " + ProductId + ", Error Message: " + err.ToString(), "");
                    }

                    // EF - A product that failed to save is not saved again with the next one.
                    foreach (var entry in PTDB.ChangeTracker.Entries().Where(m => m.State != System.Data.Entity.EntityState.Unchanged).ToList())
                        entry.State = System.Data.Entity.EntityState.Detached;
                }

                // EF - Remove extra kitchen printer entries for product.
                var savedProductIds = ProductData.Select(p => p.productId).ToList();
                // Deletes every kitchen printer link of every product in this batch, including
                // DTOs with an empty list, which therefore end with no printer links. These
                // deletions are only staged until the final save.
                kitchenPrinters = PTDB.ProductKitchenPrinters.Where(m => savedProductIds.Contains(m.ProductId)).ToList();
                PTDB.ProductKitchenPrinters.RemoveRange(kitchenPrinters);

                // Builds one link per comma-separated id; product 10 with "2,5" gives (10,2) and
                // (10,5). A non-numeric id throws here, and the outer catch then leaves all
                // kitchen printer changes unsaved.
                var kitchenPrintersToAddData = ProductData.Where(p => !String.IsNullOrEmpty(p.kitchenPrinterIds))
                .SelectMany(pd => pd.kitchenPrinterIds.Split(','), (pd, kpi) => new ProductKitchenPrinters { ProductId = pd.productId, KitchenPrinterId = Convert.ToInt32(kpi) })
                .ToList();

                // The new links are staged together with the deletions above and written by the
                // single save at the end.
                PTDB.ProductKitchenPrinters.AddRange(kitchenPrintersToAddData);

                // Distinct keeps a product with several printers from being handled twice.
                foreach (int bongProductId in kitchenPrintersToAddData.Select(k => k.ProductId).Distinct())
                {
                    // The product and the first combo parent containing it get PrintOnBong. This
                    // lookup throws when the product row is missing, and the outer catch then logs
                    // the error; none of the staged printer changes are saved.
                    PTDB.Products.FirstOrDefault(m => m.ProductId == bongProductId).PrintOnBong = true;

                    // Yields 0 when the product is no combo child; the > 0 test skips that case.
                    int tempParentProductId = PTDB.ComboProducts.Where(m => m.ChildProductId == bongProductId).Select(x => x.ParentProductId).FirstOrDefault();
                    if (tempParentProductId > 0)
                    {
                        PTDB.Products.FirstOrDefault(m => m.ProductId == tempParentProductId).PrintOnBong = true;
                    }
                }


                // One SaveChanges commits the printer deletions, insertions and PrintOnBong flags
                // together.
                PTDB.SaveChanges();
            }
            catch (DbEntityValidationException ex)
            {
                // Retrieve the error messages as a list of strings.
                foreach (var validationErrors in ex.EntityValidationErrors)
                {
                    foreach (var validationError in validationErrors.ValidationErrors)
                    {
                        AppLog.Error("ProductDAO", "SaveProducts(5)", "Error in record - Product Id: " + ProductId + validationError.PropertyName + ", Error: " + validationError.ErrorMessage, "");
                    }
                }
                
                // Errors here are logged with the id last held in ProductId; products saved in the
                // loop stay saved.
                isException = true;
            }
            catch (UpdateException updateException)
            {
                AppLog.Error("ProductDAO", "SaveProducts(6)", "Error in record - Product Id: " + ProductId + ", Error Message: " + updateException.ToString(), "");
                isException = true;
            }
            catch (DbUpdateException dbUpdateException)
            {
                AppLog.Error("ProductDAO", "SaveProducts(7)", "Error in record - Product Id: " + ProductId + ", Error Message: " + dbUpdateException.ToString(), "");
                isException = true;
            }
            catch (Exception err)
            {
                isException = true;
                AppLog.Error("ProductDAO", "SaveProducts(8)", "Error in record - Product Id: " + ProductId + ", Error Message: " + err.ToString(), "");
            }

            // Every exception is caught above, so this runs on both the success and the error
            // path. The shared context is returned to automatic change detection for later work on
            // PTDB.
            PTDB.Configuration.AutoDetectChangesEnabled = true;
            return isException;
        }

        #region Helper Methods

        /// <summary>
        /// Returns the full path of a product image inside the Images\Products folder, or null if the name points elsewhere.
        /// </summary>
        private static string GetProductImagePath(string imageName)
        {
            // GetFullPath resolves ".." parts, so the check compares the real target. With base
            // C:\App\Images\Products, "a.jpg" gives C:\App\Images\Products\a.jpg, while "..\b.jpg"
            // gives C:\App\Images\b.jpg and returns null.
            string baseDir = Path.GetFullPath(Path.Combine(ApplicationVariables.ApplicationPath, @"Images\Products"));
            // If imageName is rooted, Path.Combine returns it unchanged, and it then passes only
            // if it lies inside the folder.
            string fullPath = Path.GetFullPath(Path.Combine(baseDir, imageName));
            // Appending the separator keeps a sibling folder such as Images\ProductsOld from
            // passing the prefix test.
            string basePrefix = baseDir.TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
            // The comparison ignores case, matching Windows path rules.
            return fullPath.StartsWith(basePrefix, StringComparison.OrdinalIgnoreCase) ? fullPath : null;
        }

        /// <summary>
        /// Insert Journal Event
        /// </summary>
        /// <param name="eventType"></param>
        /// <param name="eventText"></param>
        public void InsertJournalEvent(string eventType, string eventText, int posId, DateTime serverDateTime)
        {
            // Errors are logged and not rethrown, so a failed journal write does not interrupt the
            // product save that called it.
            try
            {
                // A separate BaseDA context is used. Its SaveChanges commits only the journal row
                // and does not flush pending product changes on this DAO's PTDB.
                using (BaseDA baseDA = new BaseDA())
                {
                    var journalEvent = new JournalEvents();

                    // The "N" format gives 32 hex digits with no hyphens.
                    journalEvent.EventId = Guid.NewGuid().ToString("N");
                    journalEvent.EventType = eventType;
                    // EventDate gets the full server timestamp and EventTime its time of day; a
                    // server time of 14:05:30 gives EventTime 14:05:30.
                    journalEvent.EventDate = serverDateTime;
                    journalEvent.EventTime = serverDateTime.TimeOfDay;
                    // No transaction or employee belongs to a sync event, so fixed values are
                    // stored.
                    journalEvent.TransId = "";
                    journalEvent.EmpId = "0";
                    journalEvent.EventText = eventText;
                    journalEvent.PosId = posId;

                    baseDA.PTDB.JournalEvents.Add(journalEvent);
                    baseDA.PTDB.SaveChanges();
                }
            }
            catch (Exception err)
            {
                AppLog.Error("JournalModel", "InsertJournalEvent", err.ToString(), "");
            }
        }

        /// <summary>
        /// Stamps one time on the sync rows of Products, ProductSuppliers, ProductVariants and
        /// ProductStock and saves them together. It returns true on success, also when no rows
        /// match, and false after logging any exception. GetProductLastSyncDate later reads the
        /// Products row written here.
        /// </summary>
        public bool UpdateSyncDateTime(DateTime updateSyncDate)
        {
            bool res = false;
            try
            {
                // These queries are deferred and run when each foreach enumerates them. Every
                // matching row is updated, not only the first.
                var products = PTDB.SyncDetails.Where(SyncDetails => SyncDetails.TableName == "Products");
                var supplier = PTDB.SyncDetails.Where(SyncDetails => SyncDetails.TableName == "ProductSuppliers");
                var productVariant = PTDB.SyncDetails.Where(SyncDetails => SyncDetails.TableName == "ProductVariants");
                var productStock = PTDB.SyncDetails.Where(SyncDetails => SyncDetails.TableName == "ProductStock");

                foreach (var syndDetail in products)
                {
                    syndDetail.LastSyncDate = updateSyncDate;
                }

                foreach (var syndDetail in supplier)
                {
                    syndDetail.LastSyncDate = updateSyncDate;
                }

                foreach (var syndDetail in productVariant)
                {
                    syndDetail.LastSyncDate = updateSyncDate;
                }

                foreach (var syndDetail in productStock)
                {
                    syndDetail.LastSyncDate = updateSyncDate;
                }

                // One SaveChanges covers all four table names, so the stamps are saved together or
                // not at all.
                PTDB.SaveChanges();
                res = true;
            }
            catch (Exception err)
            {
                AppLog.Error("ProductDAO", "UpdateSyncDateTime", err.ToString(), "");
            }
            // Stays false when any step above threw.
            return res;
        }
        #endregion
    }
}
