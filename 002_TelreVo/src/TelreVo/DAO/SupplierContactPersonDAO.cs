/*
 * Synchronises supplier contact person records between servers, keyed by the
 * "SupplierContactPersons" entry in SyncDetails. The caller reads the last sync time, hands
 * SaveSupplierContactPersons the incoming SupplierContactPersonDTO list, where each contact is
 * inserted when its Id is new and overwritten when it exists, and can then store a new time
 * through UpdateSyncDateTime. The methods share the PTDB context from BaseDA, and saving happens
 * after every single contact, so a failure partway through keeps the contacts already processed.
 * Errors while saving are logged with both the contact Id and its SupplierId.
 */
#region Using directives

using System;
using TelreVo.Common;
using System.Linq;
using System.Collections.Generic;
using TelreVo.DTO;
using PTEntityModel;
using System.Data.Entity.Validation;
using System.Data.Entity.Core;
using System.Data.Entity.Infrastructure;
#endregion

namespace TelreVo.DAO
{
    /// <summary>
    /// Description of SupplierContactPersonDAO.
    /// </summary>
    public class SupplierContactPersonDAO : BaseDA
    {
        #region Constructor

        public SupplierContactPersonDAO()
        {
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// This method is used to get the last date to syncronize
        /// SupplierContactPerson information between services.
        /// </summary>
        /// <returns></returns>
        public DateTime GetSupplierContactPersonLastSyncDate()
        {
            // Null when no row is named "SupplierContactPersons"; more than one such row makes
            // SingleOrDefault throw, and nothing here catches it.
            DateTime? LastSyncDate = (from p in PTDB.SyncDetails
                                      where p.TableName == "SupplierContactPersons"
                                      select p.LastSyncDate).SingleOrDefault();

            // Two minutes are subtracted, so a stored 08:00 is returned as 07:58 and records
            // changed just before the last sync fall inside the next window again; without a
            // stored time CoreHelper.DefaultDateTime is used.
            return (LastSyncDate.HasValue)
                ? Convert.ToDateTime(LastSyncDate).AddMinutes(-2)
                : CoreHelper.DefaultDateTime;
        }

        /// <summary>
        /// This method is used to insert or update SupplierContactPerson information from client server
        /// to this server.
        /// </summary>
        /// <param name="supplierContactPersonData"></param>
        /// <returns></returns>
        public bool SaveSupplierContactPersons(IList<SupplierContactPersonDTO> supplierContactPersonData)
        {
            SupplierContactPersons supplierContactInformation = null;
            // The existing Ids are read once before the try, so a failure here is not logged and
            // goes to the caller; since the array is not updated while looping, a new Id repeated
            // in the input is added twice.
            int[] supplierContactIds = (from m in PTDB.SupplierContactPersons select m.Id).ToArray();
            bool hasError = false;
            // These two trackers hold the contact Id and SupplierId of the record in progress so
            // every log line can name both; each stays 0 if the failure comes before the first
            // record.
            int currentSupplierContactPersonId = 0;
            int currentSupplierId = 0;

            try
            {
                // The DTOs are mapped in memory, with emailAddress copied into Email; a null list
                // throws ArgumentNullException into the general catch and yields true, and an
                // empty list saves nothing and yields false.
                var supplierList = (from supplierContact in supplierContactPersonData
                                    select new SupplierContactPersons
                                    {
                                        Id = supplierContact.id,
                                        SupplierId = supplierContact.supplierId,
                                        SupplierContactName = supplierContact.supplierContactName,
                                        PhoneNumber = supplierContact.phoneNumber,
                                        Email = supplierContact.emailAddress,
                                    }).ToList();

                foreach (var sup in supplierList)
                {
                    currentSupplierContactPersonId = sup.Id;
                    currentSupplierId = sup.SupplierId;

                    // Membership in the snapshot chooses the path: an unknown Id is inserted as a
                    // new entity, a known Id updates the stored row field by field.
                    if (!supplierContactIds.Contains(sup.Id))
                    {
                        PTDB.SupplierContactPersons.Add(sup);
                    }
                    else
                    {
                        // If the row for a known Id cannot be found, the contact is skipped
                        // silently and the loop moves on.
                        supplierContactInformation = (from m in PTDB.SupplierContactPersons
                                                      where m.Id == sup.Id
                                                      select m).FirstOrDefault();
                        if (supplierContactInformation != null)
                        {
                            supplierContactInformation.Id = sup.Id;
                            supplierContactInformation.SupplierId = sup.SupplierId;
                            supplierContactInformation.SupplierContactName = sup.SupplierContactName;
                            supplierContactInformation.PhoneNumber = sup.PhoneNumber;
                            supplierContactInformation.Email = sup.Email;
                        }
                    }
                    // Each contact is committed before the next is looked at, so an exception ends
                    // the loop at the failing contact and the ones before it remain saved.
                    PTDB.SaveChanges();
                }

            }
            catch (DbEntityValidationException ex)
            {
                // Every property that fails validation produces its own log line, combining the
                // failing property and message with the contact Id and SupplierId in progress.
                foreach (var eve in ex.EntityValidationErrors)
                {
                    foreach (var ve in eve.ValidationErrors)
                    {
                        AppLog.Error("SupplierContactPersonDAO", "SaveSupplierContactPersons(1)",
                                                                                "Error in record - SupplierContactPerson Id: " + currentSupplierContactPersonId +
                                                                                ", SupplierID: " + currentSupplierId +
                                                                                ", == >Property: " + ve.PropertyName +
                                                                                ", Error: " + ve.ErrorMessage, "");
                    }
                }
                hasError = true;
            }
            catch (UpdateException ex)
            {
                AppLog.Error("SupplierContactPersonDAO", "SaveSupplierContactPersons(2)", "Error in record - SupplierContactPerson Id: " + currentSupplierContactPersonId +
                                                                                ", SupplierID: " + currentSupplierId +
                                                                                ", Error Message: " + ex.ToString(), "");
                hasError = true;
            }
            catch (DbUpdateException ex)
            {
                AppLog.Error("SupplierContactPersonDAO", "SaveSupplierContactPersons(3)", "Error in record - SupplierContactPerson Id: " + currentSupplierContactPersonId +
                                                                                ", SupplierID: " + currentSupplierId +
                                                                                ", Error Message: " + ex.ToString(), "");
                hasError = true;
            }
            catch (Exception ex)
            {
                hasError = true;
                AppLog.Error("SupplierContactPersonDAO", "SaveSupplierContactPersons(4)", "Error in record - SupplierContactPerson Id: " + currentSupplierContactPersonId +
                                                                                    ", SupplierID: " + currentSupplierId +
                                                                                    ", Error Message: " + ex.ToString(), "");
            }

            // True signals that an exception was caught and logged; false means the whole list was
            // saved.
            return hasError;
        }

        /// <summary>
        /// This method is used to update last date for syncronization of
        /// supplierContactPerson infromation to client server .
        /// </summary>
        /// <param name="updateSyncDate"></param>
        /// <returns></returns>
        public bool UpdateSyncDateTime(DateTime updateSyncDate)
        {
            bool returnStatus = false;

            try
            {
                // All SyncDetails rows named "SupplierContactPersons" receive the new time; when
                // there are none, SaveChanges has nothing to write and the method still returns
                // true.
                var syncDetails = (from SyncDetails in PTDB.SyncDetails
                                         where SyncDetails.TableName == "SupplierContactPersons"
                                         select SyncDetails);

                foreach (var syncDetail in syncDetails)
                {
                    syncDetail.LastSyncDate = updateSyncDate;
                }
                PTDB.SaveChanges();
                returnStatus = true;
            }
            catch (Exception ex)
            {
                // Failures are only logged, with the full exception text, and the caller sees
                // false.
                AppLog.Error("SupplierContactPersonDAO", "UpdateSyncDateTime", ex.ToString(), "");
            }
            return returnStatus;
        }
        #endregion
    }
}
