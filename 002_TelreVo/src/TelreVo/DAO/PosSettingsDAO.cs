/*
 * Reads and updates one POS machine's settings row to drive retries of syncing those settings to a
 * cloud API. GetPosSettingsByPosId returns the row as a PosSettingsDTO only while it is unsynced
 * and still eligible for another attempt. UpdatePosSettingsSyncStatus records each attempt's
 * outcome in the same IsSyncSuccess, FailSyncAttemptCount and SyncAttemptDate columns that the
 * read filters on, so the retry rule holds only if both methods get the same maximum. Each call
 * opens and disposes its own BaseDA context. Neither method throws: errors are logged and turned
 * into null or false.
 */
using TelreVo.Common;
using PTEntityModel;
using TelreVo.DTO;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Data.Entity.Core;
using System.Data.Entity.Infrastructure;
using System.Data.Entity.Validation;
using System.Linq;
using System.Linq.Expressions;

namespace TelreVo.DAO
{
    /// <summary>
    /// Data access for the PosSettings table, limited here to the cloud sync retry cycle.
    /// </summary>
    public class PosSettingsDAO : BaseDA
    {
        public PosSettingsDAO() { }

        /// <summary>
        /// Get POS settings which need to be sync with cloud API
        /// </summary>
        /// <param name="posId">POS machine id</param>
        /// <param name="maximumFailSyncAttemptCount">Maximum fail sync attempt setting value</param>
        /// <param name="syncAttemptInHours">Number of hours to wait for next attempt</param>
        /// <returns>POS settings</returns>
        public PosSettingsDTO GetPosSettingsByPosId(int posId, int maximumFailSyncAttemptCount, int syncAttemptInHours)
        {
            // Stays null when no row qualifies or when any exception is caught, so a null result
            // cannot tell those two cases apart.
            PosSettingsDTO posSettingsDTO = null;

            try
            {
                // A fresh context per call means no tracked entities are carried over between
                // calls.
                using (BaseDA baseDA = new BaseDA())
                {
                    // Because && binds tighter than ||, the filter has two groups, and both
                    // require the same posId and an unsynced row. With max 3 and 2 hours, a count
                    // of 0, 1 or 2 qualifies at once, while a count of 3 qualifies only once now
                    // is at least SyncAttemptDate plus 2 hours. A count above 3 never qualifies.
                    // If more than one row matches, SingleOrDefault throws, which is logged below
                    // and yields null.
                    posSettingsDTO = baseDA.PTDB.PosSettings
                        .Where(ps => 
                            ps.PosId == posId 
                                && ps.FailSyncAttemptCount < maximumFailSyncAttemptCount 
                                && ps.IsSyncSuccess == false 
                            || ps.PosId == posId 
                                && ps.FailSyncAttemptCount == maximumFailSyncAttemptCount 
                                && DateTime.Now >= DbFunctions.AddHours(ps.SyncAttemptDate, syncAttemptInHours)
                                && ps.IsSyncSuccess == false)
                        .Select(ps => new PosSettingsDTO
                        {
                            posId = ps.PosId,
                            receiptAction = ps.ReceiptAction,
                            receiptLogo = ps.ReceiptLogo,
                            useCustomerDisplay = ps.UseCustomerDisplay,
                            customerDisplayLine1 = ps.CustomerDisplayLine1,
                            customerDisplayLine2 = ps.CustomerDisplayLine2,
                            askPinNumber = ps.AskPinNumber,
                            isAllowAddCustomer = ps.IsAllowAddCustomer,
                            isAllowChangePrice = ps.IsAllowChangePrice,
                            receiptBottomText = ps.ReceiptBottomText,
                            giftCardBottomText = ps.GiftCardBottomText,
                            creditNotesBottomText = ps.CreditNotesBottomText,
                            terminalOperator = ps.TerminalOperator,
                            pointConnectionType = ps.PointConnectionType,
                            pointConnectionValue = ps.PointConnectionValue,
                            pointLogLevel = ps.PointLogLevel,
                            customerDisplayModel = ps.CustomerDisplayModel,
                            customerDisplayComPort = ps.CustomerDisplayComPort,
                            createdAt = ps.CreatedDateTime,
                            createdBy = ps.CreatedBy,
                            updatedAt = ps.UpdatedDateTime,
                            updatedBy = ps.UpdatedBy,
                            kitchenPrinterIp1 = ps.KitchenPrinterIp1,
                            kitchenPrinterIp2 = ps.KitchenPrinterIp2,
                            kitchenPrinterIp3 = ps.KitchenPrinterIp3,
                            kitchenPrinterIp4 = ps.KitchenPrinterIp4,
                            kitchenPrinterIp5 = ps.KitchenPrinterIp5,
                            receiptPrinterIp = ps.ReceiptPrinterIp,
                            receiptPrinterPort = ps.ReceiptPrinterPort,
                            isDisplayCostPrice = ps.IsDisplayCostPrice,
                            logoOption = ps.LogoOption,
                            appVersion = ps.AppVersion,
                            isInvoicePayment = ps.IsInvoicePayment,
                            disableZReportIfActiveTable = ps.DisableZReportIfActiveTable,
                            isIntegratedTerminal = ps.IsIntegratedTerminal,
                            isManualTerminal = ps.IsManualTerminal,
                            isIntegratedDrawer = ps.IsIntegratedDrawer,
                            useOsk = ps.UseOsk,
                            disableZReportIfHoldOrder = ps.DisableZReportIfHoldOrder,
                            cashDrawerName = ps.CashDrawerName,
                            drawerConnectionType = ps.DrawerConnectionType,
                            quickPayMethod = ps.QuickPayMethod,
                            isPrintNGo = ps.IsPrintNGo
                        })
                        .SingleOrDefault();
                }
            }
            catch (DbEntityValidationException ex)
            {
                // Writes one log line per failing property, naming the property and its error
                // message.
                foreach (DbEntityValidationResult item in ex.EntityValidationErrors)
                {
                    foreach (DbValidationError validationError in item.ValidationErrors)
                    {
                        AppLog.Error("PosSettingsDAO", "GetPosSettingsByPosId(1)", " == >Property: " + validationError.PropertyName + ", Error: " + validationError.ErrorMessage);
                    }
                }
            }
            catch (UpdateException ex)
            {
                AppLog.Error("PosSettingsDAO", "GetPosSettingsByPosId(2)", ex.ToString());
            }
            catch (DbUpdateException ex)
            {
                AppLog.Error("PosSettingsDAO", "GetPosSettingsByPosId(3)", ex.ToString());
            }
            catch (Exception ex)
            {
                // Catches everything else, including the SingleOrDefault exception for duplicate
                // rows and database or connection failures.
                AppLog.Error("PosSettingsDAO", "GetPosSettingsByPosId(4)", ex.ToString());
            }

            return posSettingsDTO;
        }

