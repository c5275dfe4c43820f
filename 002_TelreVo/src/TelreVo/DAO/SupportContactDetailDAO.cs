/*
 * Reads and writes a single sync table's data through the shared PTDB context from BaseDA: the
 * last sync date stored under "SupportContactDetails" in SyncDetails, and the
 * SupportContactDetails rows themselves. A caller can read the last sync date, save a batch of
 * contacts, then record the new sync date with UpdateSyncDateTime. The two write methods report
 * results in opposite senses: SaveSupportContactDetails returns true on failure, while
 * UpdateSyncDateTime returns true on success.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace TelreVo.DAO
{
    #region  Data Access class of SupportContactDetailDAO

    public class SupportContactDetailDAO : Common.BaseDA
    {
        #region <Get Methods>

        /// <summary>
        ///  Get last sync date of SupportContactDetails.
        /// </summary>
        public DateTime GetSupportContactDetailLastSyncDate()
        {
            // SingleOrDefault throws if more than one SyncDetails row carries this table name;
            // with no row it yields null.
            DateTime? lastSynchronizeDate = (from p in PTDB.SyncDetails
                                    where p.TableName == "SupportContactDetails"
                                    select p.LastSyncDate).SingleOrDefault();
            // A missing row and a row with a null LastSyncDate both fall back to
            // CoreHelper.DefaultDateTime.
            return lastSynchronizeDate.HasValue ? Convert.ToDateTime(lastSynchronizeDate) : Common.CoreHelper.DefaultDateTime;
        }
        #endregion

        #region <UpdateDatabase>

        /// <summary>
        /// Function for save SupportContactDetails list 
        /// </summary>
        public bool SaveSupportContactDetails(IList<DTO.SupportContactDetailDTO> supportContactDetailData)
        {
            PTEntityModel.SupportContactDetails supportcontactdetailexisting = null;
            bool isError = false;
            // Holds the ID of the record being processed so each log line in the catch blocks can
            // name it.
            int currentSupportContactDetailId = 0;
            // Snapshot of existing IDs, taken once before the loop and never refreshed, so an ID
            // not in the database is treated as new on every occurrence within the same input
            // list.
            var supportcontactdetailsexist = PTDB.SupportContactDetails.Select(m => m.SupportContactDetailsId).ToArray();
            try
            {
                foreach (var supportContactDetail in supportContactDetailData.Select(supportContactDetail => new PTEntityModel.SupportContactDetails()
                {
                    SupportContactDetailsId = supportContactDetail.id,
                    SupportName = supportContactDetail.name,
                    Email = supportContactDetail.email,
                    Phone = supportContactDetail.phoneNumber,
                }).ToList())
                {
                    // Set before any database work so a failure on this record logs this ID rather
                    // than the previous one.
                    currentSupportContactDetailId = supportContactDetail.SupportContactDetailsId;
                    if (!supportcontactdetailsexist.Contains(supportContactDetail.SupportContactDetailsId))
                    {
                        PTDB.SupportContactDetails.Add(supportContactDetail);
                    }
                    else
                    {
                        // The tracked entity is loaded and its properties changed, so the next
                        // SaveChanges writes them as an update.
                        supportcontactdetailexisting = PTDB.SupportContactDetails.Where(m => m.SupportContactDetailsId == supportContactDetail.SupportContactDetailsId)
                            .FirstOrDefault();
                        if (supportcontactdetailexisting != null)
                        {
                            supportcontactdetailexisting.SupportContactDetailsId = supportContactDetail.SupportContactDetailsId;
                            supportcontactdetailexisting.SupportName = supportContactDetail.SupportName;
                            supportcontactdetailexisting.Email = supportContactDetail.Email;
                            supportcontactdetailexisting.Phone = supportContactDetail.Phone;
                        }
                    }

                    // Saving per record means records before a failing one are already committed;
                    // the first exception ends the loop and later records are not attempted.
                    PTDB.SaveChanges();
                }
            }
            catch (System.Data.Entity.Validation.DbEntityValidationException dbEx)
            {
                // Validation failures are logged once per failing property, each tagged with the
                // current record's ID.
                foreach (var validationErrors in dbEx.EntityValidationErrors)
                {
                    foreach (var validationError in validationErrors.ValidationErrors)
                    {
                        Common.AppLog.Error("SupportContactDetailDAO", "SaveSupportContactDetails(1)", "Error in record - SupportContactID: " + currentSupportContactDetailId + ", == >Property: " +
                                        validationError.PropertyName + ", Error: " + validationError.ErrorMessage, "");
                    }
                }

                isError = true;
            }
            catch (System.Data.Entity.Core.UpdateException upException)
            {
                Common.AppLog.Error("SupportContactDetailDAO", "SaveSupportContactDetails(2)", "Error in record - SupportContactID: " + currentSupportContactDetailId + ", Error Message: " + upException.ToString() + "", "");
                isError = true;
            }
            catch (System.Data.Entity.Infrastructure.DbUpdateException duException)
            {
                Common.AppLog.Error("SupportContactDetailDAO", "SaveSupportContactDetails(3)", "Error in record - SupportContactID: " + currentSupportContactDetailId + ", Error Message: " + duException.ToString() + "", "");
                isError = true;
            }
            catch (Exception ex)
            {
                isError = true;
                Common.AppLog.Error("SupportContactDetailDAO", "SaveSupportContactDetails(4)", "Error in record - SupportContactID: " + currentSupportContactDetailId + ", Error Message: " + ex.ToString() + "", "");
            }

            // True means at least one record failed; an empty input list returns false.
            return isError;
        }

        /// <summary>
        ///  Function for update SupportContactDetails SyncDateTime
        /// </summary>
        public bool UpdateSyncDateTime(DateTime updateSyncDate)
        {
            bool isUpdate = false;
            try
            {
                // Every row with this table name is updated, not only the first.
                var syncDetails =
                    PTDB.SyncDetails.Where(SyncDetails => SyncDetails.TableName == "SupportContactDetails");
                foreach (var s in syncDetails)
                {
                    s.LastSyncDate = updateSyncDate;
                }

                // If no row matches, nothing is changed, yet the method still returns true.
                PTDB.SaveChanges();

                isUpdate = true;
            }
            catch (Exception ex)
            {
                // On failure the error is logged and false is returned; no exception reaches the
                // caller.
                Common.AppLog.Error("SupportContactDetailDAO", "UpdateSyncDateTime", ex.ToString(), "");
            }

            return isUpdate;
        }
        #endregion
    }

    #endregion
}
