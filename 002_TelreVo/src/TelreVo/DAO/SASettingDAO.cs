/*
 * Copies SASettings records from incoming DTOs into the PTDB context and stores the time of the
 * last sync in the SyncDetails row named "SASettings". GetSASettingsLastSyncDate reads that time,
 * SaveSASettings writes the changed records, and UpdateSyncDateTime records the new time. All
 * three use the PTDB context inherited from BaseDA. SaveSASettings matches records by Code: it
 * inserts codes it does not know and updates IsActive on codes it does. It returns true when an
 * error occurred, while UpdateSyncDateTime returns true on success.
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
    public class SASettingDAO : BaseDA
    {
        /// <summary>
        /// Get Last Modified Date for SASettings
        /// </summary>
        /// <returns></returns>
        public DateTime GetSASettingsLastSyncDate()
        {

            // SingleOrDefault yields null when no "SASettings" row exists and throws if more than
            // one does; that exception is not caught here.
            var dtModified = (from p in PTDB.SyncDetails where p.TableName == "SASettings" select p.LastSyncDate).SingleOrDefault();

            // A missing row and a null LastSyncDate both fall back to CoreHelper.DefaultDateTime,
            // so the caller gets a date rather than null.
            return dtModified.HasValue ? Convert.ToDateTime(dtModified) : CoreHelper.DefaultDateTime;
        }


        public bool SaveSASettings(IList<SASettingDTO> saSettingsData)
        {
            bool isErrorOccured = false;
            SASettings savedSASettings = null; // This is used to add or update the entity only when it is not existed or updated only on those conditions 
            // Holds the code of the record being processed, so the catch blocks can name it in the
            // log.
            var sasettingsCode = "";
            //Fetch all sasettings code
            var sasettingsCodes = PTDB.SASettings.Select(m => m.Code).ToArray();
            try
            {
                // Only Id, Code and IsActive are mapped, and Id is taken from the DTO as given.
                var saSettingsList = saSettingsData.Select(sasettings => new SASettings
                {

                    Id = sasettings.Id,
                    Code = sasettings.code,
                    IsActive=sasettings.isActive
                }).ToList();
                foreach (var saSettings in saSettingsList)
                {
                    sasettingsCode = saSettings.Code;
                    // Codes are checked against the snapshot read before the loop, and that
                    // snapshot is not updated as records are inserted.
                    if (!sasettingsCodes.Contains(saSettings.Code))
                    {
                        PTDB.SASettings.Add(saSettings); // Inserting the entire record if record is not there
                        // Each record is saved on its own, so records before a failing one stay
                        // committed; the first exception ends the loop and later records are not
                        // attempted.
                        PTDB.SaveChanges();
                    }
                    else
                    {
                        savedSASettings = PTDB.SASettings.Where(m => m.Code ==saSettings.Code).FirstOrDefault();

                        if (savedSASettings != null)
                        {
                            // The row was found by this same Code, so IsActive is the only value
                            // that can actually change.
                            savedSASettings.Code = saSettings.Code; 
                            savedSASettings.IsActive = saSettings.IsActive; 

                        }
                        PTDB.SaveChanges();
                       
                    }
                }
            }

            catch (DbEntityValidationException ex)
            {
                foreach (DbEntityValidationResult validationResult in ex.EntityValidationErrors)
                {
                    foreach (DbValidationError validationError in validationResult.ValidationErrors)
                    {
                        // One log line is written per failing property, tagged with the code that
                        // was being processed.
                        AppLog.Error("SASettingDAO", "SaveSASettings(1)", "Error in record - code " + sasettingsCode + ", == >Property: " + validationError.PropertyName + ", Error: " + validationError.ErrorMessage, "");

                    }
                }
                isErrorOccured = true;
            }
            catch (UpdateException ex)
            {
                AppLog.Error("SASettingDAO", "SaveSASettings(2)", "Error in record - code " + sasettingsCode + ", Error Message: " + ex.ToString(), "");
                isErrorOccured = true;
            }
            catch (DbUpdateException ex)
            {
                AppLog.Error("SASettingDAO", "SaveSASettings(3)", "Error in record - code " + sasettingsCode + ", Error Message: " + ex.ToString(), "");
                isErrorOccured = true;
            }
            catch (Exception ex)
            {
                isErrorOccured = true;
                AppLog.Error("SASettingDAO", "SaveSASettings(4)", "Error in record - code " + sasettingsCode + ", Error Message: " + ex.ToString(), "");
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
                // Every SyncDetails row named "SASettings" gets the new date; if there is no such
                // row, nothing is written and the method still returns true.
                var saSettingsDetails = from m in PTDB.SyncDetails where m.TableName == "SASettings" select m;
                foreach (var saSettingsDetail in saSettingsDetails)
                {
                    saSettingsDetail.LastSyncDate = updateSyncDate;
                }

                PTDB.SaveChanges();
                isSaved = true;
            }
            catch (Exception ex)
            {
                AppLog.Error("SASettingDAO", "UpdateSyncDateTime", ex.ToString(), "");
                
            }
            return isSaved;
        }

    }


}
