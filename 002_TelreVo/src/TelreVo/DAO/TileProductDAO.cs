/*
 * Copies tile-product records into the TempTileProducts table and keeps the last sync time in the
 * SyncDetails row whose TableName is "TileProducts". GetTileProductLastSyncDate reads that time,
 * SaveTileProducts inserts or updates each incoming record, and UpdateSyncDateTime writes a new
 * time; all three work through the PTDB context inherited from BaseDA. The two save methods report
 * in opposite ways: SaveTileProducts returns true when an error occurred, while UpdateSyncDateTime
 * returns true on success.
 */
using System;
using System.Data.Entity;
using System.Data.Entity.Core;
using System.Data.Entity.Validation;
using System.Linq;
using System.Collections.Generic;
using TelreVo.Common;
using TelreVo.DTO;
using PTEntityModel;
using System.Data.Entity.Infrastructure;

namespace TelreVo.DAO
{
    public class TileProductDAO : BaseDA
    {
        /// <summary>
        /// Function to get Tables last sync date from Sync table
        /// </summary> 
        /// <returns>Last Sync DateTime</returns>
        public DateTime GetTileProductLastSyncDate()
        {
            // SingleOrDefault yields the default when no row matches and throws if more than one
            // row is named "TileProducts".
            var syncDate = (PTDB.SyncDetails.Where(p => p.TableName == "TileProducts").Select(p => p.LastSyncDate)).SingleOrDefault();
            // When no sync time is found, CoreHelper.DefaultDateTime is returned, so a first sync
            // starts from that date.
            return syncDate != null ? Convert.ToDateTime(syncDate) : CoreHelper.DefaultDateTime;
        }

        /// <summary>
        /// Save Tables in DB
        /// </summary> 
        /// <returns>true if a sync error occurred</returns>
        public bool SaveTileProducts(IList<TileProductDTO> tileProductData)
        {
            TempTileProducts dbTileProductData = null;
            var isSyncError = false;

            // Existing keys are read once before the loop, so each record can be sorted into
            // insert or update without a query per record; this snapshot is not refreshed as rows
            // are added.
            int[] itemPrimaryKeys = PTDB.TempTileProducts.Select(m => m.TileProductsId).ToArray();

            // These hold the keys of the record in progress so every catch block can log which
            // record failed.
            int tileID = 0;
            int tileProductId = 0;
            int productId = 0;

            try
            {
                // Change detection is switched off for the batch and switched back on after the
                // try block; because every catch swallows its exception, the restore always runs.
                PTDB.Configuration.AutoDetectChangesEnabled = false;

                // Only the id, tile, product and quantity are copied; createdAt and updatedAt from
                // the DTO are dropped.
                List<TempTileProducts> tileProductDataItems = tileProductData.Select(tileProduct => new TempTileProducts()
                {
                    TileProductsId = tileProduct.tileProductId,
                    TileId = tileProduct.tileId,
					ProductId = tileProduct.productId,
					Quantity = tileProduct.quantity					
                }).ToList();

                // Each record is saved on its own, so if record three of five fails, records one
                // and two stay saved and records four and five are never processed, since the
                // exception leaves the loop.
                foreach (var tileProduct in tileProductDataItems)
                {
                    tileID = tileProduct.TileId;
                    tileProductId = tileProduct.TileProductsId;
                    productId = tileProduct.ProductId;

                    // Addition of Record in Sync DataBase
                    if (!(itemPrimaryKeys).Contains(tileProduct.TileProductsId))
                    {
                        PTDB.TempTileProducts.Add(tileProduct);
                    }
                    // updation of Record in Sync DataBase
                    else
                    {
                        // The tracked row is loaded and its fields are overwritten in place rather
                        // than being attached as a new entity.
                        dbTileProductData = PTDB.TempTileProducts.Where(m => m.TileProductsId == tileProduct.TileProductsId).FirstOrDefault();
                        if (dbTileProductData != null)
                        {
                            dbTileProductData.TileProductsId = tileProduct.TileProductsId;
                            dbTileProductData.TileId = tileProduct.TileId;
                            dbTileProductData.ProductId = tileProduct.ProductId;
                            dbTileProductData.Quantity = tileProduct.Quantity;
                        }
                    }
                    PTDB.SaveChanges();
                }
            }
            catch (DbEntityValidationException dbEx)
            {
                // One log entry is written per property error, each tagged with the keys of the
                // record that was being saved.
                foreach (var validationErrors in dbEx.EntityValidationErrors)
                {
                    foreach (var validationError in validationErrors.ValidationErrors)
                    {
                        AppLog.Error("TileProductDAO", "SaveTileProducts(1)", "Error in record - TileProductID: " + tileProductId + ", TileID: " + tileID + ", ProductID: " + productId + ", == >Property: " + validationError.PropertyName + ", Error: " + validationError.ErrorMessage, "");
                    }
                }
                isSyncError = true;
            }
            catch (UpdateException upEx)
            {
                AppLog.Error("TileProductDAO", "SaveTileProducts(2)", "Error in record - TileProductID: " + tileProductId + ", TileID: " + tileID + ", ProductID: " + productId + ", Error Message: " + upEx.ToString(), "");
                isSyncError = true;
            }
            catch (DbUpdateException dbuEx)
            {
                AppLog.Error("TileProductDAO", "SaveTileProducts(3)", "Error in record - TileProductID: " + tileProductId + ", TileID: " + tileID + ", ProductID: " + productId + ", Error Message: " + dbuEx.ToString(), "");
                isSyncError = true;
            }
            catch (Exception ex)
            {
                isSyncError = true;
                AppLog.Error("TileProductDAO", "SaveTileProducts(4)", "Error in record - TileProductID: " + tileProductId + ", TileID: " + tileID + ", ProductID: " + productId + ", Error Message: " + ex.ToString(), "");
            }

            PTDB.Configuration.AutoDetectChangesEnabled = true;
            return isSyncError;
        }

        /// <summary>
        /// Function to update sync datetime
        /// </summary>
        /// <returns>success/fail</returns>
        public bool UpdateSyncDateTime(DateTime updateSyncDate)
        {
            bool updateStatus = false;
            try
            {
                // Every row with this table name is updated, not just the first.
                IQueryable<SyncDetails> syncTable = (from SyncDetails in PTDB.SyncDetails
                                                     where SyncDetails.TableName == "TileProducts"
                                                     select SyncDetails);

                foreach (var updateSyncDetail in syncTable)
                {
                    updateSyncDetail.LastSyncDate = updateSyncDate;
                }
                // If no row matches, nothing is written, yet the method still returns true.
                PTDB.SaveChanges();
                updateStatus = true;
            }
            catch (Exception ex)
            {
                // Any failure is logged and reported to the caller as false.
                AppLog.Error("TileProductAO", "UpdateSyncDateTime", ex.ToString(), "");
            }
            return updateStatus;
        }
    }
}
