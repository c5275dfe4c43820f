/*
 * Keeps a local PosModules table in step with incoming module records and tracks when that table
 * was last synced. SavePosModules maps DTOs to entities and adds or updates them by ModuleKey in
 * one save, and RemoveOldModulesData empties the table. The SyncDetails row named PosModules holds
 * the sync timestamp: GetPosModuleLastSyncDate reads it and UpdateSyncDateTime writes it. Failures
 * inside the save, remove and update blocks are logged through AppLog and turned into a boolean
 * result.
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

namespace TelreVo.DAO
{
    class PosModuleDAO : BaseDA
    {

        #region PosModules Data

        public DateTime GetPosModuleLastSyncDate()
        {
            // SingleOrDefault gives null when no PosModules row exists and throws if more than one
            // row has that name. A null date, whether from a missing row or an empty column, falls
            // back to CoreHelper.DefaultDateTime.
            DateTime? date = PTDB.SyncDetails.Where(p => p.TableName == "PosModules").Select(p => p.LastSyncDate).SingleOrDefault();
            return (date != null ? Convert.ToDateTime(date) : CoreHelper.DefaultDateTime);
        }

        /// <summary>
        /// Returns true when any error was caught and false on success, the opposite sense of the
        /// other two methods here.
        /// </summary>
        public bool SavePosModules(IList<PosModuleDTO> moduleData)
        {
            // The keys are read once, before any adds, so two incoming modules that share a key
            // not yet in the table are both added.
            string[] iExistingModuleKeys = PTDB.PosModules.Select(m => m.ModuleKey).ToArray();
            // Used only in log messages. SaveChanges runs after the loop, so by then this holds
            // the id of the last module in the list; with ids 3, 7 and 9, any save failure is
            // logged as 9.
            int moduleId = 0;
            bool hasErrors = false;
            PosModules existingModule = null;
            try
            {
                //Convert List<PosModuleDTO> to List<PosModules>
                List<PosModules> posModules = moduleData.Select(module => new PosModules()
                {
                    ModuleId = module.moduleId,
                    ModuleName = module.moduleName,
                    ModuleKey = module.moduleKey,
                    IsActive = module.isActive,
                    IsDeleted= module.isDeleted
                 }).ToList();

                //Add new or modify existing module
                foreach (var module in posModules)
                {
                    moduleId = module.ModuleId;
                    //if modulekey is not in existing modulekeys then add else modify
                    if (!iExistingModuleKeys.Contains(module.ModuleKey))
                    {
                        PTDB.PosModules.Add(module);
                    }
                    else
                    {
                        // The row is found by key rather than id, so the incoming ModuleId is
                        // copied onto whichever row holds that key.
                        existingModule = PTDB.PosModules.Where(m => m.ModuleKey == module.ModuleKey).FirstOrDefault();

                        if (existingModule != null)
                        {
                            existingModule.ModuleId = module.ModuleId;
                            existingModule.ModuleName = module.ModuleName;
                            existingModule.ModuleKey = module.ModuleKey;
                            existingModule.IsActive = module.IsActive;
                            existingModule.IsDeleted = module.IsDeleted;                            
                        }
                    }                        
                }
                // A single SaveChanges covers all adds and edits, so a failure leaves none of them
                // saved.
                PTDB.SaveChanges();
            }
            catch (DbEntityValidationException dbEx)

            {
                // Writes one log line per failed property, across every invalid entity.
                foreach (var validationErrors in dbEx.EntityValidationErrors)
                {
                    foreach (var validationError in validationErrors.ValidationErrors)
                    {
                        AppLog.Error("PosModuleDAO", "SavePosModules(1)", "Error in record - ModuleID: " + moduleId + ", == >Property: " + validationError.PropertyName + ", Error: " + validationError.ErrorMessage, "");
                    }
                }
                hasErrors = true;
            }
            catch (UpdateException ex)
            {
                AppLog.Error("PosModuleDAO", "SavePosModules(2)", "Error in record - ModuleID: " + moduleId + ", Error Message: " + ex.ToString(), "");
                hasErrors = true;
            }
            catch (DbUpdateException ex)
            {
                AppLog.Error("PosModuleDAO", "SavePosModules(3)", "Error in record - ModuleID: " + moduleId + ", Error Message: " + ex.ToString(), "");
                hasErrors = true;
            }
            catch (Exception ex)
            {
                hasErrors = true;
                AppLog.Error("PosModuleDAO", "SavePosModules(4)", "Error in record - ModuleID: " + moduleId + ", Error Message: " + ex.ToString(), "");
            }

            return hasErrors;
        }

        /// <summary>
        /// Deletes every PosModules row. Returns true also when the table was already empty, and
        /// false when any step throws.
        /// </summary>
        public bool RemoveOldModulesData()
        {
            bool hasRemoved = false;
            List<PosModules> modules = null;
            try
            {
                modules = PTDB.PosModules.ToList();

                if (modules != null && modules.Count > 0)
                {
                    PTDB.PosModules.RemoveRange(modules);
                    PTDB.SaveChanges();
                }
                hasRemoved = true;
            }
            catch (DbEntityValidationException dbEx)
            {
                foreach (var validationErrors in dbEx.EntityValidationErrors)
                {
                    foreach (var validationError in validationErrors.ValidationErrors)
                    {
                        AppLog.Error("PosModuleDAO", "RemoveOldModulesData(1)", " == >Property: " + validationError.PropertyName + ", Error: " + validationError.ErrorMessage, "");
                    }
                }
            }
            catch (UpdateException ex)
            {
                AppLog.Error("PosModuleDAO", "RemoveOldModulesData(2)", ex.ToString(), "");
            }
            catch (DbUpdateException ex)
            {
                AppLog.Error("PosModuleDAO", "RemoveOldModulesData(3)", ex.ToString(), "");
            }
            catch (Exception ex)
            {
                AppLog.Error("PosModuleDAO", "RemoveOldModulesData(4)", ex.ToString(), "");
            }

            return hasRemoved;
        }

        public bool UpdateSyncDateTime(DateTime updateSyncDate)
        {
            bool updateSuccess = false;

            try
            {
                // Updates every SyncDetails row named PosModules. If none exists, nothing changes,
                // yet the result is still true.
                var syncDetails = PTDB.SyncDetails.Where(SyncDetails => SyncDetails.TableName == "PosModules").ToList();

                foreach (var syncDetail in syncDetails)
                {
                    syncDetail.LastSyncDate = updateSyncDate;
                }

                PTDB.SaveChanges();
                updateSuccess = true;
            }
            catch (Exception ex)
            {
                AppLog.Error("PosModuleDAO", "UpdateSyncDateTime", ex.ToString(), "");
            }

            return updateSuccess;
        }

        #endregion PosModules Data
    }
}
