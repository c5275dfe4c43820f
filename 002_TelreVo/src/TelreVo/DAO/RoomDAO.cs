/*
 * Keeps local room data in step with incoming room data by using a staging table and a sync
 * watermark. The "Rooms" row of SyncDetails holds the last sync date, which GetRoomLastSyncDate
 * reads and UpdateSyncDateTime moves forward. SaveRooms upserts incoming rooms into TempRooms, and
 * IsCopyRoomsTablesDataSuccessful runs sp_CopyRoomsTablesData and reads its output flag.
 * RemoveOldRoomAndTableData empties TempTables and TempRooms. Unlike the other data access
 * classes, every method here works on the inherited PTDB context instead of opening a new BaseDA.
 */
using System;
using System.Data.Entity.Migrations;
using System.Data.Entity;
using System.Data.Entity.Validation;
using System.Linq;
using System.Collections.Generic;
using TelreVo.Common;
using TelreVo.DTO;
using PTEntityModel;
using System.Data.SqlClient;
using System.Configuration;
using System.Data;
using System.Data.Entity.Core.Objects;


namespace TelreVo.DAO
{
    internal class RoomDAO : BaseDA
    {
        public DateTime GetRoomLastSyncDate()
        {
            DateTime? roomLastSyncDate = PTDB.SyncDetails.Where(p => p.TableName == "Rooms").Select(p => p.LastSyncDate).SingleOrDefault();
            // A missing "Rooms" row or a null LastSyncDate falls back to
            // CoreHelper.DefaultDateTime. More than one "Rooms" row makes SingleOrDefault throw,
            // and that exception is not caught here.
            return roomLastSyncDate.HasValue ? Convert.ToDateTime(roomLastSyncDate) : CoreHelper.DefaultDateTime;
        }

        public bool SaveRooms(IList<RoomDTO> roomData)
        {
            bool isError = false;
            int currentRoomID = 0;
            TempRooms existingRoom = null;
            // This snapshot of ids already staged is taken once, before the loop, and it decides
            // between insert and update for each incoming room.
            int[] existingRoomIDs = PTDB.TempRooms.Select(m => m.RoomId).ToArray();
            try
            {
                // Automatic change detection is off for the loop and is switched back on after the
                // try/catch, whether the rooms were saved or an error was logged.
                PTDB.Configuration.AutoDetectChangesEnabled = false;
                List<TempRooms> tempRoom = roomData.Select(room => new TempRooms { RoomId = room.roomId, RoomName = room.roomName, SortOrder = room.sortOrder, IsActive = room.isActive, IsDeleted = room.isDeleted }).ToList();

                int t = 0;
                foreach (TempRooms room in tempRoom)
                {
                    currentRoomID = room.RoomId;
                    t++;
                    //INSERT
                    if (!existingRoomIDs.Contains(room.RoomId))
                    {
                        PTDB.TempRooms.Add(room);
                    }
                    //UPDATE
                    else
                    {
                        existingRoom = PTDB.TempRooms.Where(m => m.RoomId == room.RoomId).FirstOrDefault();
                        if (existingRoom != null)
                        {
                            existingRoom.RoomId = room.RoomId;
                            existingRoom.RoomName = room.RoomName;
                            existingRoom.SortOrder = room.SortOrder;
                            existingRoom.IsActive = room.IsActive;
                            existingRoom.IsDeleted = room.IsDeleted;
                        }
                    }
                    // Saving after every room means a failure stops the loop with the earlier
                    // rooms already stored, and currentRoomID in the log names the room that
                    // failed.
                    PTDB.SaveChanges();
                }

            }
            catch (DbEntityValidationException ex)
            {
                foreach (DbEntityValidationResult eve in ex.EntityValidationErrors)
                {
                    foreach (DbValidationError ve in eve.ValidationErrors)
                    {
                        AppLog.Error("RoomDAO", "SaveRooms(1)", "Error in record - RoomID: " + currentRoomID + " == >Property: " + ve.PropertyName + ", Error: " + ve.ErrorMessage, "");
                    }
                }
                isError = true;
            }
            catch (System.Data.Entity.Core.UpdateException ex)
            {
                AppLog.Error("RoomDAO", "SaveRooms(2)", "Error in record - RoomID: " + currentRoomID + ", Error Message: " + ex.ToString(), "");
                isError = true;
            }
            catch (System.Data.Entity.Infrastructure.DbUpdateException ex)
            {
                AppLog.Error("RoomDAO", "SaveRooms(3)", "Error in record - RoomID: " + currentRoomID + ", Error Message: " + ex.ToString(), "");
                isError = true;
            }
            catch (Exception ex)
            {
                isError = true;
                AppLog.Error("RoomDAO", "SaveRooms(4)", "Error in record - RoomID: " + currentRoomID + ", Error Message: " + ex.ToString(), "");
            }
            PTDB.Configuration.AutoDetectChangesEnabled = true;
            // Unlike the other methods, the result is an error flag: true means something failed,
            // and false means every room was saved.
            return isError;
        }

