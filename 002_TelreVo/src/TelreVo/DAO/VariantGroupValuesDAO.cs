/*
 * Does the same sync for the VariantGroupValues table. It reads the last recorded sync time from
 * SyncDetails, upserts server records one at a time by VariantValueId, and then stamps the new
 * sync time. The save method returns true on failure, while the sync-date update returns true on
 * success. All database work goes through the shared PTDB context, and errors are logged via
 * AppLog rather than rethrown.
 */
using TelreVo.Common;
using TelreVo.DTO;
using PTEntityModel;
using System;
using System.Collections.Generic;
using System.Linq;

namespace TelreVo.DAO
{/// <summary>
/// Data Access Object class for VariantGroupVales
/// </summary>
    public class VariantGroupValuesDAO : BaseDA
    {
        /// <summary>
        /// Method to get the last VariantGroupValue's SyncDate from the Sync Details Table
        /// </summary>
        /// <returns>DateTime object</returns>
        public DateTime GetVariantLastSyncDate()
        {
            // Null when SyncDetails has no "VariantGroupValues" row; SingleOrDefault throws if
            // there are two or more.
            var lastSyncDate = (from p in PTDB.SyncDetails
                                where p.TableName == "VariantGroupValues"
                                select p.LastSyncDate).SingleOrDefault();


            if (lastSyncDate.HasValue)
            {
                // Returning two minutes before the stored time, for example 08:15 becomes 08:13,
                // makes consecutive fetch windows overlap.
                return Convert.ToDateTime(lastSyncDate).AddMinutes(-2);
            }
            else
            {
                return CoreHelper.DefaultDateTime;
            }
        }

        /// <summary>
        /// This method adds new variant Groups or updates any existing variant Groups as per the server sync data
        /// </summary>
        /// <param name="variantData">List of variant Groups data received from the server</param>
        /// <returns>True if failed, false if successful</returns>
        public bool SaveVariantGroupValues(IList<VariantGroupValueDTO> variantData)
        {
            VariantGroupValues existingVariantGroupValue = null;
            int currentVariantValueId = 0;
            bool transactionFailed = false;
            // This ID snapshot is taken before the try block and is not refreshed. A database
            // error here therefore escapes the method, and an ID new to the table that appears
            // twice in variantData is added both times.
            var currIDs = (from m in PTDB.VariantGroupValues select m.VariantValueId).ToArray();

            try
            {
                // Each DTO becomes a new entity; those whose ID already exists serve only as a
                // source of values for the tracked row.
                var listVariantGroupValues = (from variantValue in variantData
                                         select new VariantGroupValues
                                         {
                                             VariantValueId = variantValue.variantValueId,
                                             VariantValue = variantValue.variantValue,
                                             VariantGroupId = variantValue.variantGroupId,
                                             IsActive = variantValue.isActive,
                                             IsDeleted = variantValue.isDeleted
                                         }).ToList();

                foreach (VariantGroupValues variantGroupValue in listVariantGroupValues)
                {
                    currentVariantValueId = variantGroupValue.VariantValueId;
                    if (!currIDs.Contains(variantGroupValue.VariantValueId))
                    {
                        PTDB.VariantGroupValues.Add(variantGroupValue);
                    }
                    else
                    {
                        // The tracked row is fetched by key so that changing its properties marks
                        // it modified for the next SaveChanges; if it has vanished since the
                        // snapshot, the record is silently skipped.
                        existingVariantGroupValue = (from m in PTDB.VariantGroupValues where m.VariantValueId == variantGroupValue.VariantValueId select m).FirstOrDefault();

                        if (existingVariantGroupValue != null)
                        {
                            existingVariantGroupValue.VariantValueId = variantGroupValue.VariantValueId;
                            existingVariantGroupValue.VariantValue = variantGroupValue.VariantValue;
                            // VariantGroupId is overwritten too, so an existing value can be moved
                            // from one group to another.
                            existingVariantGroupValue.VariantGroupId = variantGroupValue.VariantGroupId;
                            existingVariantGroupValue.IsActive = variantGroupValue.IsActive;
                            existingVariantGroupValue.IsDeleted = variantGroupValue.IsDeleted;

                        }
                    }
                    // One SaveChanges per record: values saved before a failure remain, processing
                    // halts at the first exception, and currentVariantValueId identifies that
                    // record in the log.
                    PTDB.SaveChanges();
                }
            }

            catch (System.Data.Entity.Validation.DbEntityValidationException dbEx)
            {
                // One log entry is written per failed property, each carrying the same
                // VariantValueId.
                foreach (var validationErrors in dbEx.EntityValidationErrors)
                {
                    foreach (var validationError in validationErrors.ValidationErrors)
                    {
                        AppLog.Error("VariantGroupValuesDAO", "SaveVariantGroupValues(1)", "Error in record - VariantValueID: " + currentVariantValueId + ", == >Property: " + validationError.PropertyName + ", Error: " + validationError.ErrorMessage, "");
                    }
                }
                transactionFailed = true;
            }

            catch (System.Data.Entity.Core.UpdateException dbu)
            {
                AppLog.Error("VariantGroupValuesDAO", "SaveVariantGroupValues(2)", "Error in record - VariantValueID: " + currentVariantValueId + ", Error Message: " + dbu.ToString(), "");
                transactionFailed = true;
            }

            catch (System.Data.Entity.Infrastructure.DbUpdateException dbu)
            {
                AppLog.Error("VariantGroupValuesDAO", "SaveVariantGroupValues(3)", "Error in record - VariantValueID: " + currentVariantValueId + ", Error Message: " + dbu.ToString(), "");
                transactionFailed = true;
            }

            catch (Exception e)
            {
                transactionFailed = true;
                AppLog.Error("VariantGroupValuesDAO", "SaveVariantGroupValues(4)", "Error in record - VariantValueID: " + currentVariantValueId + ", Error Message: " + e.ToString(), "");
            }

            // False means success, including an empty input list, which saves nothing.
            return transactionFailed;
        }

        /// <summary>
        ///  This method updates the Last Variant Group Values SyncDate field in the SyncDetails
        /// </summary>
        /// <param name="updateSyncDate"></param>
        /// <returns>Boolean</returns>
        public bool UpdateSyncDateTime(DateTime updateSyncDate)
        {
            bool returnValue = false;

            try
            {
                var Syncdetail = from a in PTDB.SyncDetails
                                 where a.TableName == "VariantGroupValues"
                                 select a;

                // All matching rows receive the date; with no matching row the save changes
                // nothing, yet true is still returned.
                foreach (SyncDetails detail in Syncdetail)
                {
                    detail.LastSyncDate = updateSyncDate;
                }

                PTDB.SaveChanges();

                returnValue = true;
            }

            catch (Exception e)
            {
                AppLog.Error("VariantGroupValuesDAO", "UpdateSyncDateTime", e.ToString(), "");
            }

            // True only when the update was saved; on any exception it stays false after logging.
            return returnValue;
        }
    }
}
