/*
 * Tracks which local login records for a POS still have to be uploaded, and records how each
 * upload attempt turned out. GetLoginHistory picks the oldest login that needs syncing and maps it
 * to a LoginHistoryDTO. UpdateLoginHistorySyncStatus stores the server's answer for one row. Both
 * share the FailSyncAttemptCount and SyncAttemptDate columns, which decide when a failed row is
 * offered again. Each method opens its own BaseDA in a using block, and every error is logged and
 * returned as null or false.
 */
using System;
using System.Data.Entity;
using System.Data.Entity.Validation;
using TelreVo.Common;
using TelreVo.DTO;
using PTEntityModel;
using System.Data;
using System.Linq;
using System.Data.Entity.Core.Objects;

namespace TelreVo.DAO
{
    public class LoginHistoryDAO : BaseDA
    {
        public LoginHistoryDAO()
        {
        }

        public LoginHistoryDTO GetLoginHistory(int posId, int maximumFailSyncAttemptCount, int syncAttemptInHours)
        {
            LoginHistoryDTO loginHistory = null;
            try
            {
                using (var baseDA = new BaseDA())
                {
                    // A row qualifies only while IsSyncSuccess is false and either it has failed
                    // fewer than maximumFailSyncAttemptCount times, or it has failed exactly that
                    // many times and syncAttemptInHours have passed since SyncAttemptDate. With
                    // max 3 and 2 hours, a row at count 2 is picked at once, and a row at count 3
                    // last tried at 10:00 is picked only from 12:00. Ordering by LoginDateTime
                    // puts the oldest login first.
                    var loginHistoryQuery = from lh in baseDA.PTDB.LoginHistory
                                                where lh.PosId == posId && ((lh.FailSyncAttemptCount < maximumFailSyncAttemptCount && lh.IsSyncSuccess == false)
                                                          || (lh.FailSyncAttemptCount == maximumFailSyncAttemptCount && DateTime.Now >= DbFunctions.AddHours(lh.SyncAttemptDate, syncAttemptInHours) && lh.IsSyncSuccess == false))
                                                orderby lh.LoginDateTime
                                                select lh;

                    // AsEnumerable moves the projection into memory because the formatted ToString
                    // and DateTimeOffset.Parse calls cannot be translated to SQL. The
                    // format-and-parse round trip drops fractional seconds, so 10:15:30.742
                    // becomes 10:15:30, and FirstOrDefault gives null when nothing qualifies.
                    loginHistory = loginHistoryQuery.AsEnumerable().Select(lh => new LoginHistoryDTO
                    {
                        loginHistoryId = lh.LoginHistoryId,
                        serverLoginHistoryId = lh.ServerLoginHistoryId,
                        loginHistoryUuid = lh.LoginHistoryUuid,
                        posUserId = lh.UserId,
                        posId = lh.PosId,
                        fromDateTime = DateTimeOffset.Parse(lh.LoginDateTime.ToString("yyyy-MM-dd HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture)).DateTime,
                        toDateTime = lh.LogoutDateTime == null ? (DateTime?)null : DateTimeOffset.Parse(lh.LogoutDateTime.Value.ToString("yyyy-MM-dd HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture)).DateTime,
                        ipAddress = "",
                        loginStatus = ""
                    }).FirstOrDefault();
                }
            }
            catch (DbEntityValidationException ex)
            {
                foreach (var eve in ex.EntityValidationErrors)
                {
                    foreach (var ve in eve.ValidationErrors)
                    {
                        AppLog.Error("LoginHistoryDAO", "GetLoginHistory(1)", " == >Property: " + ve.PropertyName + ", Error: " + ve.ErrorMessage, "");
                    }
                }
            }
            catch (System.Data.Entity.Core.UpdateException ex)
            {
                AppLog.Error("LoginHistoryDAO", "GetLoginHistory(2)", ex.ToString(), "");
            }
            catch (System.Data.Entity.Infrastructure.DbUpdateException ex)
            {
                AppLog.Error("LoginHistoryDAO", "GetLoginHistory(3)", ex.ToString(), "");
            }
            catch (Exception ex)
            {
                AppLog.Error("LoginHistoryDAO", "GetLoginHistory(4)", ex.ToString(), "");
            }
            return loginHistory;
        }

        public bool UpdateLoginHistorySyncStatus(LoginHistoryClassResponse loginHistoryResponse, long loginHistoryId, int maxAttempt)
        {
            bool isSuccess = false;
            try
            {
                using (var baseDA = new BaseDA())
                {
                    var loginHistory = baseDA.PTDB.LoginHistory.Where(lh => lh.LoginHistoryId == loginHistoryId).SingleOrDefault();
                    if (loginHistory != null)
                    {
                        if (loginHistoryResponse.status == true)
                        {
                            loginHistory.IsSyncSuccess = true;
                            loginHistory.ServerLoginHistoryId = loginHistoryResponse.serverLoginHistoryId;
                        }
                        else
                        {
                            // A failure at the limit wraps the counter back to 1. With maxAttempt
                            // 3, the count goes 1, 2, 3, waits out the hours window in
                            // GetLoginHistory, and then returns to 1, which gives the row a fresh
                            // round of quick retries.
                            if (loginHistory.FailSyncAttemptCount == maxAttempt)
                                loginHistory.FailSyncAttemptCount = 1;
                            else
                                loginHistory.FailSyncAttemptCount = Convert.ToByte(loginHistory.FailSyncAttemptCount + 1);
                        }
                        // This is stamped on both success and failure, and it is the start of the
                        // hours window checked by GetLoginHistory.
                        loginHistory.SyncAttemptDate = DateTime.Now;
                        baseDA.PTDB.SaveChanges();
                    }
                }
                // This is also reached when no row has the given id, so true does not prove that a
                // row was changed.
                isSuccess = true;
            }
            catch (Exception ex)
            {
                AppLog.Error("LoginHistoryDAO", "UpdateLoginHistorySyncStatus", ex.ToString(), "");
            }

            return isSuccess;
        }
    }
}