        public bool UpdateSyncDateTime(DateTime updateSyncDate)
        {
            bool isSuccess = false;
            try
            {
                // Every SyncDetails row named "Rooms" gets the new date. With no such row,
                // SaveChanges has nothing to write and the method still returns true.
                var sd = PTDB.SyncDetails.Where(SyncDetails => SyncDetails.TableName == "Rooms");
                foreach (var item in sd)
                {
                    item.LastSyncDate = updateSyncDate;
                }
                //Update an entry
                PTDB.SaveChanges();
                isSuccess = true;
            }
            catch (Exception ex)
            {
                AppLog.Error("RoomDAO", "UpdateSyncDateTime", ex.ToString(), "");
            }
            return isSuccess;
        }

        public bool IsCopyRoomsTablesDataSuccessful()
        {
            bool success = false;
            try
            {
                // The output parameter starts at "0", and only a value of 1 written back by the
                // procedure counts as success. Any other value, or an exception, gives false.
                var result = new ObjectParameter("IsSuccess", "0");
                this.PTDB.sp_CopyRoomsTablesData(result);
                if (Convert.ToInt32(result.Value) == 1)
                    success = true;
                else
                    success = false;
            }
            catch (Exception ex)
            {
                AppLog.Error("RoomDAO", "IsCopyRoomsTablesDataSuccessful", ex.ToString(), "");
            }
            return success;
        }

        public bool RemoveOldRoomAndTableData()
        {
            bool isSuccess = false;
            List<TempRooms> tempRooms = null;
            List<TempTables> tempTables = null;
            try
            {
                // TempTables rows are deleted and saved before TempRooms rows, each with its own
                // SaveChanges, so if the room deletion fails the table rows are already gone. An
                // empty table skips its save and still counts as success.
                tempTables = PTDB.TempTables.ToList();
                if (tempTables != null && tempTables.Count > 0)
                {
                    PTDB.TempTables.RemoveRange(tempTables);
                    PTDB.SaveChanges();
                }

                tempRooms = PTDB.TempRooms.ToList();
                if (tempRooms != null && tempRooms.Count > 0)
                {
                    PTDB.TempRooms.RemoveRange(tempRooms);
                    PTDB.SaveChanges();
                }

                isSuccess = true;
            }
            catch (DbEntityValidationException ex)
            {
                foreach (var eve in ex.EntityValidationErrors)
                {
                    foreach (var ve in eve.ValidationErrors)
                    {
                        AppLog.Error("RoomDAO", "RemoveOldRoomAndTableData(1)", " == >Property: " + ve.PropertyName + ", Error: " + ve.ErrorMessage, "");
                    }
                }
            }
            catch (System.Data.Entity.Core.UpdateException ex)
            {
                AppLog.Error("RoomDAO", "RemoveOldRoomAndTableData(2)", ex.ToString(), "");
            }
            catch (System.Data.Entity.Infrastructure.DbUpdateException ex)
            {
                AppLog.Error("RoomDAO", "RemoveOldRoomAndTableData(3)", ex.ToString(), "");
            }
            catch (Exception ex)
            {
                AppLog.Error("RoomDAO", "RemoveOldRoomAndTableData(4)", ex.ToString(), "");
            }
            return isSuccess;
        }
    }
}
