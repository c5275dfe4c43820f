/*
 * Moves product unit records between servers using a stored sync time. A caller reads the last
 * sync time from the SyncDetails row named "ProductUnit", then passes the incoming ProductUnitDTO
 * list to SaveProductUnit, which inserts unknown ids and overwrites known ones, and can then
 * record a new time with UpdateSyncDateTime. All three methods work through the PTDB context
 * inherited from BaseDA. Each record is committed on its own, so a batch that fails partway leaves
 * its earlier records saved.
 */
#region Using directives

using System;
using TelreVo.Common;
using System.Linq;
using System.Collections.Generic;
using TelreVo.DTO;
using PTEntityModel;
using System.Data.Entity.Validation;
using System.Data.Entity.Core;
using System.Data.Entity.Infrastructure;
#endregion

namespace TelreVo.DAO
{
    /// <summary>
    /// Description of ProductUnitDAO.
    /// </summary>
    public class ProductUnitDAO : BaseDA
    {
        #region Constructor

        public ProductUnitDAO()
        {
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// This method is used to get the last date to syncronize
        /// ProductUnit information between services.
        /// </summary>
        /// <returns></returns>
        public DateTime GetProductUnitLastSyncDate()
        {
            // SingleOrDefault yields null when no SyncDetails row has this table name and throws
            // when more than one does; that exception is not caught here and reaches the caller.
            DateTime? LastSyncDate = (from p in PTDB.SyncDetails
                                      where p.TableName == "ProductUnit"
                                      select p.LastSyncDate).SingleOrDefault();

            // The stored time is moved back two minutes, so a stored 10:30 comes back as 10:28 and
            // a caller using it as a lower bound re-reads that window; a missing row or null time
            // falls back to CoreHelper.DefaultDateTime.
            return (LastSyncDate.HasValue)
                ? Convert.ToDateTime(LastSyncDate).AddMinutes(-2)
                : CoreHelper.DefaultDateTime;
        }

        /// <summary>
        /// This method is used to insert or update product unit information from client server
        /// to this server.
        /// </summary>
        /// <param name="ProductUnitData"></param>
        /// <returns></returns>
        public bool SaveProductUnit(IList<ProductUnitDTO> ProductUnitData)
        {
            ProductUnit productUnitInfo = null;
            // All existing ids are read once, before the try, so a query failure here reaches the
            // caller unlogged; the array is not refreshed in the loop, so an id that appears twice
            // in the input and was absent at the start takes the add branch both times.
            int[] productUnitIds = (from m in PTDB.ProductUnit select m.ProductUnitId).ToArray();
            bool hasError = false;
            // Holds the id of the record being processed so each catch block can name it in the
            // log; it stays 0 if the failure comes before the first record.
            int currentProductUnitId = 0;

            try
            {
                // The projection runs in memory over the DTO list; a null list makes Select throw
                // ArgumentNullException, which lands in the last catch and yields true, while an
                // empty list saves nothing and yields false.
                var ProductUnitInfoList = (from ProductUnit in ProductUnitData
                                             select new ProductUnit
                                             {
                                                 ProductUnitId = ProductUnit.productUnitId,
                                                 Unit = ProductUnit.unit,
                                                 IsDeleted = ProductUnit.isDeleted
                                             }).ToList();

                foreach (var ProductUnit in ProductUnitInfoList)
                {
                    currentProductUnitId = ProductUnit.ProductUnitId;

                    if (!productUnitIds.Contains(ProductUnit.ProductUnitId))
                    {
                        PTDB.ProductUnit.Add(ProductUnit);
                    }
                    else
                    {
                        // Loads the tracked entity for a known id; if none is found the record is
                        // skipped without an error.
                        productUnitInfo = (from m in PTDB.ProductUnit
                                              where m.ProductUnitId == ProductUnit.ProductUnitId
                                              select m).FirstOrDefault();
                        if (productUnitInfo != null)
                        {
                            productUnitInfo.ProductUnitId = ProductUnit.ProductUnitId;
                            productUnitInfo.Unit = ProductUnit.Unit;
                            productUnitInfo.IsDeleted = ProductUnit.IsDeleted;
                        }
                    }
                    // Saving inside the loop commits records one at a time, so when one fails the
                    // loop stops there and the records before it stay stored.
                    PTDB.SaveChanges();
                }
            }
            catch (DbEntityValidationException ex)
            {
                // Validation failures are logged once per failing property, each line tagged with
                // the id of the record being saved.
                foreach (var eve in ex.EntityValidationErrors)
                {
                    foreach (var ve in eve.ValidationErrors)
                    {
                        AppLog.Error("ProductUnitDAO", "SaveProductUnit(1)", "Error in record - ProductUnitID: " + currentProductUnitId +
                                                                                        " == >Property: " + ve.PropertyName +
                                                                                        ", Error: " + ve.ErrorMessage, "");
                    }
                }
                hasError = true;
            }
            catch (UpdateException ex)
            {
                AppLog.Error("ProductUnitDAO", "SaveProductUnit(2)", "Error in record - ProductUnitID: " + currentProductUnitId +
                                                                                ", Error Message: " + ex.ToString(), "");
                hasError = true;
            }
            catch (DbUpdateException ex)
            {
                AppLog.Error("ProductUnitDAO", "SaveProductUnit(3)", "Error in record - ProductUnitID: " + currentProductUnitId +
                                                                                ", Error Message: " + ex.ToString(), "");
                hasError = true;
            }
            catch (Exception ex)
            {
                hasError = true;
                AppLog.Error("ProductUnitDAO", "SaveProductUnit(4)", "Error in record - ProductUnitID: " + currentProductUnitId +
                                                                                ", Error Message: " + ex.ToString(), "");
            }

            // True means an exception was caught and logged; false means every record in the list
            // was saved.
            return hasError;
        }

        /// <summary>
        /// This method is used to update last date for syncronization of
        /// product unit infromation to client server .
        /// </summary>
        /// <param name="updateSyncDate"></param>
        /// <returns></returns>
        public bool UpdateSyncDateTime(DateTime updateSyncDate)
        {
            bool returnStatus = false;

            try
            {
                // Every SyncDetails row named "ProductUnit" gets the new time; with no such row
                // nothing changes and the method still returns true.
                var syncDetails = (from SyncDetails in PTDB.SyncDetails
                                         where SyncDetails.TableName == "ProductUnit"
                                         select SyncDetails);

                foreach (var syncDetail in syncDetails)
                {
                    syncDetail.LastSyncDate = updateSyncDate;
                }
                PTDB.SaveChanges();
                returnStatus = true;
            }
            catch (Exception ex)
            {
                // Any failure is logged with the full exception text and reported as false.
                AppLog.Error("ProductUnitDAO", "UpdateSyncDateTime", ex.ToString(), "");
            }
            return returnStatus;
        }
        #endregion
    }
}
