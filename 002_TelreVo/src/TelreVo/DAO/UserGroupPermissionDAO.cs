/*
 * Replaces the stored user group permissions with data received as DTOs, possibly over several
 * calls, and reads or sets the last-sync date kept for that table in SyncDetails. The
 * isOldDataRemoved flag ties the calls together: the first successful save on an instance clears
 * the whole table, and later saves on the same instance only add rows. A new instance starts the
 * cycle again with a full wipe. Save and update failures go to AppLog; reading the date is not
 * guarded.
 */
using TelreVo.Common;
using TelreVo.DTO;
using PTEntityModel;
using System;
using System.Collections.Generic;
using System.Data.Entity.Core;
using System.Data.Entity.Infrastructure;
using System.Data.Entity.Validation;
using System.Linq;

namespace TelreVo.DAO
{
    /// <summary>
    /// UserGroupPermission DAO
    /// </summary>
    public class UserGroupPermissionDAO : BaseDA
    {
        // the old permissions are removed with the first page of a receive; the later pages add to the new set
        private bool isOldDataRemoved = false;

        #region *** Constructor ***
        /// <summary>
        /// UserGroupPermission Constructor. 
        /// </summary>
        public UserGroupPermissionDAO()
        { }
        #endregion


        #region *** Public Methods ***

        #region *** GetUserGroupPermissionLastSyncDate ***
        /// <summary>
        /// Method to get last sync date from "SyncDetails" table.
        /// </summary>
        /// <returns>DateTime</returns>
        public DateTime GetUserGroupPermissionLastSyncDate()
        {
            // The table name is lowered before comparing, so any stored casing of
            // "UserGroupPermissions" matches; more than one match makes SingleOrDefault throw.
            DateTime? lastSync = PTDB.SyncDetails.Where(p => p.TableName.ToLower() == "usergrouppermissions").Select(p => p.LastSyncDate).SingleOrDefault();
            // One minute is taken off the stored date, so 10:30 comes back as 10:29; without a
            // stored date the default date is returned unchanged.
            return lastSync.HasValue ? Convert.ToDateTime(lastSync).AddMinutes(-1) : CoreHelper.DefaultDateTime;
        }
        #endregion

        /// <summary>
        /// Queues the removal of all current permissions on the first call only, then adds every
        /// incoming pair and commits them together.
        /// </summary>
        public bool SaveUserGroupPermissions(IList<UserGroupPermissionDTO> userGroupPermissionData)
        {
            List<UserGroupPermissions> userGroupPermissions = null;
            int userGroupId = 0, permissionId = 0;
            bool returnValue = false;
            var allUserGroupIds = PTDB.UserGroupPermissions.Select(m => m.UserGroupId).ToArray();

            try
            {
                // Only the group and permission ids are copied; each pair becomes one new row.
                userGroupPermissions = userGroupPermissionData.Select(userGroupPermission => new UserGroupPermissions
                {
                    UserGroupId = userGroupPermission.posug_id,
                    PermissionId = userGroupPermission.permission_id
                }).ToList();

                // RemoveRange loads every current row and marks it for deletion. Nothing leaves
                // the database until SaveChanges below.
                if (!isOldDataRemoved)
                    PTDB.UserGroupPermissions.RemoveRange(PTDB.UserGroupPermissions);
                foreach (var userGroupPermission in userGroupPermissions)
                {
                    PTDB.UserGroupPermissions.Add(userGroupPermission);
                }
                // Deletions and additions are sent by this one call, so a failure here leaves the
                // flag false.
                PTDB.SaveChanges();
                // Set only after a successful commit, so the next call on this instance appends
                // instead of wiping again. If the first page fails, the next call removes the old
                // data again.
                isOldDataRemoved = true;
            }
            catch (DbEntityValidationException dbEx)
            {
                // Logs every failed property of every rejected entity.
                foreach (var validationErrors in dbEx.EntityValidationErrors)
                {
                    foreach (var validationError in validationErrors.ValidationErrors)
                    {
                        AppLog.Error("UserGroupPermissionDAO", "SaveUserGroupPermissions(1)", "Error in record - UserGroupID: " + userGroupId + ", PermissionID:" + permissionId + ", == >Property: " + validationError.PropertyName + ", Error: " + validationError.ErrorMessage, "");
                    }
                }
                returnValue = true;
            }
            catch (UpdateException upex)
            {
                AppLog.Error("UserGroupPermissionDAO", "SaveUserGroupPermissions(2)", "Error in record - UserGroupID: " + userGroupId + ", PermissionID:" + permissionId + ", Error Message: " + upex.ToString(), "");
                returnValue = true;
            }
            catch (DbUpdateException DBupex)
            {
                AppLog.Error("UserGroupPermissionDAO", "SaveUserGroupPermissions(3)", "Error in record - UserGroupID: " + userGroupId + ", PermissionID:" + permissionId + ", Error Message: " + DBupex.ToString(), "");
                returnValue = true;
            }
            catch (Exception ex)
            {
                returnValue = true;
                AppLog.Error("UserGroupPermissionDAO", "SaveUserGroupPermissions(4)", "Error in record - UserGroupID: " + userGroupId + ", PermissionID:" + permissionId + ", Error Message: " + ex.ToString(), "");
            }

            return returnValue;
        }

        #region *** UpdateSyncDateTime ***
        /// <summary>
        /// Method to update last sync date for UserGroupPermissions
        /// </summary>
        public bool UpdateSyncDateTime(DateTime updateSyncDate)
        {
            bool returnValue = false;
            try
            {
                // Lowering the name keeps this match the same as in
                // GetUserGroupPermissionLastSyncDate.
                var syncdateDetails = from SyncDetails in PTDB.SyncDetails
                                      where SyncDetails.TableName.ToLower() == "usergrouppermissions"
                                      select SyncDetails;

                // All matching rows get the same date. If none matches, nothing is inserted.
                foreach (var sync in syncdateDetails)
                {
                    sync.LastSyncDate = updateSyncDate;
                }

                // True means only that no exception occurred, even when no row was changed.
                PTDB.SaveChanges();
                returnValue = true;
            }
            catch (Exception exception)
            {
                // Errors are logged and reported through the false return instead of being
                // rethrown.
                AppLog.Error("UserGroupPermissionDAO", "UpdateSyncDateTime", exception.ToString(), "");
            }
            return returnValue;
        }
        #endregion

        #endregion
    }
}
