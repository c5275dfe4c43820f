/*
 * Keeps a local ProductPrinters table, pairing product ids with printer ids, in step with incoming
 * records. The last sync time is tracked in the SyncDetails row for that table.
 * SaveProductPrinters maps DTOs to entities and adds or updates them by ProductPrinterId, saving
 * after each record, while the two sync-date methods read and write the timestamp. Save failures
 * are logged through AppLog and reported as a boolean.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PTEntityModel;
using TelreVo.Common;
using TelreVo.DTO;
using System.Data.Entity.Validation;
using System.Data.Entity.Infrastructure;
using System.Data.Entity.Core;

namespace TelreVo.DAO
{
    public class ProductPrinterDAO : BaseDA
    {

        #region ProductPrinters Data

        public DateTime GetProductPrinterLastSyncDate()
        {
            // SingleOrDefault gives null when no row matches and throws if several do. A null date
            // falls back to CoreHelper.DefaultDateTime.
            DateTime? date = PTDB.SyncDetails.Where(p => p.TableName == "ProductPrinters").Select(p => p.LastSyncDate).SingleOrDefault();
            return (date != null ? Convert.ToDateTime(date) : CoreHelper.DefaultDateTime);
        }

        /// <summary>
        /// Returns true when any error was caught and false on success.
        /// </summary>
        public bool SaveProductPrinters(IList<ProductPrinterDTO> ProductPrinterData)
        {
            // These hold the ids of the record being processed, for log messages only. Because
            // saving happens per record, they name the record whose save failed.
            int productId = 0;
            int printerId = 0;
            // The ids are read once, before any adds, so two incoming records with the same new id
            // are both added.
            int[] iExistingProductPrinterId = PTDB.ProductPrinters.Select(m => m.ProductPrinterId).ToArray();
            bool hasErrors = false;

            ProductPrinters existingProductPrinter = null;
            try
            {
                //Convert List<ProductPrinterDTO> to List<ProductPrinters>
                List<ProductPrinters> productPrintersList = ProductPrinterData.Select(ProductPrinter => new ProductPrinters()
                {
                    ProductPrinterId = ProductPrinter.ProductPrinterId,
                    ProductId = ProductPrinter.ProductId,
                    PrinterId = ProductPrinter.printerId

                }).ToList();

                //Add new or modify existing ProductPrinter
                foreach (var productPrinter in productPrintersList)
                {
                    productId = productPrinter.ProductId;
                    printerId = productPrinter.PrinterId;

                    if (!iExistingProductPrinterId.Contains(productPrinter.ProductPrinterId))
                    {
                        PTDB.ProductPrinters.Add(productPrinter);
                    }
                    else
                    {
                        // Fetches the tracked row and copies the incoming values over it.
                        // ProductPrinterId is rewritten with the value it was matched on.
                        existingProductPrinter = PTDB.ProductPrinters.Where(m => m.ProductPrinterId == productPrinter.ProductPrinterId).FirstOrDefault();

                        if (existingProductPrinter != null)
                        {
                            existingProductPrinter.PrinterId = productPrinter.PrinterId;
                            existingProductPrinter.ProductPrinterId = productPrinter.ProductPrinterId;
                            existingProductPrinter.ProductId = productPrinter.ProductId;
                        }
                    }
                     // Saves inside the loop, so records before a failing one stay saved and later
                     // ones are not attempted. With five records and a failure on the third, the
                     // first two persist.
                     PTDB.SaveChanges();
                }
            }
            catch (DbEntityValidationException dbEx)
            {
                foreach (var validationErrors in dbEx.EntityValidationErrors)
                {
                    foreach (var validationError in validationErrors.ValidationErrors)
                    {
                        AppLog.Error("ProductPrinterDAO", "SaveProductPrinters(1)", "Error in record - ProductID: " + productId + ", PrinterID: " + printerId + ", == >Property: " + validationError.PropertyName + ", Error: " + validationError.ErrorMessage, "");
                    }
                }
                hasErrors = true;
            }
            catch (UpdateException ex)
            {
                AppLog.Error("ProductPrinterDAO", "SaveProductPrinters(2)", "Error in record - ProductID: " + productId + ", PrinterID: " + printerId + ", Error Message:" + ex.ToString(), "");
                hasErrors = true;
            }
            catch (DbUpdateException ex)
            {
                AppLog.Error("ProductPrinterDAO", "SaveProductPrinters(3)", "Error in record - ProductID: " + productId + ", PrinterID: " + printerId + ", Error Message:" + ex.ToString(), "");
                hasErrors = true;
            }
            catch (Exception ex)
            {
                hasErrors = true;
                AppLog.Error("ProductPrinterDAO", "SaveProductPrinters(4)", "Error in record - ProductID: " + productId + ", PrinterID: " + printerId + ", Error Message:" + ex.ToString(), "");
            }

            return hasErrors;
        }

        /// <summary>
        /// Returns true once the save succeeds, including when no matching SyncDetails row exists.
        /// </summary>
        public bool UpdateSyncDateTime(DateTime updateSyncDate)
        {
            bool updateSuccess = false;

            try
            {
                // ToLower matches the stored table name regardless of case, unlike the exact match
                // in GetProductPrinterLastSyncDate.
                var syncDetails = PTDB.SyncDetails.Where(SyncDetails => SyncDetails.TableName.ToLower() == "productprinters").ToList();

                foreach (var syncDetail in syncDetails)
                {
                    syncDetail.LastSyncDate = updateSyncDate;
                }

                PTDB.SaveChanges();
                updateSuccess = true;
             }
            catch (Exception ex)
            {
                AppLog.Error("ProductPrinterDAO", "UpdateSyncDateTime", ex.ToString(), "");
            }

            return updateSuccess;
        }
        #endregion ProductPrinters Data
    }
}
