/*
 * Keeps the local VariantGroups table in step with records pulled from a server, and keeps the
 * SyncDetails row that records when that table was last synced. A caller reads the last sync time
 * to choose what to fetch, passes the fetched records to the save method, and then records the new
 * sync time. The save method returns true on failure, while the sync-date update returns true on
 * success. Both write methods use the shared PTDB context and log errors through AppLog instead of
 * rethrowing them.
 */
using TelreVo.Common;
using TelreVo.DTO;
using PTEntityModel;
using System;
using System.Collections.Generic;
using System.Linq;

namespace TelreVo.DAO
{/// <summary>
/// Data Access object class for Variation Groups 
/// </summary>
    public class VariantGroupDAO : BaseDA
    {
        /// <summary>
        /// Method to get the last VariantGroup's SyncDate from the Sync Details Table
        /// </summary>
        /// <returns>DateTime</returns>
        public DateTime GetVariantGroupLastSyncDate()
        {
            // SingleOrDefault yields null when no SyncDetails row names this table and throws if
            // more than one does, so zero or one such row is expected.
            var lastSyncDate = (from p in PTDB.SyncDetails
                                where p.TableName == "VariantGroups"
                                select p.LastSyncDate).SingleOrDefault();

            if (lastSyncDate.HasValue)
            {
                // The stored time is moved back two minutes so the next fetch window overlaps the
                // last one: a stored 10:30 returns 10:28, and a record changed at 10:29 is
                // requested again.
                return Convert.ToDateTime(lastSyncDate).AddMinutes(-2);
            }
            else
            {
                // With no recorded sync, the shared default date from CoreHelper is returned
                // instead.
                return CoreHelper.DefaultDateTime;
            }

        }

        /// <summary>
        /// This method add new variant groups or updates any existing variant groups as per the server sync data
        /// </summary>
        /// <param name="variantgroupData">List of VariantGroups data received from the server</param>
        /// <returns>True if failed, false if successful</returns>
        public bool SaveVariantGroups(IList<VariantGroupDTO> variantgroupData)
        {
            VariantGroups variantGroup = null;
            int currentVariantGroupId = 0;
            bool transactionFailed = false;

            // Existing IDs are read once, outside the try block, so an error here is not caught or
            // logged by this method. IDs added during the loop are not in this array, so a new ID
            // repeated in the input is added twice rather than updated.
            var currIDs = (from m in PTDB.VariantGroups select m.VariantGroupId).ToArray();

            try
            {
                var listVariantGroups = (from variantgroup in variantgroupData
                                         select new VariantGroups
                                         {
                                             VariantGroupId = variantgroup.variantGroupId,
                                             VariantGroupName = variantgroup.variantGroupName,
                                             IsActive = variantgroup.isActive,
                                             IsDeleted = variantgroup.isDeleted

                                         }).ToList();

                foreach (VariantGroups variantGroup_ in listVariantGroups)
                {
                    currentVariantGroupId = variantGroup_.VariantGroupId;
                    // An ID missing from the snapshot is inserted as a new row; otherwise the
                    // tracked row is looked up and its fields are overwritten.
                    if (!currIDs.Contains(variantGroup_.VariantGroupId))
                    {
                        PTDB.VariantGroups.Add(variantGroup_);
                    }
                    else
                    {
                        variantGroup = (from m in PTDB.VariantGroups where m.VariantGroupId == variantGroup_.VariantGroupId select m).FirstOrDefault();

                        // A row that was in the snapshot but is no longer found is skipped without
                        // an error.
                        if (variantGroup != null)
                        {
                            variantGroup.VariantGroupId = variantGroup_.VariantGroupId;
                            variantGroup.VariantGroupName = variantGroup_.VariantGroupName;
                            variantGroup.IsActive = variantGroup_.IsActive;
                            variantGroup.IsDeleted = variantGroup_.IsDeleted;

                        }
                    }
                    // Changes are saved after every record, so records before a failing one stay
                    // saved and the loop stops at the first exception; currentVariantGroupId then
                    // names the failing record in the log.
                    PTDB.SaveChanges();
                }
            }

            catch (System.Data.Entity.Validation.DbEntityValidationException dbEx)
            {
                // Each property-level validation message is logged separately, all tagged with the
                // same record ID.
                foreach (var validationErrors in dbEx.EntityValidationErrors)
                {
                    foreach (var validationError in validationErrors.ValidationErrors)
                    {
                        AppLog.Error("VariantGroupDAO", "SaveVariantGroups(1)", "Error in record - VariantGroupID: " + currentVariantGroupId + ", == >Property: " + validationError.PropertyName + ", Error: " + validationError.ErrorMessage, "");
                    }
                }

                transactionFailed = true;
            }

            catch (System.Data.Entity.Core.UpdateException dbu)
            {
                AppLog.Error("VariantGroupDAO", "SaveVariantGroups(2)", "Error in record - VariantGroupID: " + currentVariantGroupId + ", Error Message: " + dbu.ToString(), "");

                transactionFailed = true;
            }

            catch (System.Data.Entity.Infrastructure.DbUpdateException dbu)
            {
                AppLog.Error("VariantGroupDAO", "SaveVariantGroups(3)", "Error in record - VariantGroupID: " + currentVariantGroupId + ", Error Message: " + dbu.ToString(), "");

                transactionFailed = true;
            }

            catch (Exception e)
            {
                transactionFailed = true;
                AppLog.Error("VariantGroupDAO", "SaveVariantGroups(4)", "Error in record - VariantGroupID: " + currentVariantGroupId + ", Error Message: " + e.ToString(), "");
            }

            // True means a record failed; an empty input list saves nothing and returns false.
            return transactionFailed;
        }

        /// <summary>
        ///  This method updates the Last Variant Groups SyncDate field in the SyncDetails
        /// </summary>
        /// <param name="updateSyncDate"></param>
        /// <returns>Boolean</returns>
        public bool UpdateSyncDateTime(DateTime updateSyncDate)
        {
            bool returnValue = false;

            try
            {
                var Syncdetail = from a in PTDB.SyncDetails
                                 where a.TableName == "VariantGroups"
                                 select a;

                // Every matching row gets the new date; if none matches, nothing changes and the
                // method still returns true.
                foreach (SyncDetails detail in Syncdetail)
                {
                    detail.LastSyncDate = updateSyncDate;
                }

                PTDB.SaveChanges();

                // Unlike SaveVariantGroups, true here means success and false means the error was
                // logged.
                returnValue = true;
            }

            catch (Exception e)
            {
                AppLog.Error("VariantGroupDAO", "UpdateSyncDateTime", e.ToString(), "");
            }

            return returnValue;
        }
    }
}
