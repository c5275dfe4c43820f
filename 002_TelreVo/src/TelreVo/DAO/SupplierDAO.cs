using System;
using System.Collections.Generic;
using System.Linq;
using PTEntityModel;

namespace TelreVo.DAO
{
    #region Data Access class of SupplierDAO

    public class SupplierDAO : Common.BaseDA
    {
        #region <Get Methods>

        /// <summary>
        ///  Get last sync date of Suppliers, moved back by 2 minutes so that no records are missed
        /// </summary>
        public DateTime GetSupplierLastSyncDate()
        {
            // SingleOrDefault throws when more than one SyncDetails row is named "Suppliers"; that
            // lands with the caller, since nothing here catches it. No row gives null and so the
            // default date.
            DateTime? lastSynchronizeDate = (from p in PTDB.SyncDetails
                                    where p.TableName == "Suppliers" select p.LastSyncDate).SingleOrDefault();
            // The stored date is moved back two minutes, so a sync at 10:00 asks for changes since
            // 09:58 and records written near the boundary are fetched again.
            return lastSynchronizeDate.HasValue ? Convert.ToDateTime(lastSynchronizeDate).AddMinutes(-2) : Common.CoreHelper.DefaultDateTime;
        }

        #endregion

        #region <UpdateDatabase>

        /// <summary>
        /// Function for save suppliers list 
        /// </summary>
        public bool SaveSuppliers(IList<DTO.SupplierDTO> supplierData)
        {
            // The existing ids are read once, before the loop. An id repeated within supplierData
            // is missing from this snapshot, so both copies take the Add path.
            var suppliersexist = PTDB.Suppliers.Select(m => m.SupplierId).ToArray();

            int currentProcessingSupplierId = 0;
            bool isError = false;
            Suppliers existingSupplier = null;

            #region "Save List of Suppliers in local databse"
            try
            {
                // ToList maps every DTO to an entity before the first save is made.
                foreach (Suppliers supplier in supplierData.Select(supplier => new Suppliers
                {
                    SupplierId = supplier.supplierId,
                    OrgNumber = supplier.companyNumber,
                    SupplierName = supplier.supplierName,
                    Address = supplier.address,
                    ZipCode = supplier.zip,
                    Location = supplier.location,
                    PhoneNumber = supplier.phoneNumber,
                    Email = supplier.emailAddress,
                    Url = supplier.webAddress,
                    CustomerNumber = supplier.customerNumber,
                    Notes = supplier.note,
                    IsActive = supplier.isActive,
                    IsDeleted = supplier.isDeleted
                }).ToList())
                {
                    // Kept outside the loop so the catch blocks can name the record that failed.
                    currentProcessingSupplierId = supplier.SupplierId;
                    if (!suppliersexist.Contains(supplier.SupplierId))
                    {
                        PTDB.Suppliers.Add(supplier);
                    }
                    else
                    {
                        // This can still be null if the row is gone since the snapshot; the record
                        // is then skipped and not re-added.
                        existingSupplier = PTDB.Suppliers.Where(m => m.SupplierId == supplier.SupplierId)
                            .FirstOrDefault();
                        if (existingSupplier != null)
                        {
                            existingSupplier.SupplierId = supplier.SupplierId;
                            existingSupplier.OrgNumber = supplier.OrgNumber;
                            existingSupplier.SupplierName = supplier.SupplierName;
                            existingSupplier.Address = supplier.Address;
                            existingSupplier.ZipCode = supplier.ZipCode;
                            existingSupplier.Location = supplier.Location;
                            existingSupplier.PhoneNumber = supplier.PhoneNumber;
                            existingSupplier.Email = supplier.Email;
                            existingSupplier.Url = supplier.Url;
                            existingSupplier.CustomerNumber = supplier.CustomerNumber;
                            existingSupplier.Notes = supplier.Notes;
                            existingSupplier.IsActive = supplier.IsActive;
                            existingSupplier.IsDeleted = supplier.IsDeleted;
                        }
                    }

                    // Saving per record commits the earlier records even if a later one fails, and
                    // the first exception ends the loop for all the rest.
                    PTDB.SaveChanges();
                }
            }
            catch (System.Data.Entity.Validation.DbEntityValidationException dbEx)
            {
                foreach (var validationErrors in dbEx.EntityValidationErrors)
                {
                    foreach (var validationError in validationErrors.ValidationErrors)
                    {
                        // One log line per failing property, all tagged with the same supplier id.
                        Common.AppLog.Error("SupplierDAO", "SaveSuppliers(1)", "Error in record - SupplierID: " + currentProcessingSupplierId + ", == >Property: " +
                                        validationError.PropertyName + ", Error: " + validationError.ErrorMessage, "");
                    }
                }

                isError = true;
            }
            catch (System.Data.Entity.Core.UpdateException upException)
            {
                Common.AppLog.Error("SupplierDAO", "SaveSuppliers(2)", "Error in record - SupplierID: " + currentProcessingSupplierId + ", Error Message: " + upException.ToString() +
                    "", "");
                isError = true;
            }
            catch (System.Data.Entity.Infrastructure.DbUpdateException duException)
            {
                Common.AppLog.Error("SupplierDAO", "SaveSuppliers(3)", "Error in record - SupplierID: " + currentProcessingSupplierId + ", Error Message: " + duException.ToString() +
                    "", "");
                isError = true;
            }
            catch (Exception ex)
            {
                isError = true;
                Common.AppLog.Error("SupplierDAO", "SaveSuppliers", "Error in record - SupplierID: " + currentProcessingSupplierId + ", Error Message: " + ex.ToString() + "", "");
            }

            #endregion

            // True means a save failed; an empty list makes no save and returns false.
            return isError;
        }

        /// <summary>
        ///  Function for update Suppliers SyncDateTime
        /// </summary>
        public bool UpdateSyncDateTime(DateTime updateSyncDate)
        {
            bool isUpdate = false;
            try
            {
                // Every row named "Suppliers" gets the date.
                var syncDetails =
                    PTDB.SyncDetails.Where(SyncDetails => SyncDetails.TableName == "Suppliers");
                foreach (var s in syncDetails)
                {
                    s.LastSyncDate = updateSyncDate;
                }

                PTDB.SaveChanges();

                // This is reached even when no row matches, so true does not mean a row changed.
                isUpdate = true;
            }
            catch (Exception ex)
            {
                Common.AppLog.Error("SupplierDAO", "UpdateSyncDateTime", ex.ToString(), "");
            }

            return isUpdate;
        }
        #endregion
    }

    #endregion


}
