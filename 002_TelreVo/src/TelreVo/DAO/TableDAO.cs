/*
 * Copies table records from incoming TableDTOs into the TempTables set of the PTDB context and
 * stores the time of the last sync in the SyncDetails row named "Tables". GetTableLastSyncDate,
 * SaveTables and UpdateSyncDateTime form a read, save and stamp sequence over the PTDB context
 * inherited from BaseDA. SaveTables matches records by TableId: it adds ids it does not know and
 * copies every mapped field onto ids it does, saving after each record. It returns true when an
 * error occurred, while UpdateSyncDateTime returns true on success. The class has no access
 * modifier, so it is visible only inside its assembly.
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
using System.Data.Entity;
namespace TelreVo.DAO
{
    class TableDAO : BaseDA
    {
        /// <summary>
        /// Get Last Modified Date for Tables
        /// </summary>
        /// <returns></returns>
        public DateTime GetTableLastSyncDate()
        {
            // SingleOrDefault yields null when no "Tables" row exists and throws if more than one
            // does; that exception is not caught here.
            var dtModified = (from p in PTDB.SyncDetails where p.TableName == "Tables" select p.LastSyncDate).SingleOrDefault();

            // A missing row and a null LastSyncDate both fall back to CoreHelper.DefaultDateTime.
            return dtModified.HasValue ? Convert.ToDateTime(dtModified) : CoreHelper.DefaultDateTime;
        }
        public bool SaveTables(IList<TableDTO> tableData)
        {
            bool isErrorOccured = false;
            // Holds the id of the record being processed, for the log; it stays 0 if the failure
            // happens before the first record.
            int tableID = 0;
            TempTables savedTable = null;
            DbSet<TempTables> dbTable = this.PTDB.TempTables;
            //Fetch all table ids
            var tableIds = dbTable.Select(m => m.TableId).ToArray();
            try
            {
                // Automatic change detection is off for the whole loop and is turned back on in
                // the finally block, so the shared context gets it back even when an exception is
                // thrown.
                this.PTDB.Configuration.AutoDetectChangesEnabled = false;

                // Deletion arrives only as the IsDeleted flag, so this method never removes a row.
                var tables = tableData.Select(table => new TempTables
                {
                    TableId = table.tableId,
                    TableNumber = table.tableNumber,
                    RoomId = table.roomId,
                    IsActive = table.isActive,
                    IsDeleted=table.isDeleted
                }).ToList();

                foreach (var table in tables)
                {
                    tableID = table.TableId;
                    // Ids are checked against the snapshot taken before the loop. For example,
                    // with stored ids {1, 2} and incoming ids 2 and 3, id 2 is updated and id 3 is
                    // added.
                    if (!tableIds.Contains(table.TableId))
                    {
                        this.PTDB.TempTables.Add(table); // Inserting the entire record if record is not there
                    }
                    else
                    {
                        // Loads the stored row with the same TableId so its fields can be
                        // overwritten in place.
                        savedTable = this.PTDB.TempTables.Where(m => m.TableId == table.TableId).FirstOrDefault();

                        if (savedTable != null)
                        {
                            savedTable.TableId = table.TableId;
                            savedTable.TableNumber = table.TableNumber;
                            savedTable.RoomId = table.RoomId;
                            savedTable.IsActive = table.IsActive;
                            savedTable.IsDeleted = table.IsDeleted;
                        }
                    }

                    // SaveChanges runs once per record in both branches, so records before a
                    // failing one stay saved; the first exception ends the loop.
                    this.PTDB.SaveChanges();
                }
            }
            catch (DbEntityValidationException ex)
            {
                // One log line is written per failing property, tagged with the TableID that was
                // being processed.
                foreach (DbEntityValidationResult validationResult in ex.EntityValidationErrors)
                {
                    foreach (DbValidationError validationError in validationResult.ValidationErrors)
                    {
                        AppLog.Error("TableDAO",
                                     "SaveTables(1)",
                                     "Error in record - TableID: " + tableID + ", == >Property: "
                                     + validationError.PropertyName
                                     + ", Error: " + validationError.ErrorMessage, "");
                    }
                }
                isErrorOccured = true;
            }
            catch (UpdateException ex)
            {
                AppLog.Error("TableDAO",
                             "SaveTables(2)",
                             "Error in record - TableID: " + tableID + ", Error Message: " + ex.ToString(), "");
                isErrorOccured = true;
            }
            catch (DbUpdateException ex)
            {
                AppLog.Error("TableDAO",
                             "SaveTables(3)",
                             "Error in record - TableID: " + tableID + ", Error Message: " + ex.ToString(), "");
                isErrorOccured = true;
            }
            catch (Exception ex)
            {
                isErrorOccured = true;
                AppLog.Error("TableDAO",
                             "SaveTables(4)",
                             "Error in record - TableID: " + tableID + ", Error Message: " + ex.ToString(), "");
            }
            finally
            {
                PTDB.Configuration.AutoDetectChangesEnabled = true;
            }
            // True here means failure, the opposite of UpdateSyncDateTime's return value.
            return isErrorOccured;
        }

        /// <summary>
        /// Update the sync date time to syn details table
        /// </summary>
        /// <param name="updateSyncDate"></param>
        /// <returns></returns>
        public bool UpdateSyncDateTime(DateTime updateSyncDate)
        {
            bool isSaved = false;
            try
            {
                // Every SyncDetails row named "Tables" gets the new date; if there is no such row,
                // nothing is written and the method still returns true.
                var tableDetails = from m in PTDB.SyncDetails where m.TableName == "Tables" select m;
                foreach (var tableDetail in tableDetails)
                {
                    tableDetail.LastSyncDate = updateSyncDate;
                }

                PTDB.SaveChanges();
                isSaved = true;
            }
            catch (Exception ex)
            {
                AppLog.Error("TableDAO", "UpdateSyncDateTime", ex.ToString(), "");
                
            }
            return isSaved;
        }

    }


}
