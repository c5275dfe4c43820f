/*
 * Mirrors incoming connected-product records into ConnectedProductsDetails as an upsert keyed on
 * the Id supplied by the source, and tracks the last sync date in the "ConnectedProducts" row of
 * SyncDetails. GetConnectedProductsLastSyncDate and UpdateSyncDateTime read and write that row
 * through the PTDB context shared from BaseDA. SaveConnectedProducts maps each DTO to an entity
 * and either inserts it or overwrites the stored row. The save method returns true on failure,
 * while the date update returns true on success.
 */
using System.Linq;
using PTEntityModel;
using System;
using TelreVo.DTO;
using System.Collections.Generic;
using TelreVo.Common;

namespace TelreVo.DAO
{
    public class ConnectedProductsDAO : BaseDA
    {
        public DateTime GetConnectedProductsLastSyncDate()
        {
            // SingleOrDefault throws if more than one SyncDetails row carries this table name.
            // When the query yields null, CoreHelper.DefaultDateTime is returned.
            var sDateTime = PTDB.SyncDetails.Where(p => p.TableName == "ConnectedProducts").Select(p => p.LastSyncDate).SingleOrDefault();

            return sDateTime != null ? Convert.ToDateTime(sDateTime) : CoreHelper.DefaultDateTime;

        }

        public bool SaveConnectedProducts(IList<ConnectedProductsDTO> connectedProductsData)
        {
            // The existing Ids are loaded once, before the try block, so a failure here reaches
            // the caller instead of being logged. Ids inserted during the loop are not added to
            // this array, so it reflects the table as it was before the call.
            var cpAry = PTDB.ConnectedProductsDetails.Select(m => m.Id).ToArray();
            int id = 0;

            bool isError = false;
            try
            {
                // Every DTO is projected up front, and Id is taken from the source record rather
                // than generated locally.
                var cpDetailsData = (from connectedProduct in connectedProductsData
                                     select new ConnectedProductsDetails()
                                     {
                                         Id = connectedProduct.id,
                                         ProductId = connectedProduct.productId,
                                         ConnectedProductId = connectedProduct.connectedProductId,
                                         IsPerUnit = connectedProduct.isPerUnit,
                                         IsForce = connectedProduct.isForce,
                                         IsEditable = connectedProduct.isEditable,
                                         IsDeleted = connectedProduct.isDeleted,
                                         CreatedAt = connectedProduct.createdAt,
                                         UpdatedAt = connectedProduct.updatedAt
                                     }).ToList();

                // Example: with Ids 1 and 2 already stored and input Ids 2 and 3, record 2 is
                // overwritten field by field and record 3 is inserted. Each record is saved before
                // the next is handled, so earlier records stay committed if a later one fails, and
                // id names that record in the log.
                foreach (var cpDetail in cpDetailsData)
                {
                    id = cpDetail.Id;
                    if (!cpAry.Contains(cpDetail.Id))
                    {
                        PTDB.ConnectedProductsDetails.Add(cpDetail);
                        PTDB.SaveChanges();
                    }
                    else
                    {
                        var existingCpDetail = PTDB.ConnectedProductsDetails.Where(m => m.Id == cpDetail.Id).FirstOrDefault();
                        // If the row is gone since the Id snapshot was taken, nothing is copied
                        // and the following SaveChanges has no change for it.
                        if (existingCpDetail != null)
                        {
                            existingCpDetail.Id = cpDetail.Id;
                            existingCpDetail.ProductId = cpDetail.ProductId;
                            existingCpDetail.ConnectedProductId = cpDetail.ConnectedProductId;
                            existingCpDetail.IsPerUnit = cpDetail.IsPerUnit;
                            existingCpDetail.IsForce = cpDetail.IsForce;
                            existingCpDetail.IsEditable = cpDetail.IsEditable;
                            // IsDeleted is only copied as a flag; this method never removes rows.
                            existingCpDetail.IsDeleted = cpDetail.IsDeleted;
                            existingCpDetail.CreatedAt = cpDetail.CreatedAt;
                            existingCpDetail.UpdatedAt = cpDetail.UpdatedAt;
                            existingCpDetail.CreatedBy = cpDetail.CreatedBy;
                            existingCpDetail.UpdatedBy = cpDetail.UpdatedBy;
                        }
                        PTDB.SaveChanges();
                    }
                }
            }
            catch (System.Data.Entity.Validation.DbEntityValidationException ex)
            {
                foreach (var validationErrors in ex.EntityValidationErrors)
                {
                    foreach (var validationError in validationErrors.ValidationErrors)
                    {
                        AppLog.Error("ConnectedProductsDAO", "SaveConnectedProducts(1)", "Error in record - ID: " + id + ", == >Property: " + validationError.PropertyName + ", Error: " + validationError.ErrorMessage, "");
                    }
                }
                isError = true;
            }
            catch (System.Data.Entity.Core.UpdateException uev)
            {
                AppLog.Error("ConnectedProductsDAO", "SaveConnectedProducts(2)", "Error in record - ID: " + id + ", Error Message: " + uev.ToString(), "");
                isError = true;
            }
            catch (System.Data.Entity.Infrastructure.DbUpdateException e)
            {
                AppLog.Error("ConnectedProductsDAO", "SaveConnectedProducts(3)", "Error in record - ID: " + id + ", Error Message: " + e.ToString(), "");
                isError = true;
            }
            catch (Exception ex1)
            {
                isError = true;
                AppLog.Error("ConnectedProductsDAO", "SaveConnectedProducts(4)", "Error in record - ID: " + id + ", Error Message: " + ex1.ToString(), "");
            }
            return isError;
        }

        /// <summary>
        /// Sets every SyncDetails row for this table to the given date and returns true on success.
        /// With no matching row nothing changes, but true is still returned.
        /// </summary>
        public bool UpdateSyncDateTime(DateTime updateSyncDate)
        {
            bool result = false;
            try
            {
                var sDateTime = PTDB.SyncDetails.Where(SyncDetails => SyncDetails.TableName == "ConnectedProducts");
                foreach (SyncDetails row in sDateTime)
                {
                    row.LastSyncDate = updateSyncDate;
                }
                PTDB.SaveChanges();
                result = true;
            }
            catch (Exception Ex)
            {
                AppLog.Error("ConnectedProductsDAO", "UpdateSyncDateTime", Ex.ToString(), "");

            }
            return result;
        }
    }
}
