/*
 * Synchronises brand records and their supplier links into the database through the PTDB context
 * inherited from BaseDA. GetBrandLastSyncDate gives the time to sync from, SaveBrands applies an
 * incoming brand list, and UpdateSyncDateTime stamps the Brands and BrandSuppliers sync rows;
 * nothing in the class enforces that order of calls. SaveBrands commits after every single change,
 * so a failure part way through leaves the earlier records saved.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PTEntityModel;
using TelreVo.DTO;
using TelreVo.Common;
using System.Data.Entity.Validation;
using System.Data.Entity.Core;
using System.Data.Entity.Infrastructure;

namespace TelreVo.DAO
{
    public class BrandDAO : BaseDA
    {


        public DateTime GetBrandLastSyncDate()
        {
            // SingleOrDefault yields null when no Brands row exists and throws if more than one
            // does.
            var syncedDate = PTDB.SyncDetails.Where(p => p.TableName == "Brands").Select(p => p.LastSyncDate).SingleOrDefault();
            // Steps back two minutes, so a stored 10:05 returns 10:03; a missing row or null date
            // falls back to CoreHelper.DefaultDateTime.
            return syncedDate.HasValue ? Convert.ToDateTime(syncedDate).AddMinutes(-2) : CoreHelper.DefaultDateTime;
        }


        /// <summary>
        /// Returns true when an exception was caught and logged and false when everything saved, so
        /// callers must read true as failure.
        /// </summary>
        public bool SaveBrands(IList<BrandDTO> brandData)
        {
            Brands brandEntity = null;

            var errorHandled = false;
            var supplierIds = new int[0];

            // Snapshot taken before any writes; it is not refreshed while the loops run.
            var notNullSuppliers = PTDB.BrandSuppliers.Select(m => m.BrandId).ToArray();
            var existingBrands = PTDB.Brands.Select(m => m.BrandId).ToArray();

            // brandIds and supIds track the record in progress so each catch block can name it in
            // the log.
            int brandIds = 0;
            int supIds = 0;
            BrandSuppliers suppliers = null;
            List<BrandSuppliers> brandSuppliers = null;
            try
            {
                var brands = brandData.Select(brand => new Brands()
                {
                    BrandId = brand.brandId,
                    BrandName = brand.brandName,
                    Notes = brand.note,
                    IsActive = brand.isActive,
                    IsDeleted = brand.isDeleted
                }).ToList();

                foreach (var brand in brands)
                {
                    brandIds = brand.BrandId;

                    // existingBrands is not updated inside the loop, so an id repeated in
                    // brandData is treated as new both times.
                    if (!existingBrands.Contains(brand.BrandId))
                    {
                        this.PTDB.Brands.Add(brand);
                    }
                    else
                    {
                        // Loads the tracked entity and copies the incoming values onto it; the new
                        // Brands object itself is never attached in this branch.
                        brandEntity = this.PTDB.Brands.Where(m => m.BrandId == brand.BrandId).FirstOrDefault();
                        if (brandEntity != null)
                        {
                            brandEntity.BrandId = brand.BrandId;
                            brandEntity.BrandName = brand.BrandName;
                            brandEntity.Notes = brand.Notes;
                            brandEntity.IsActive = brand.IsActive;
                            brandEntity.IsDeleted = brand.IsDeleted;
                        }
                    }
                    // Saving per brand means brands before a failing one stay committed.
                    this.PTDB.SaveChanges();
                }

                foreach (var brandSup in brandData)
                {
                    // A brand with a null or empty supplierIds keeps its existing supplier rows
                    // untouched.
                    if (!string.IsNullOrEmpty(brandSup.supplierIds))
                    {
                        var supplierList = brandSup.supplierIds.Split(',').ToList();
                        // For example "3,7" becomes [3, 7]; a non-numeric entry makes
                        // Convert.ToInt32 throw, which the general catch logs.
                        supplierIds = (supplierList.ConvertAll<int>(s => Convert.ToInt32(s))).ToArray();


                        // Existing links are deleted and committed before the new ones are added,
                        // so the list replaces rather than merges, and a later failure leaves the
                        // brand with fewer links.
                        if (notNullSuppliers.Contains(brandSup.brandId))
                        {
                            brandSuppliers = this.PTDB.BrandSuppliers.Where(m => m.BrandId == brandSup.brandId).ToList();
                            this.PTDB.BrandSuppliers.RemoveRange(brandSuppliers);
                            this.PTDB.SaveChanges();
                        }
                        foreach (var id in supplierIds)
                        {
                            brandIds = brandSup.brandId;
                            supIds = id;
                            suppliers = new BrandSuppliers() { BrandId = brandSup.brandId, SupplierId = id };
                            this.PTDB.BrandSuppliers.Add(suppliers);
                            this.PTDB.SaveChanges();
                        }
                    }
                }
            }
            catch (DbEntityValidationException dbex)
            {
                // Logs one line per property error across every failing entity.
                foreach (var error in dbex.EntityValidationErrors)
                    foreach (var validationError in error.ValidationErrors)
                        AppLog.Error("BrandDAO", "SaveBrands(1)", "Error in record - Brand Id: " + brandIds + ", Supplier Id:" + supIds + " == >Property: " + validationError.PropertyName +
                             ", Error: " + validationError.ErrorMessage, "");
                errorHandled = true;
            }
            catch (UpdateException ex)
            {
                AppLog.Error("BrandDAO", "SaveBrands(2)", "Error in record - Brand Id: " + brandIds + ", Supplier Id:" + supIds + ", Error Message: " + ex.ToString(), "");
                errorHandled = true;
            }
            catch (DbUpdateException uex)
            {
                AppLog.Error("BrandDAO", "SaveBrands(3)", "Error in record - Brand Id: " + brandIds + ", Supplier Id:" + supIds + ", Error Message: " + uex.ToString(), "");
                errorHandled = true;
            }
            catch (Exception ex)
            {
                errorHandled = true;
                AppLog.Error("BrandDAO", "SaveBrands(4)", "Error in record - Brand Id: " + brandIds + ", Supplier Id:" + supIds + ", Error Message: " + ex.ToString(), "");
            }
            return errorHandled;
        }

        /// <summary>
        /// Both tables' rows get the same time in one SaveChanges; if no rows match, nothing
        /// changes and it still returns true.
        /// </summary>
        public bool UpdateSyncDateTime(DateTime updateSyncDate)
        {
            bool returnStatus = false;
            try
            {
                foreach (SyncDetails sd in this.PTDB.SyncDetails.Where(p => p.TableName == "Brands"))
                {
                    sd.LastSyncDate = updateSyncDate;
                }
                foreach (SyncDetails sd in this.PTDB.SyncDetails.Where(p => p.TableName == "BrandSuppliers"))
                {
                    sd.LastSyncDate = updateSyncDate;
                }
                this.PTDB.SaveChanges();
                returnStatus = true;
            }
            catch (Exception ex)
            {
                AppLog.Error("BrandDAO", "UpdateSyncDateTime", ex.ToString(), "");
            }

            return returnStatus;
        }
    }
}
