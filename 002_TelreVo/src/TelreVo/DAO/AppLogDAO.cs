/*
 * Reads and updates the AppLog sync mark, builds a JSON description of this machine, and loads one
 * day's log file into a DTO for sending. The sync date and the log file are handled separately;
 * callers choose the day and move the mark.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using TelreVo.DTO;
using TelreVo.Common;

namespace TelreVo.DAO
{
    public class AppLogDAO : BaseDA
    {
        public PosClientDetailVM _posClientDetail;

        public AppLogDAO() : base()
        {
        }

        public DateTime GetAppLogLastSyncDate()
        {
            // SingleOrDefault throws if more than one AppLog row exists; no row gives null and
            // therefore CoreHelper.DefaultDateTime.
            DateTime? syncDate = PTDB.SyncDetails.Where(p => p.TableName == "AppLog").Select(p => p.LastSyncDate).SingleOrDefault();
            return syncDate.HasValue ? Convert.ToDateTime(syncDate) : CoreHelper.DefaultDateTime;
        }

        public bool UpdateSyncDateTime(DateTime updateSyncDate)
        {
            bool isTransactionSucceeded = false;
            try
            {
                // Every AppLog row gets the new date; with no row, nothing changes but true is
                // still returned.
                foreach (var record in PTDB.SyncDetails.Where(SyncDetails => SyncDetails.TableName == "AppLog"))
                    record.LastSyncDate = updateSyncDate;
                PTDB.SaveChanges();
                isTransactionSucceeded = true;
            }
            catch (Exception ex)
            {
                AppLog.Error("AppLogDAO", "UpdateSyncDateTime", ex.ToString(), "");
            }
            return isTransactionSucceeded;
        }

        /// <summary>
        /// Details of this POS machine sent with its log
        /// </summary>
        public string GetPCDetail()
        {
            // appLogSize is null until _posClientDetail is assigned.
            return JsonConvert.SerializeObject(new
            {
                machineName = Environment.MachineName,
                osVersion = Environment.OSVersion.ToString(),
                appVersion = typeof(AppLogDAO).Assembly.GetName().Version.ToString(),
                appLogSize = _posClientDetail != null ? _posClientDetail.AppLogSize : null
            });
        }

        /// <summary>
        /// The log of the day of sendTime
        /// </summary>
        public AppLogDTOClass GetAppLogDTO(DateTime sendTime)
        {
            AppLogDTOClass appLogDTOClass = new AppLogDTOClass() { pos_app_log = new List<AppLogDTO>() };
            // The file name is AppLog_yyyyMMdd.log under the AppLog folder, with invariant digits
            // so the machine's culture cannot change it.
            var fileName = Path.Combine(ApplicationVariables.ApplicationPath, @"AppLog\", "AppLog_" + sendTime.ToString("yyyyMMdd", CultureInfo.InvariantCulture) + ".log");
            if (File.Exists(fileName))
            {
                string logDetails;
                // Reads under AppLog.locker so the read does not overlap other code holding the
                // same lock.
                lock (AppLog.locker)
                    logDetails = File.ReadAllText(fileName);
                // A missing file leaves the list empty; otherwise it gets one entry, flagged when
                // the text contains the error marker.
                appLogDTOClass.pos_app_log.Add(new AppLogDTO() { logDate = sendTime.Date, logDetails = logDetails, hasAnyError = logDetails.Contains(":: Error Message :") });
            }
            return appLogDTOClass;
        }
    }
}
