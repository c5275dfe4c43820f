/*
 * Synchronizes POS detail rows in PTDB from incoming DTOs, keeping the last sync date in the
 * SyncDetails row whose TableName is "PosDetails". GetPosDetailLastSyncDate reads that date,
 * SavePosDetails adds new POS records and overwrites existing ones matched by PosId, and
 * UpdateSyncDateTime writes a new date to the same row. SavePosDetails returns true to signal
 * failure, whereas UpdateSyncDateTime returns true on success.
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
    public class PosDetailDAO : BaseDA
    {
        public PosDetailDAO()
        {

        }

        public DateTime GetPosDetailLastSyncDate()
        {
            var resultDate = PTDB.SyncDetails.Where(p => p.TableName == "PosDetails").Select(p=>p.LastSyncDate).SingleOrDefault();
            // With no matching row or a null date, CoreHelper.DefaultDateTime is returned; more
            // than one matching row makes SingleOrDefault throw.
            return resultDate.HasValue ? Convert.ToDateTime(resultDate) : CoreHelper.DefaultDateTime;
        }
        

        /// <summary>
        /// Returns true if an exception stopped the sync and false otherwise, including for an
        /// empty list. Records are committed one at a time, so after a failure the records before
        /// the failing one stay saved.
        /// </summary>
        public bool SavePosDetails(IList<PosDetailDTO> posdetailData)
        {
            PosDetails modelPosDetails = null;
            int posId = 0;
            bool isSyncFail = false;
            // Snapshot of existing IDs, taken once before the loop and outside the try; it decides
            // insert versus update for each incoming record.
            var AllPosIDs = PTDB.PosDetails.Select(m => m.PosId).ToArray();

            try
            {
                // The whole list is projected before any save, so an exception during this mapping
                // is logged with POS ID 0 and no record is saved.
                var posDetails = posdetailData.Select(posdetail => new PosDetails
                {
                    PosId = posdetail.posId,
                    PosName = posdetail.name,
                    PosNumber = posdetail.posNumber,
                    DepartmentId = (int)posdetail.departmentId,
                    UniqueKey = posdetail.posKey,
                    Comments = posdetail.comment,
                    PosDesign = posdetail.posDesign,
                    IsActive = posdetail.isActive,
                    IsDeleted = posdetail.isDeleted
                }).ToList();

                foreach (var pos in posDetails)
                {
                     // Recorded before saving so the catch blocks can name the record that failed.
                     posId = pos.PosId;
                     if (!AllPosIDs.Contains(pos.PosId))
                    {
                        // New IDs are added and committed immediately, one SaveChanges per record.
                        PTDB.PosDetails.Add(pos);
                        PTDB.SaveChanges();
                    }
                    else
                    {
                        // Existing rows are fetched as tracked entities and every mapped field,
                        // IsDeleted included, is overwritten, so the incoming record fully
                        // replaces the stored values.
                        modelPosDetails = PTDB.PosDetails.FirstOrDefault(m => m.PosId == pos.PosId);

                        if (modelPosDetails != null)
                        {
                            modelPosDetails.PosId = pos.PosId;
                            modelPosDetails.PosName = pos.PosName;
                            modelPosDetails.PosNumber = pos.PosNumber;
                            modelPosDetails.DepartmentId = pos.DepartmentId;
                            modelPosDetails.UniqueKey = pos.UniqueKey;
                            modelPosDetails.Comments = pos.Comments;
                            modelPosDetails.PosDesign = pos.PosDesign;
                            modelPosDetails.IsActive = pos.IsActive;
                            modelPosDetails.IsDeleted = pos.IsDeleted;
                        }

                        PTDB.SaveChanges();
                    }
                }
            }

            catch (DbEntityValidationException dbEx)
            {
                // Validation failures log one line per failing property, each tagged with the last
                // POS ID reached.
                foreach (var validationErrors in dbEx.EntityValidationErrors)
                {
                    foreach (var validationError in validationErrors.ValidationErrors)
                    {
                        AppLog.Error("PosDetailDAO", "SavePosDetails(1)", "Error in record - POS ID: " + posId + ", == >Property: " + validationError.PropertyName + ", Error: " + validationError.ErrorMessage, "");
                    }
                }
                isSyncFail = true;
            }
            catch (UpdateException ue)
            {
                AppLog.Error("PosDetailDAO", "SavePosDetails(2)", "Error in record - POS ID: " + posId + ", Error Message: " + ue.ToString(), "");
                isSyncFail = true;
            }
            catch (DbUpdateException due)
            {
                AppLog.Error("PosDetailDAO", "SavePosDetails(3)", "Error in record - POS ID: " + posId + ", Error Message: " + due.ToString(), "");
                isSyncFail = true;
            }
            catch (Exception e)
            {
                isSyncFail = true;
                AppLog.Error("PosDetailDAO", "SavePosDetails(4)", "Error in record - POS ID: " + posId + ", Error Message: " + e.ToString(), "");
            }


            return isSyncFail;
        }

        /// <summary>
        /// Sets LastSyncDate on every SyncDetails row named PosDetails; returns true after a
        /// successful save even when no row matched, and false after a logged exception.
        /// </summary>
        public bool UpdateSyncDateTime(DateTime updateSyncDate)
        {
            bool status = false;
            try
            {
                var syncdetail = from s in PTDB.SyncDetails where s.TableName == "PosDetails" select s;
                foreach (var detail in syncdetail)
                {
                    detail.LastSyncDate = updateSyncDate;
                }
                PTDB.SaveChanges();
                status = true;
            }
            catch (Exception ex)
            {
                AppLog.Error("PosDetailDAO", "UpdateSyncDateTime", ex.ToString(), "");
            }

            return status;
        }


    }
}
