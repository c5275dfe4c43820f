/*
 * Keeps the local ProductStock table in line with a batch of product stock figures, and records
 * the last sync date in the SyncDetails row whose TableName is "AllProductStock". All three
 * methods share the PTDB context from BaseDA. The date methods read and write that SyncDetails
 * row, while SaveAllProductStock maps each DTO to a ProductStock entity and then updates or
 * inserts it. SaveAllProductStock returns true on failure, while UpdateSyncDateTime returns true
 * on success.
 */
using System.Linq;
using PTEntityModel;
using System;
using System.Collections.Generic;
using TelreVo.Common;
using TelreVo.DTO;

namespace TelreVo.DAO
{
    public class AllProductStockDAO : BaseDA
    {
        public DateTime GetAllProductStockLastSyncDate()
        {
            // SingleOrDefault throws if more than one SyncDetails row carries this table name.
            var sDateTime = PTDB.SyncDetails.Where(p => p.TableName == "AllProductStock").Select(p => p.LastSyncDate).SingleOrDefault();

            // When the query yields null, CoreHelper.DefaultDateTime is returned instead.
            return sDateTime != null ? Convert.ToDateTime(sDateTime) : CoreHelper.DefaultDateTime;
        }

        /// <summary>
        /// Returns true when any error was caught and false when every record went through. Stock
        /// for product IDs that are absent from Products is skipped without logging.
        /// </summary>
        public bool SaveAllProductStock(IList<ProductStockDTO> allProductStockData)
        {
            bool isError = false;
            var productID = 0;
            try
            {
                // Change detection is switched off for the loop and switched back on after the
                // try/catch. Every path reaches that line because all exceptions are caught here.
                PTDB.Configuration.AutoDetectChangesEnabled = false;
                List<ProductStock> productStock = (from objStock in allProductStockData
                                                   select new ProductStock()
                                                   {
                                                       ProductId = objStock.productId,
                                                       InStock = Convert.ToDecimal(objStock.stockQuantity),
                                                       UpdatedDateTime = DateTime.Now
                                                   }).ToList();
                // Each record is saved on its own, so records before a failing one stay committed
                // and the loop stops at the first failure. productID then names that record in the
                // log.
                foreach (var objProductStock in productStock)
                {
                    productID = objProductStock.ProductId;
                    if (PTDB.Products.Where(p => p.ProductId.Equals(productID)).Any())
                    {
                        // An existing row is updated in place; otherwise the new entity is
                        // inserted. If the input repeats a product ID, the later figure overwrites
                        // the earlier one because the first was already saved.
                        var objPS = PTDB.ProductStock.Where(p => p.ProductId == productID).FirstOrDefault();
                        if (objPS != null)
                        {
                            objPS.ProductId = objProductStock.ProductId;
                            objPS.InStock = objProductStock.InStock;
                            objPS.UpdatedDateTime = DateTime.Now;
                        }
                        else
                        {
                            PTDB.ProductStock.Add(objProductStock);
                        }
                        PTDB.SaveChanges();
                    }
                }
            }
            catch (System.Data.Entity.Validation.DbEntityValidationException ex)
            {
                foreach (var validationErrors in ex.EntityValidationErrors)
                {
                    foreach (var validationError in validationErrors.ValidationErrors)
                    {
                        AppLog.Error("AllProductStockDAO", "SaveAllProductStock(1)", "Error in record - ProductID: " + productID + ", == >Property: " + validationError.PropertyName + ", Error: " + validationError.ErrorMessage, "");
                    }
                }
                isError = true;
            }
            catch (System.Data.Entity.Core.UpdateException uev)
            {
                AppLog.Error("AllProductStockDAO", "SaveAllProductStock(2)", "Error in record - ProductID: " + productID + ", Error Message: " + uev.ToString(), "");
                isError = true;
            }
            catch (System.Data.Entity.Infrastructure.DbUpdateException e)
            {
                AppLog.Error("AllProductStockDAO", "SaveAllProductStock(3)", "Error in record - ProductID: " + productID + ", Error Message: " + e.ToString(), "");
                isError = true;
            }
            catch (Exception ex1)
            {
                isError = true;
                AppLog.Error("AllProductStockDAO", "SaveAllProductStock(4)", "Error in record - ProductID: " + productID + ", Error Message: " + ex1.ToString(), "");
            }
            PTDB.Configuration.AutoDetectChangesEnabled = true;

            return isError;
        }

        /// <summary>
        /// Sets every SyncDetails row for this table to the given date and returns true on success.
        /// With no matching row nothing changes, but true is still returned.
        /// </summary>
        public bool UpdateSyncDateTime(DateTime updateSyncDate)
        {
            bool result = false;
            try
            {
                var sDateTime = PTDB.SyncDetails.Where(SyncDetails => SyncDetails.TableName == "AllProductStock");
                foreach (SyncDetails row in sDateTime)
                {
                    row.LastSyncDate = updateSyncDate;
                }
                PTDB.SaveChanges();
                result = true;
            }
            catch (Exception Ex)
            {
                AppLog.Error("AllProductStockDAO", "UpdateSyncDateTime", Ex.ToString(), "");

            }
            return result;
        }
    }
}
