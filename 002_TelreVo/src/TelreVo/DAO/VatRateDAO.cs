/*
 * Keeps the local VatRate table and its sync timestamp in step with VAT rate data received as
 * DTOs. GetVatRateLastSyncDate reads when the table was last synced, SaveVatRate inserts or
 * updates each rate and commits it on its own, and UpdateSyncDateTime then records the new sync
 * time. All three work through the PTDB context inherited from BaseDA. Errors are written to
 * AppLog and reported through the bool results, not rethrown.
 */
using TelreVo.Common;
using TelreVo.DTO;
using System;
using System.Linq;
using System.Collections.Generic;
using System.Data.Entity.Validation;

namespace TelreVo.DAO
{
    public class VatRateDAO : BaseDA
    {
        /// <summary>
        /// Returns the stored LastSyncDate for "VatRate" moved back two minutes, or
        /// CoreHelper.DefaultDateTime when there is no row or the date is null.
        /// </summary>
        public DateTime GetVatRateLastSyncDate()
        {
            // SingleOrDefault throws if more than one SyncDetails row has this TableName.
            var Sync = (from p in PTDB.SyncDetails where p.TableName == "VatRate" select p.LastSyncDate).SingleOrDefault();
            // The two-minute step back makes the next sync window start slightly before the
            // recorded time, so it overlaps the previous run.
            return Sync.HasValue ? Convert.ToDateTime(Sync).AddMinutes(-2) : CoreHelper.DefaultDateTime;
        }

        /// <summary>
        /// Returns true when any error was logged and false on full success, the opposite sense of
        /// UpdateSyncDateTime's result.
        /// </summary>
        public bool SaveVatRate(IList<VatRateDTO> vatRateData)
        {
            PTEntityModel.VatRate vatRate = null;
            int vatRateId = 0;
            bool hasError = false;
            // These ids are read once, before the loop, and decide whether each incoming record is
            // inserted or updated.
            var vatIds = PTDB.VatRate.Select(m => m.VatRateId).ToArray();
            try
            {
                // The percent is rounded to 2 places and the multiplier to 4. For example, 20
                // gives 20/100 + 1 = 1.2, and 7.7 gives 1.077.
                var vatRates = vatRateData.Select(dto => new PTEntityModel.VatRate()
                {
                    VatRateId = (int)dto.vatRateId,
                    VatRateTitle = dto.vatRateTitle,
                    VatRatePercent = Math.Round((double)dto.vatRatePercent, 2, MidpointRounding.AwayFromZero),
                    VatRateMultiplier = Math.Round(((double)(dto.vatRatePercent / 100.00f + 1.00f)), 4, MidpointRounding.AwayFromZero),
                    IsDeleted = dto.isDeleted
                }).ToList();
                foreach (var vat in vatRates)
                {
                    // This is kept outside the try scope so that every catch can log which record
                    // was being processed.
                    vatRateId = vat.VatRateId;
                    if (!vatIds.Contains(vat.VatRateId))
                        PTDB.VatRate.Add(vat);
                    else
                    {
                        vatRate = PTDB.VatRate.Where(m => m.VatRateId == vat.VatRateId).FirstOrDefault();
                        if (vatRate != null)
                        {
                            vatRate.VatRateId = vat.VatRateId;
                            vatRate.VatRateTitle = vat.VatRateTitle;
                            vatRate.VatRatePercent = Math.Round(vat.VatRatePercent, 2, MidpointRounding.AwayFromZero);
                            vatRate.VatRateMultiplier = vat.VatRateMultiplier;
                            vatRate.IsDeleted = vat.IsDeleted;
                        }
                    }
                    // Each record is committed separately. When one fails, the loop stops, but
                    // records saved before it stay in the database.
                    PTDB.SaveChanges();
                }
            }
            catch (DbEntityValidationException ex)
            {
                foreach (var eve in ex.EntityValidationErrors)
                {
                    foreach (var ve in eve.ValidationErrors)
                    {
                        AppLog.Error("VatRateDAO", "SaveVatRate(1)", "Error in record - VateRateID: " + vatRateId + ", == >Property: " + ve.PropertyName + ", Error: " + ve.ErrorMessage, "");
                    }
                }
                hasError = true;
            }
            catch (System.Data.Entity.Core.UpdateException ue)
            {
                AppLog.Error("VatRateDAO", "SaveVatRate(2)", "Error in record - VateRateID: " + vatRateId + ", Error Message:" + ue.ToString(), "");
                hasError = true;
            }
            catch (System.Data.Entity.Infrastructure.DbUpdateException ep)
            {
                AppLog.Error("VatRateDAO", "SaveVatRate(3)", "Error in record - VateRateID: " + vatRateId + ", Error Message:" + ep.ToString(), "");
                hasError = true;
            }
            catch (Exception ex)
            {
                hasError = true;
                AppLog.Error("VatRateDAO", "SaveVatRate(4)", "Error in record - VateRateID: " + vatRateId + ", Error Message:" + ex.ToString(), "");
            }
            return hasError;
        }

        /// <summary>
        /// Sets LastSyncDate on every "VatRate" SyncDetails row. It returns true even when no row
        /// matches, and false only after an exception has been logged.
        /// </summary>
        public bool UpdateSyncDateTime(DateTime updateSyncDate)
        {
            bool isSuccess = false;
            try
            {
                var syncDetails = from SyncDetails in PTDB.SyncDetails
                                  where SyncDetails.TableName == "VatRate"
                                  select SyncDetails;

                foreach (PTEntityModel.SyncDetails syncDetail in syncDetails)
                {
                    syncDetail.LastSyncDate = updateSyncDate;
                }
                PTDB.SaveChanges();
                isSuccess = true;
            }
            catch (Exception ex)
            {
                AppLog.Error("VatRateDAO", "UpdateSyncDateTime", ex.ToString(), "");
            }
            return isSuccess;
        }
    }
}
