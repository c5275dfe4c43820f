/*
 * Keeps the local tile-group staging tables in step with sync data, using the PTDB context
 * inherited from BaseDA. It reads the group's last sync date from the SyncDetails row named
 * "TileGroup", inserts or updates TempGroups one record at a time, and writes a new sync date
 * back. It can also run the sp_CopyTilesData stored procedure and empty the four Temp tables.
 * Apart from the date read and the first id query in the save method, failures are logged through
 * AppLog and returned as a bool. SaveTileGroup returns true on failure, while the other bool
 * methods return true on success.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data.Entity.Core;
using TelreVo.DTO;
using TelreVo.Common;
using PTEntityModel;
using System.Data.Entity.Infrastructure;
using System.Data.Entity.Validation;
using System.Data.Entity.Core.Objects;

namespace TelreVo.DAO
{
    /// <summary>
    /// Insert, Update TileGroups data To Database.
    /// </summary>
    internal class TileGroupDAO : BaseDA
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="TileGroupDAO"/> class.
        /// </summary>
        public TileGroupDAO()
        { }

        /// <summary>
        /// Get last sync datetime.
        /// </summary>
        /// <returns>Return Last sync datetime.</returns>
        public DateTime GetTileGroupLastSyncDate()
        {
            // SingleOrDefault throws if more than one SyncDetails row has TableName "TileGroup"
            // and gives null if there is none; this method catches nothing, so that error reaches
            // the caller.
            var SyncDate = (from p in PTDB.SyncDetails where p.TableName == "TileGroup" select p.LastSyncDate).SingleOrDefault();
            // A missing row and a null LastSyncDate both fall back to CoreHelper.DefaultDateTime,
            // so callers always get a DateTime.
            return SyncDate != null ? Convert.ToDateTime(SyncDate) : CoreHelper.DefaultDateTime;
        }

        /// <summary>
        /// Sync TileGroup Data. TileGroup data inserts into TempGroup table.
        /// </summary>
        /// <param name="tileGroupData">TileGroup records.</param>
        /// <returns>Return Sync status. true - failure, false - success.</returns>
        public bool SaveTileGroup(IList<TileGroupDTO> tileGroupData)
        {
            // The flag works in reverse: true means at least one failure, as the returns doc says.
            bool hasErrors = false;
            // Holds the id of the record being processed so each catch block can name it; it stays
            // 0 if the mapping at 51 fails before the loop starts.
            int? tileGroupId = 0;     // Used on catch block
            TempGroups existingTileGroup = null;
            string groupName = string.Empty;
            // The existing ids are read once, outside the try, so a failure here goes to the
            // caller. The insert-or-update choice for every record is made against this list.
            var groupIds = PTDB.TempGroups.Select(m => m.GroupId).ToArray();
            try
            {
                // Turned back on at 111, after the catch blocks; because every exception is
                // caught, the flag is restored on both the success and the failure paths.
                PTDB.Configuration.AutoDetectChangesEnabled = false;
                // ToList forces the mapping to run here, inside the try, so a failed cast of
                // tileGroupId goes to the catch blocks below.
                IList<TempGroups> lstTileGroups = tileGroupData.Select(data => new TempGroups()
                {
                    GroupId = (int)data.tileGroupId,
                    GroupName = data.tileGroupName,
                    GroupX = data.tileGroupX,
                    GroupY = data.tileGroupY,
                    GroupColor = data.color,
                    IsDefaultSelected = data.isDefault
                }).ToList();
                int index = 0;
                foreach (var tileGroup in lstTileGroups)
                {
                    tileGroupId = tileGroup.GroupId;
                    index = index + 1;
                    if (!groupIds.Contains(tileGroup.GroupId))
                    {
                        PTDB.TempGroups.Add(tileGroup);
                    }
                    else
                    {
                        // Loads the tracked row so its columns can be overwritten in place; if the
                        // row has gone since the snapshot, the record is skipped with no error.
                        existingTileGroup = PTDB.TempGroups.Where(m => m.GroupId == tileGroup.GroupId).FirstOrDefault();
                        if (existingTileGroup != null)
                        {
                            existingTileGroup.GroupId = tileGroup.GroupId;
                            existingTileGroup.GroupName = tileGroup.GroupName;
                            existingTileGroup.GroupX = tileGroup.GroupX;
                            existingTileGroup.GroupY = tileGroup.GroupY;
                            existingTileGroup.GroupColor = tileGroup.GroupColor;
                            existingTileGroup.IsDefaultSelected = tileGroup.IsDefaultSelected;
                        }
                    }
                    // Each record is saved on its own, so records before a failing one stay
                    // committed and the records after it are not processed.
                    PTDB.SaveChanges();
                }
            }
            catch (DbEntityValidationException dbEx)
            {
                // Each property-level validation message is logged with the id of the current
                // record.
                foreach (var validationErrors in dbEx.EntityValidationErrors)
                {
                    foreach (var validationError in validationErrors.ValidationErrors)
                    {
                        AppLog.Error("TileGroupDAO", "SaveTileGroups(1)", "Error in record - TileGroupID: " + tileGroupId + ", == >Property: " + validationError.PropertyName + ", Error: " + validationError.ErrorMessage, "");
                    }
                }
                hasErrors = true;
            }
            catch (UpdateException updateExp)
            {
                AppLog.Error("TileGroupDAO", "SaveTileGroups(2)", "Error in record - TileGroupID: " + tileGroupId + ", Error Message: " + updateExp.ToString(), "");
                hasErrors = true;
            }
            catch (DbUpdateException dbUpdateExp)
            {
                AppLog.Error("TileGroupDAO", "SaveTileGroups(3)", "Error in record - TileGroupID: " + tileGroupId + ", Error Message: " + dbUpdateExp.ToString(), "");
                hasErrors = true;
            }
            catch (Exception ex)
            {
                hasErrors = true;
                AppLog.Error("TileGroupDAO", "SaveTileGroups(4)", "Error in record - TileGroupID: " + tileGroupId + ", Error Message: " + ex.ToString(), "");
            }
            PTDB.Configuration.AutoDetectChangesEnabled = true;
            return hasErrors;
        }

        /// <summary>
        /// Updates SyncDetail table with LastSyncDate.
        /// </summary>
        /// <param name="updateSyncDate">Sync Date Value.</param>
        /// <returns>Return Sync Status - Success/Failure.</returns>
        public bool UpdateSyncDateTime(DateTime updateSyncDate)
        {
            bool result = false;
            try
            {
                var syncDetails = from SyncDetails in PTDB.SyncDetails
                                  where SyncDetails.TableName == "TileGroup"
                                  select SyncDetails;
                // Every row named "TileGroup" gets the same date; if there is none, SaveChanges
                // has nothing to write and the method still returns true.
                foreach (var SyncDetails in syncDetails)
                {
                    SyncDetails.LastSyncDate = updateSyncDate;
                }
                PTDB.SaveChanges();
                result = true;
            }
            catch (Exception ex)
            {
                AppLog.Error("TileGroupDAO", "UpdateSyncDateTime", ex.ToString(), "");
            }
            return result;
        }

        /// <summary>
        /// Checking, Whether CopyTilesData is successfull or not.
        /// Success - 1, Failure - 0.
        /// </summary>
        /// <returns>Return, CopyTilesData status. Success/Failure.</returns>
        public bool IsCopyTilesDataSuccessful()
        {
            bool result = false;
            try
            {
                var isSuccess = new ObjectParameter("IsSuccess", "0");
                ObjectResult<int?> output = PTDB.sp_CopyTilesData(isSuccess);
                // Only the first value of the procedure's result set is read, and an empty set
                // gives null.
                var val = output.ToList().FirstOrDefault();
                // Example: a value of 1 gives true, while 0, null or no rows give false, as does
                // any exception logged at 162.
                if (val == 1 && val != null)
                    result = true;
                else
                    result = false;
            }
            catch (Exception ex)
            {
                AppLog.Error("TileGroupDAO", "IsCopyTilesDataSuccessful", ex.ToString(), "");
            }
            return result;
        }

        /// <summary>
        /// Remove all the old Tile Groups, Folders and Tiles.
        /// </summary>
        /// <returns>Returns, remove older data status. Success/Failure.</returns>
        public bool RemoveOldFolderAndTileData()
        {
            bool result = false;
            List<TempFolders> lstOldFolderdata = null;
            List<TempTileProducts> lstOldTileProductdata = null;
            List<TempTiles> lstOldTiledata = null;
            List<TempGroups> lstOldTileGroupdata = null;
            try
            {
                // Tables are cleared in this order: tile products, tiles, folders, then groups,
                // each with its own SaveChanges. A failure partway leaves the earlier tables
                // already emptied, and the method returns false.
                lstOldTileProductdata = PTDB.TempTileProducts.ToList();
                if (lstOldTileProductdata != null && lstOldTileProductdata.Count > 0)
                {
                    PTDB.TempTileProducts.RemoveRange(lstOldTileProductdata);
                    PTDB.SaveChanges();
                }
                lstOldTiledata = PTDB.TempTiles.ToList();
                if (lstOldTiledata != null && lstOldTiledata.Count > 0)
                {
                    PTDB.TempTiles.RemoveRange(lstOldTiledata);
                    PTDB.SaveChanges();
                }
                lstOldFolderdata = PTDB.TempFolders.ToList();
                if (lstOldFolderdata != null && lstOldFolderdata.Count > 0)
                {

                    // Each folder's ParentFolderId is cleared and saved before the bulk removal,
                    // so no folder still points at another folder in the set being deleted.
                    foreach (var item in lstOldFolderdata)
                    {
                        item.ParentFolderId = null;
                        PTDB.SaveChanges();
                    }
                    PTDB.TempFolders.RemoveRange(lstOldFolderdata);
                    PTDB.SaveChanges();
                }

                lstOldTileGroupdata = PTDB.TempGroups.ToList();
                if (lstOldTileGroupdata != null && lstOldTileGroupdata.Count > 0)
                {
                    PTDB.TempGroups.RemoveRange(lstOldTileGroupdata);
                    PTDB.SaveChanges();
                }
                // Reached only after all four stages finish; every catch below only logs, so
                // result stays false.
                result = true;
            }
            catch (DbEntityValidationException dbEx)
            {
                foreach (var validationErrors in dbEx.EntityValidationErrors)
                {
                    foreach (var validationError in validationErrors.ValidationErrors)
                    {
                        AppLog.Error("TileGroupDAO", "RemoveOldFolderAndTileData(1)", " == >Property: " + validationError.PropertyName + ", Error: " + validationError.ErrorMessage, "");
                    }
                }
            }
            catch (UpdateException updateExp)
            {
                AppLog.Error("TileGroupDAO", "RemoveOldFolderAndTileData(2)", updateExp.ToString(), "");
            }
            catch (DbUpdateException dbUpdateExp)
            {
                AppLog.Error("TileGroupDAO", "RemoveOldFolderAndTileData(3)", dbUpdateExp.ToString(), "");
            }
            catch (Exception ex)
            {
                AppLog.Error("TileGroupDAO", "RemoveOldFolderAndTileData(4)", ex.ToString(), "");
            }
            return result;
        }
    }
}
