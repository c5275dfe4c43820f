/*
 * Keeps the local ZipCode table and its sync timestamp in step with incoming zip code data through
 * the inherited PTDB context. GetZipCodeLastSyncDate reads the SyncDetails row whose TableName is
 * "ZipCode". SaveZipCode inserts or updates each ZipCodeDTO and saves it at once.
 * UpdateSyncDateTime writes a new LastSyncDate to that same row. The two write methods report in
 * opposite ways: SaveZipCode returns true when an error was caught, while UpdateSyncDateTime
 * returns true on success.
 */
using TelreVo.Common;
using TelreVo.DTO;
using PTEntityModel;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Data.Entity.Infrastructure;
using System.Data.Entity.Validation;
using System.Linq;

namespace TelreVo.DAO
{
    public class ZipCodeDAO : BaseDA
    {
        public DateTime GetZipCodeLastSyncDate()
        {
            // SingleOrDefault gives the default value when no "ZipCode" row exists, which the next
            // line turns into CoreHelper.DefaultDateTime, and throws if more than one row matches.
            var dateResult = PTDB.SyncDetails.Where(p => p.TableName == "ZipCode").Select(p => p.LastSyncDate).SingleOrDefault();
            return dateResult != null ? Convert.ToDateTime(dateResult) : CoreHelper.DefaultDateTime;
        }
        public bool SaveZipCode(IList<ZipCodeDTO> zipCodeData)
        {
            ZipCode localZipCode = null;
            bool catchException = false;
            string catchExceptionZipCode = string.Empty;

            // Snapshot of the Ids present before any insert; it is not refreshed inside the loop,
            // so it decides insert or update by what existed when the method began.
            int[] allIndexIds = PTDB.ZipCode.Select(m => m.Id).ToArray();

            try
            {
                // Skips the automatic change scan that Add and SaveChanges would otherwise run
                // while the loop works; the setting is restored after the catch blocks.
                PTDB.Configuration.AutoDetectChangesEnabled = false;
                var listItem = zipCodeData.Select(zipCode => new ZipCode()
                {
                    Id = zipCode.id,
                    ZipCode1 = zipCode.zipCode,
                    City = zipCode.city
                }).ToList();
                //Update or Insert record
                foreach (var zipCode in listItem)
                {
                    // Held outside the loop so any catch block can name the zip code being
                    // processed when the failure happened.
                    catchExceptionZipCode = zipCode.ZipCode1;
                    if (!allIndexIds.Contains(zipCode.Id))
                    {
                        PTDB.ZipCode.Add(zipCode);
                    }
                    else
                    {
                        // Re-reads the row by Id; if it no longer exists the result is null and
                        // this record is left unchanged.
                        localZipCode = PTDB.ZipCode.Where(m => m.Id == zipCode.Id).FirstOrDefault();
                        if (localZipCode != null)
                        {
                            localZipCode.Id = zipCode.Id;
                            localZipCode.ZipCode1 = zipCode.ZipCode1;
                            localZipCode.City = zipCode.City;
                        }
                    }
                    // Saving per record means rows saved before a failure stay saved, and the
                    // first exception ends the loop, leaving later records untouched.
                    PTDB.SaveChanges();
                }
            }
            catch (DbEntityValidationException dbEx)
            {
                foreach (var validationErrors in dbEx.EntityValidationErrors)
                {
                    // One invalid entity can carry several property errors, and each gets its own
                    // log line.
                    foreach (var validationError in validationErrors.ValidationErrors)
                    {
                        AppLog.Error("ZipCodeDAO", "SaveZipCode(1)", "Error in record - ZipCode: " + catchExceptionZipCode + ", == >Property: " + validationError.PropertyName + ", Error: " + validationError.ErrorMessage, "");
                    }
                }
                catchException = true;
            }
            catch (System.Data.Entity.Core.UpdateException ex)
            {
                AppLog.Error("ZipCodeDAO", "SaveZipCode(2)", "Error in record - ZipCode: " + catchExceptionZipCode + ", Error Message: " + ex.ToString(), "");
                catchException = true;
            }
            catch (DbUpdateException ex)
            {
                AppLog.Error("ZipCodeDAO", "SaveZipCode(3)", "Error in record - ZipCode: " + catchExceptionZipCode + ", Error Message: " + ex.ToString(), "");
                catchException = true;
            }
            catch (Exception ex)
            {
                catchException = true;
                AppLog.Error("ZipCodeDAO", "SaveZipCode(4)", "Error in record - ZipCode: " + catchExceptionZipCode + ", Error Message: " + ex.ToString(), "");
            }
            // Reached after success or after any exception, since the final catch takes every
            // exception type.
            PTDB.Configuration.AutoDetectChangesEnabled = true;
            // True signals that a failure was logged, not that the save succeeded.
            return catchException;
        }
        public bool UpdateSyncDateTime(DateTime updateSyncDate)
        {
            bool success = false;
            try
            {
                // Every row tagged "ZipCode" gets the new date; with no such row nothing changes
                // and the method still reports success.
                IQueryable<SyncDetails> details = PTDB.SyncDetails.Where(SyncDetails => SyncDetails.TableName == "ZipCode");
                foreach (SyncDetails entity in details)
                {
                    entity.LastSyncDate = updateSyncDate;
                }
                PTDB.SaveChanges();
                success = true;
            }
            catch (Exception ex)
            {
                AppLog.Error("ZipCodeDAO", "UpdateSyncDateTime", ex.ToString(), "");
            }
            return success;
        }
    }
}