        /// <summary>
        /// Update POS settings with sync status of API
        /// </summary>
        /// <param name="posSettingsSyncResponse">API response</param>
        /// <param name="posId">POS machine id</param>
        /// <param name="maxAttempt">Maximum fail sync attempt setting value</param>
        /// <returns>true : Sync process done, false : Sync process fail</returns>
        public bool UpdatePosSettingsSyncStatus(ApiResponse posSettingsSyncResponse, int posId, int maxAttempt)
        {
            // Reaches true only if the whole try block completes without an exception.
            bool status = false;

            try
            {
                using (BaseDA baseDA = new BaseDA())
                {
                    // Loads a tracked entity so that the property changes below are written back
                    // by SaveChanges.
                    PosSettings posSettings = baseDA.PTDB.PosSettings.Where(ps => ps.PosId == posId).SingleOrDefault();
                    if (posSettings != null)
                    {
                        // A success only sets IsSyncSuccess and leaves FailSyncAttemptCount as it
                        // was. The flag alone removes the row from both groups of the
                        // GetPosSettingsByPosId filter.
                        if (posSettingsSyncResponse.status)
                        {
                            posSettings.IsSyncSuccess = true;
                        }
                        else
                        {
                            // Once the count has reached the maximum and the wait window has
                            // passed, a further failure restarts the count at 1, not 0. With max
                            // 3, the counts go 1, 2, 3, then back to 1. A row at 1 is again
                            // eligible right away under the first filter group.
                            if (posSettings.FailSyncAttemptCount == maxAttempt)
                                posSettings.FailSyncAttemptCount = 1;
                            else
                                posSettings.FailSyncAttemptCount = Convert.ToByte(posSettings.FailSyncAttemptCount + 1);
                        }

                        // The date is stamped on both success and failure, and it is the base from
                        // which GetPosSettingsByPosId measures the wait at the maximum count.
                        posSettings.SyncAttemptDate = DateTime.Now;
                        // A failed entity validation here raises DbEntityValidationException,
                        // which is logged per property below.
                        baseDA.PTDB.SaveChanges();
                    }
                }

                // This is also reached when no row has the given posId, so in that case the method
                // returns true without saving anything.
                status = true;
            }
            catch (DbEntityValidationException ex)
            {
                foreach (DbEntityValidationResult item in ex.EntityValidationErrors)
                {
                    foreach (DbValidationError validationError in item.ValidationErrors)
                    {
                        AppLog.Error("PosSettingsDAO", "UpdatePosSettingsSyncStatus(1)", " == >Property: " + validationError.PropertyName + ", Error: " + validationError.ErrorMessage);
                    }
                }
            }
            catch (UpdateException ex)
            {
                AppLog.Error("PosSettingsDAO", "UpdatePosSettingsSyncStatus(2)", ex.ToString());
            }
            catch (DbUpdateException ex)
            {
                AppLog.Error("PosSettingsDAO", "UpdatePosSettingsSyncStatus(3)", ex.ToString());
            }
            catch (Exception ex)
            {
                AppLog.Error("PosSettingsDAO", "UpdatePosSettingsSyncStatus(4)", ex.ToString());
            }

            // False means an exception was caught and logged, and any changes in the disposed
            // context were not saved.
            return status;
        }
    }
}
