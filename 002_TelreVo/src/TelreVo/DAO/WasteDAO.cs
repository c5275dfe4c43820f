/*
 * Tracks locally recorded waste products through their upload. GetWasteData selects the unsynced
 * records that are due for a send, SaveWasteSyncData applies the result of that send to each
 * record, and the SyncDetails row for "WasteProduct" stores the last sync time. A failed record is
 * retried freely until its attempt count reaches maxAttempt. After that it waits
 * attemptDurationInHours from its last attempt before it is picked again. Errors are logged to
 * AppLog, not rethrown.
 */
using TelreVo.Common;
using TelreVo.DTO;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Data.Entity.Validation;

namespace TelreVo.DAO
{
    public class WasteDAO : BaseDA
    {
        /// <summary>
        /// Unlike the VAT rate version, this returns the stored date without any offset, or
        /// CoreHelper.DefaultDateTime when the date is missing.
        /// </summary>
        public DateTime GetWasteLastSyncDate()
        {
            var Sync = (from p in PTDB.SyncDetails where p.TableName == "WasteProduct" select p.LastSyncDate).SingleOrDefault();
            return Sync.HasValue ? Convert.ToDateTime(Sync) : CoreHelper.DefaultDateTime;
        }

        /// <summary>
        /// saveIdList holds the ids the receiver accepted, and sentWaste holds what was sent. The
        /// method returns true when an error was logged.
        /// </summary>
        public bool SaveWasteSyncData(WasteReponse wasteResponse, int[] saveIdList, int maxAttempt, IList<WasteDTO> sentWaste)
        {
            int WasteId = 0;
            bool IsWasteSaveError = false;
            // With no accepted ids, it returns false at once and leaves every attempt count
            // untouched.
            if (saveIdList == null || saveIdList.Count() == 0) return IsWasteSaveError;
            var sentIds = sentWaste.Select(m => m.wasteProductId).ToList();
            // This runs outside the try block, so an exception here reaches the caller instead of
            // being logged. Only records that were sent and are still unsynced are changed.
            var WasteList = PTDB.Waste.Where(m => m.IsSyncSuccess == false && sentIds.Contains(m.WasteId)).ToList();
            try
            {
                foreach (var item in WasteList)
                {
                    WasteId = item.WasteId;
                    if (saveIdList.Where(m => m == item.WasteId).Count() > 0)
                    {
                        item.IsSyncSuccess = true;
                    }
                    else if (item.FailSyncAttemptCount == maxAttempt)
                    {
                        // A record already at maxAttempt that fails again goes back to 1, which
                        // puts it into the unrestricted retry range of GetWasteData. For example,
                        // with maxAttempt 3 the counts go 1, 2, 3, then back to 1.
                        item.FailSyncAttemptCount = 1;
                    }
                    else
                    {
                        item.FailSyncAttemptCount = Convert.ToByte(item.FailSyncAttemptCount + 1);
                    }
                    // GetWasteData measures the waiting period for records at maxAttempt from this
                    // timestamp.
                    item.SyncAttemptDate = DateTime.Now;
                    // Each record is saved separately, so an exception leaves earlier records
                    // committed and later ones unchanged.
                    PTDB.SaveChanges();
                }
            }
            catch (DbEntityValidationException ex)
            {
                foreach (var eve in ex.EntityValidationErrors)
                {
                    foreach (var ve in eve.ValidationErrors)
                    {
                        AppLog.Error("WasteDAO", "SaveWasteSyncData(1)", "Error in record - WasteId " + WasteId + ", == >Property: " + ve.PropertyName + ", Error: " + ve.ErrorMessage, "");
                    }
                }
                IsWasteSaveError = true;
            }
            catch (System.Data.Entity.Core.UpdateException ue)
            {
                AppLog.Error("WasteDAO", "SaveWasteSyncData(2)", "Error in record - WasteId " + WasteId + ", Error Message: " + ue.ToString(), "");
                IsWasteSaveError = true;
            }
            catch (System.Data.Entity.Infrastructure.DbUpdateException ep)
            {
                AppLog.Error("WasteDAO", "SaveWasteSyncData(3)", "Error in record - WasteId " + WasteId + ", Error Message: " + ep.ToString(), "");
                IsWasteSaveError = true;
            }
            catch (Exception ex)
            {
                IsWasteSaveError = true;
                AppLog.Error("WasteDAO", "SaveWasteSyncData(4)", "Error in record - WasteId " + WasteId + ", Error Message: " + ex.ToString(), "");
            }
            return IsWasteSaveError;
        }

        /// <summary>
        /// Returns true after saving, even when no "WasteProduct" row exists, and false only after
        /// logging an exception.
        /// </summary>
        public bool UpdateWasteSyncDateTime(DateTime updateSyncDate)
        {
            bool isSuccess = false;
            try
            {
                var syncDetails = from SyncDetails in PTDB.SyncDetails
                                  where SyncDetails.TableName == "WasteProduct"
                                  select SyncDetails;

                foreach (PTEntityModel.SyncDetails syncDetail in syncDetails)
                {
                    syncDetail.LastSyncDate = updateSyncDate;
                }
                PTDB.SaveChanges();
                isSuccess = true;
            }
            catch (Exception ex)
            {
                AppLog.Error("WasteDAO", "UpdateSyncDateTime", ex.ToString(), "");
            }
            return isSuccess;
        }
    
        /// <summary>
        /// Returns up to limit unsynced records, oldest CreatedDateTime first. A record qualifies
        /// when its count is below maxAttempt, or when it equals maxAttempt and
        /// attemptDurationInHours have passed since SyncAttemptDate. For example, with 6 hours, a
        /// record last tried at 10:00 qualifies again from 16:00. On an exception, the result holds
        /// an empty list.
        /// </summary>
        public WasteDTOClass GetWasteData(int limit, int maxAttempt, int attemptDurationInHours)
        {
            WasteDTOClass wasteData = new WasteDTOClass() { wasteProductsData = new List<WasteDTO>() };
            try
            {
                // DbFunctions.AddHours lets the hour offset be computed inside the database query.
                wasteData.wasteProductsData = PTDB.Waste
                    .Where(w => (w.FailSyncAttemptCount < maxAttempt && w.IsSyncSuccess == false) ||
                        (w.FailSyncAttemptCount == maxAttempt && DateTime.Now >= DbFunctions.AddHours(w.SyncAttemptDate, attemptDurationInHours) && w.IsSyncSuccess == false))
                    .OrderBy(w => w.CreatedDateTime).Take(limit)
                    .Select(w => new WasteDTO
                    {
                        wasteProductId = w.WasteId,
                        comment = w.Comment,
                        quantity = w.Quantity,
                        defectType = w.DefectType,
                        productId = w.ProductId,
                        productName = w.ProductName,
                        purchasePrice = w.PurchasePrice,
                        orderId = w.OrderId,
                        orderUuid = w.OrderUuid,
                        posId = w.PosId,
                        createdBy = w.CreatedBy,
                        createdAt = w.CreatedDateTime
                    }).ToList();
            }
            catch (Exception ex)
            {
                AppLog.Error("WasteDAO", "GetWasteData", ex.ToString(), "");
            }
            return wasteData;
        }
}
}
