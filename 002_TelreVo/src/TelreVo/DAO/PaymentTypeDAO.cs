/*
 * Keeps the local PaymentTypes table in step with incoming payment method data and tracks the time
 * of that sync in SyncDetails under "PaymentTypes". SavePaymentTypes upserts by PaymentTypeId,
 * while UpdateSyncDateTime and GetPaymentTypeLastSyncDate store and read the sync time, all
 * through the PTDB context inherited from BaseDA.
 */
using TelreVo.Common;
using TelreVo.DTO;
using PTEntityModel;
using System;
using System.Collections.Generic;
using System.Linq;


namespace TelreVo.DAO
{
    public class PaymentTypeDAO : BaseDA
    {
        public PaymentTypeDAO()
        {
        }
        #region PaymentType Sync Specific Methods

        public DateTime GetPaymentTypeLastSyncDate()
        {
            // SingleOrDefault throws if more than one SyncDetails row is named "PaymentTypes"; no
            // row, or a null date, gives CoreHelper.DefaultDateTime.
            DateTime? lastSyncDate = this.PTDB.SyncDetails.Where(p => p.TableName == "PaymentTypes").Select(p => p.LastSyncDate).SingleOrDefault();
            return (lastSyncDate.HasValue ? Convert.ToDateTime(lastSyncDate) : CoreHelper.DefaultDateTime);
        }

        /// <summary>
        /// Inserts payment types whose ID is new and overwrites PaymentType and Comments on
        /// existing ones, logging every error with the ID of the item being processed.
        /// </summary>
        public bool SavePaymentTypes(IList<PaymentTypeDTO> paymentTypeData)
        {

            PaymentTypes paymentTypeRecord = null;
            int newPaymentTypeId = 0;
            bool status = false;

            // Existing IDs are read once, outside the try, so a failure here reaches the caller.
            // Because the snapshot is never refreshed, an ID that appears twice in the input is
            // added twice, and the second save fails.
            byte[] currentPaymentTypeRecords = PTDB.PaymentTypes.Select(m => m.PaymentTypeId).ToArray();
            try
            {
                List<PaymentTypes> paymentTypeList = paymentTypeData.Select(paymentType => new PaymentTypes
                {
                    PaymentTypeId = paymentType.paymentMethodId,
                    PaymentType = paymentType.paymentMethodCode,
                    Comments = paymentType.comments,
                }).ToList();
                foreach (PaymentTypes paymentType in paymentTypeList)
                {
                    // Kept in a variable declared outside the try so the catch blocks can log
                    // which ID was being handled when the error occurred.
                    newPaymentTypeId = paymentType.PaymentTypeId;

                    if (!(currentPaymentTypeRecords.Contains(paymentType.PaymentTypeId)))
                    {
                        PTDB.PaymentTypes.Add(paymentType);
                    }
                    else
                    {
                        paymentTypeRecord = PTDB.PaymentTypes.Where(m => m.PaymentTypeId == paymentType.PaymentTypeId).FirstOrDefault();

                        if (paymentTypeRecord != null)
                        {
                            paymentTypeRecord.PaymentTypeId = paymentType.PaymentTypeId;
                            paymentTypeRecord.PaymentType = paymentType.PaymentType;
                            paymentTypeRecord.Comments = paymentType.Comments;
                        }
                    }
                    // Saving per item means items before a failing one stay saved, and items after
                    // it are not processed.
                    PTDB.SaveChanges();
                }
            }
            catch (System.Data.Entity.Validation.DbEntityValidationException dbEx)
            {
                foreach (var validationErrors in dbEx.EntityValidationErrors)
                {
                    foreach (var validationError in validationErrors.ValidationErrors)
                    {
                        AppLog.Error("PaymentTypeDAO", "SavePaymentTypes(1)", "Error in record - " + "PaymentTypeId: " + newPaymentTypeId + ", == >Property: " + validationError.PropertyName + ", Error: " + validationError.ErrorMessage, "");
                    }
                }
                status = true;
            }
            catch (System.Data.Entity.Core.UpdateException ue)
            {
                AppLog.Error("PaymentTypeDAO", "SavePaymentTypes(2)", "Error in record - " + "PaymentTypeId: " + newPaymentTypeId + ", Error Message: " + ue.ToString(), "");
                status = true;
            }
            catch (System.Data.Entity.Infrastructure.DbUpdateException dbu)
            {
                AppLog.Error("PaymentTypeDAO", "SavePaymentTypes(3)", "Error in record - " + "PaymentTypeId: " + newPaymentTypeId + ", Error Message: " + dbu.ToString(), "");
                status = true;
            }
            catch (Exception ex)
            {
                status = true;
                AppLog.Error("PaymentTypeDAO", "SavePaymentTypes(4)", "Error in record - " + "PaymentTypeId: " + newPaymentTypeId + ", Error Message: " + ex.ToString(), "");

            }
            return status;
        }

        /// <summary>
        /// Sets LastSyncDate on every SyncDetails row named "PaymentTypes" and saves; the result is
        /// false only when an exception is logged.
        /// </summary>
        public bool UpdateSyncDateTime(DateTime updateSyncDate)
        {
            bool status = false;
            try
            {
                var syncDetailsForPaymentTypes = (from SyncDetails in PTDB.SyncDetails
                                         where SyncDetails.TableName == "PaymentTypes"
                                         select SyncDetails);

                foreach (SyncDetails item in syncDetailsForPaymentTypes)
                {
                    item.LastSyncDate = updateSyncDate;
                }
                PTDB.SaveChanges();
                status = true;
            }
            catch (Exception ex)
            {
                AppLog.Error("PaymentTypeDAO", "UpdateSyncDateTime", ex.ToString(), "");
            }
            return status;
        }
        #endregion
    }
}
