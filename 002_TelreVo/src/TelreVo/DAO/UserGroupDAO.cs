/*
 * Copies user group records received as DTOs into the UserGroups table and reads or sets the
 * last-sync date kept for that table in SyncDetails. All three methods work through the PTDB
 * context inherited from BaseDA, and none of them calls another. Save and update failures are
 * written to AppLog rather than rethrown. Reading the date is not guarded, so its errors reach the
 * caller.
 */
using TelreVo.Common;
using TelreVo.DTO;
using PTEntityModel;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data.Entity.Validation;
using System.Data.Entity.Core;
using System.Data.Entity.Infrastructure;

namespace TelreVo.DAO
{
    /// <summary>
    /// UserGroup DAO
    /// </summary>
    public class UserGroupDAO : BaseDA
    {
        #region *** Constructor ***
        /// <summary>
        /// UserGroup Constructor. 
        /// </summary>
        public UserGroupDAO()
        { }
        #endregion


        #region *** Public Methods ***

        #region *** GetUserGroupLastSyncDate ***
        /// <summary>
        /// Method to get last sync date from "SyncDetails" table.
        /// </summary>
        /// <returns>DateTime</returns>
        public DateTime GetUserGroupLastSyncDate()
        {
            // SingleOrDefault yields null when no SyncDetails row is named "UserGroups", and
            // throws if more than one row matches.
            DateTime? lastSync = PTDB.SyncDetails.Where(p => p.TableName == "UserGroups").Select(p => p.LastSyncDate).SingleOrDefault();
            // Having no recorded sync falls back to CoreHelper.DefaultDateTime, so the caller
            // always receives a concrete date.
            return lastSync.HasValue ? Convert.ToDateTime(lastSync) : CoreHelper.DefaultDateTime;
        }
        #endregion

        /// <summary>
        /// Inserts each DTO whose id is not yet in the table and overwrites name and flags on the
        /// existing row otherwise, committing one record at a time.
        /// </summary>
        public bool SaveUserGroups(IList<UserGroupDTO> userGroupData)
        {
            int id = 0;
            bool returnValue = false;
            // The key snapshot is taken once, outside the try block, so a failure here reaches the
            // caller instead of being logged.
            var allUserGroupIds = PTDB.UserGroups.Select(m => m.UserGroupId).ToArray();
            try
            {
                // DTO fields map one to one onto new entities. These entities are only attached
                // when the id is new; for known ids they just carry the values to copy.
                var userGroups = userGroupData.Select(userGroup => new UserGroups
                {
                    UserGroupId = userGroup.posUgId,
                    UserGroupName = userGroup.posUgName,
                    IsActive = userGroup.isActive,
                    IsDeleted = userGroup.isDeleted

                }).ToList();

                // The insert-or-update choice is made against the snapshot and is not refreshed
                // inside the loop.
                foreach (var userGroup in userGroups)
                {
                    // Kept outside the loop so every catch block can name the record that was
                    // being processed when the exception was thrown.
                    id = userGroup.UserGroupId;
                    // For example, with stored ids {1, 2}, an incoming id 3 is added and an
                    // incoming id 2 updates the tracked row.
                    if (!allUserGroupIds.Contains(userGroup.UserGroupId))
                    {
                        PTDB.UserGroups.Add(userGroup);
                    }
                    else
                    {
                        //For update perform the operation and later with same data, it will perform the update operation.
                        var existingGroup = PTDB.UserGroups.Where(m => m.UserGroupId == userGroup.UserGroupId).FirstOrDefault();
                        // The snapshot said the id exists, but the row is queried again and only
                        // changed if it is still found.
                        if (existingGroup != null)
                        {
                            existingGroup.UserGroupId = userGroup.UserGroupId;
                            existingGroup.UserGroupName = userGroup.UserGroupName;
                            existingGroup.IsActive = userGroup.IsActive;
                            existingGroup.IsDeleted = userGroup.IsDeleted;
                        }
                    }

                    // Saving inside the loop commits each record on its own, so when one fails the
                    // loop stops and the records before it stay saved.
                    PTDB.SaveChanges();
                }
            }
            catch (DbEntityValidationException dbEx)
            {
                // Each entity can report several failed properties, and every one is logged with
                // the current id.
                foreach (var validationErrors in dbEx.EntityValidationErrors)
                {
                    foreach (var validationError in validationErrors.ValidationErrors)
                    {
                        AppLog.Error("UserGroupDAO", "SaveUserGroups(1)", "Error in record - UserGroupID: " + id + ", == >Property: " + validationError.PropertyName + ", Error: " + validationError.ErrorMessage, "");
                    }
                }
                returnValue = true;
            }
            catch (UpdateException upex)
            {
                AppLog.Error("UserGroupDAO", "SaveUserGroups(2)", "Error in record - UserGroupID: " + id + ", Error Message: " + upex.ToString(), "");
                returnValue = true;
            }
            catch (DbUpdateException DBupex)
            {
                AppLog.Error("UserGroupDAO", "SaveUserGroups(3)", "Error in record - UserGroupID: " + id + ", Error Message: " + DBupex.ToString(), "");
                returnValue = true;
            }
            catch (Exception ex)
            {
                returnValue = true;
                AppLog.Error("UserGroupDAO", "SaveUserGroups(4)", "Error in record - UserGroupID: " + id + ", Error Message: " + ex.ToString(), "");
            }

            return returnValue;
        }

        #region *** UpdateSyncDateTime ***
        /// <summary>
        /// Method to update last sync date for UserGroups
        /// </summary>
        public bool UpdateSyncDateTime(DateTime updateSyncDate)
        {
            bool returnValue = false;
            try
            {
                // The query is only run when the foreach enumerates it.
                var syncdateDetails = from SyncDetails in PTDB.SyncDetails
                                      where SyncDetails.TableName == "UserGroups"
                                      select SyncDetails;

                // Every row named "UserGroups" receives the same date. If there is none, no row is
                // created and SaveChanges has nothing to write.
                foreach (var sync in syncdateDetails)
                {
                    sync.LastSyncDate = updateSyncDate;
                }

                // Still returns true when no row matched; false is returned only after an
                // exception.
                PTDB.SaveChanges();
                returnValue = true;
            }
            catch (Exception exception)
            {
                AppLog.Error("UserGroupDAO", "UpdateSyncDateTime", exception.ToString(), "");
            }
            return returnValue;
        }
        #endregion

        #endregion
    }
}
