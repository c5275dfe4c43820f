/*
 * Synchronizes Permissions rows in PTDB from incoming DTOs and keeps the last sync date in the
 * SyncDetails row whose TableName is "Permissions". GetPermissionsLastSyncDate reads that date,
 * SavePermissions inserts or overwrites each permission by ID, and UpdateSyncDateTime stores a new
 * date in the same row. SavePermissions returns true on failure while UpdateSyncDateTime returns
 * true on success, so callers read the two flags in opposite senses.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data.Entity.Validation;
using TelreVo.DTO;
using PTEntityModel;
using System.Data;
using TelreVo.Common;
using System.Data.Entity.Core;
using System.Data.Entity.Infrastructure;

namespace TelreVo.DAO
{
    public class PermissionsDAO : BaseDA
    {
        public PermissionsDAO()
        {

        }

        public DateTime GetPermissionsLastSyncDate()
        {
            // SingleOrDefault yields null when no row matches and throws if more than one row has
            // this TableName; a null date falls back to CoreHelper.DefaultDateTime.
            var resultDate = PTDB.SyncDetails.Where(p => p.TableName == "Permissions").Select(p => p.LastSyncDate).SingleOrDefault();
            return resultDate.HasValue ? Convert.ToDateTime(resultDate) : CoreHelper.DefaultDateTime;
        }


        /// <summary>
        /// Returns true when the sync failed and false otherwise, including for an empty list. Each
        /// record is committed on its own, so an exception ends the loop with earlier records
        /// already saved and later ones untouched.
        /// </summary>
        public bool SavePermissions(IList<PermissionsDTO> PermissionsData)
        {
            bool isSyncFail = false;
            // Read once, outside the try, so a database error here reaches the caller instead of
            // being logged.
            var AllPerIDs = PTDB.Permissions.Select(m => m.PermissionId).ToArray();
            Permissions modelPermission = null;
            int permissionId = 0;

            try
            {
                var permissions = PermissionsData.Select(modulePer => new Permissions
                {
                    PermissionId = modulePer.permissionId,
                    PermissionName = modulePer.permissionName,
                    IsActive = modulePer.isActive,
                }).ToList();

                foreach (var permission in permissions)
                {
                    // Held outside the loop so each catch block can log the ID of the record being
                    // processed when it failed.
                    permissionId = permission.PermissionId;
                    if (!AllPerIDs.Contains(permission.PermissionId))
                    {
                        PTDB.Permissions.Add(permission);
                    }
                    else
                    {
                        // A known ID is reloaded as a tracked entity and its fields overwritten,
                        // so SaveChanges issues an update.
                        modelPermission = PTDB.Permissions.FirstOrDefault(m => m.PermissionId == permission.PermissionId);

                        if (modelPermission != null)
                        {
                            modelPermission.PermissionId = permission.PermissionId;
                            modelPermission.PermissionName = permission.PermissionName;                           
                            modelPermission.IsActive = permission.IsActive;
                        }
                    }

                    PTDB.SaveChanges();
                }
            }
            catch (DbEntityValidationException dbEx)
            {
                foreach (var validationErrors in dbEx.EntityValidationErrors)
                {
                    foreach (var validationError in validationErrors.ValidationErrors)
                    {
                        AppLog.Error("PermissionsDAO", "SavePermissions(1)", "Error in record - PermissionID: " + permissionId + ", == >Property: " + validationError.PropertyName + ", Error: " + validationError.ErrorMessage, "");
                    }
                }
                isSyncFail = true;
            }
            catch (UpdateException ue)
            {
                AppLog.Error("PermissionsDAO", "SavePermissions(2)", "Error in record - PermissionID: " + permissionId + ", Error Message: " + ue.ToString(), "");
                isSyncFail = true;
            }
            catch (DbUpdateException due)
            {
                AppLog.Error("PermissionsDAO", "SavePermissions(3)", "Error in record - PermissionID: " + permissionId + ", Error Message: " + due.ToString(), "");
                isSyncFail = true;
            }
            catch (Exception e)
            {
                isSyncFail = true;
                AppLog.Error("PermissionsDAO", "SavePermissions(4)", "Error in record - PermissionID: " + permissionId + ", Error Message: " + e.ToString(), "");
            }

            return isSyncFail;
        }

        /// <summary>
        /// Returns true once SaveChanges succeeds, even when no row matched and nothing changed; a
        /// logged exception gives false.
        /// </summary>
        public bool UpdateSyncDateTime(DateTime updateSyncDate)
        {
            bool status = false;
            try
            {
                var syncdetail = from s in PTDB.SyncDetails where s.TableName == "Permissions" select s;
                foreach (var detail in syncdetail)
                {
                    detail.LastSyncDate = updateSyncDate;
                }
                PTDB.SaveChanges();
                status = true;
            }
            catch (Exception ex)
            {
                AppLog.Error("PermissionsDAO", "UpdateSyncDateTime", ex.ToString(), "");
            }

            return status;
        }


    }
}
