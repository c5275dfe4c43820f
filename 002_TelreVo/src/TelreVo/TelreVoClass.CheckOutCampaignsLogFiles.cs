/*
 * Synchronizes check-in/out, campaign, settings and application-log data between this client and a
 * remote REST API over HttpWebRequest. The sync methods each call a private Start… helper that
 * makes one HTTP request and deserializes the JSON body with Newtonsoft.Json. Each helper turns a
 * 401 into an object flagged as unauthorized and other HTTP errors into whatever error body the
 * server sent. The public method then checks the result for null, then for the unauthorized flag,
 * then for the status flag, before it touches storage through a DAO class. Incremental pulls read
 * a last-sync time from the DAO, send it as fromDate, and write a new sync time back only after
 * the data has been handled. Received check-in/out data is kept in CheckInOutReceivedList so
 * GetCheckOutList can return it later.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.IO;
using System.Text;
using TelreVo.Common;
using TelreVo.DAO;
using TelreVo.DTO;

namespace TelreVo
{
    public partial class TelreVoClass
    {
        /// <summary>
        /// Send CheckIn / CheckOut status to servers
        /// </summary>
        private ApiResponse StartSendCheckOutStatus(int sellerID, int userID, string _accessToken, string _mainUrl, string _headerName, string _headerValuePrefix)
        {
            // AllowSsl is called before the request object is created, as in every Start… helper
            // in this file.
            AllowSsl();

            ApiResponse res = null;
            string URI;
            // A userID of -1 selects the bare endpoint with no query string. Any other value adds
            // _format=json plus both ids: sellerID 5 and userID 12 give
            // api/v2/checkinout/update?_format=json&posUserId=5&employeeId=12. _mainUrl is joined
            // by plain concatenation, so it must end with a slash.
            if (userID != -1)
                URI = "api/v2/checkinout/update?_format=json" + "&posUserId=" + sellerID + "&employeeId=" + userID;
            else
                URI = "api/v2/checkinout/update";
            var myReq = (HttpWebRequest)WebRequest.Create(_mainUrl + URI);
            myReq.Method = "POST";

            // The body wraps one CheckInOutSendDTO in the checkInOutData list, filled from userID
            // and sellerID as written below.
            CheckInOutClass checkInOut = new CheckInOutClass();
            checkInOut.checkInOutData = new List<CheckInOutSendDTO>();
            checkInOut.checkInOutData.Add(new CheckInOutSendDTO { posUserId = userID, employeeId = sellerID });

            // Any DateTime values in the payload serialize as yyyy-MM-dd HH:mm:ss in invariant
            // culture, the same format the GET helpers use for fromDate. Formatting.None keeps the
            // body on one line.
            var json = JsonConvert.SerializeObject(checkInOut, Formatting.None,
                        new IsoDateTimeConverter
                        {
                            DateTimeFormat = "yyyy-MM-dd HH:mm:ss",
                            Culture = System.Globalization.CultureInfo.InvariantCulture
                        }
            );
            // ContentLength must be the UTF-8 byte count, not json.Length, because non-ASCII
            // characters take more than one byte.
            byte[] bytes = System.Text.Encoding.UTF8.GetBytes(json);

            try
            {
                myReq.ContentType = "application/json";
                myReq.ContentLength = bytes.Length;
                // The header value is the prefix, one space, then the trimmed token, so prefix
                // Bearer and token " abc " give "Bearer abc". A null _accessToken throws here, and
                // because that is not a WebException it leaves this method uncaught.
                myReq.Headers.Add(_headerName, _headerValuePrefix + " " + _accessToken.Trim());
                var stream = myReq.GetRequestStream();
                stream.Write(bytes, 0, bytes.Length);

                // GetResponse throws WebException for error status codes, so this path only
                // deserializes success bodies.
                var response = (HttpWebResponse)myReq.GetResponse();
                using (var sr = new StreamReader(response.GetResponseStream()))
                {
                    var result = sr.ReadToEnd();
                    res = JsonConvert.DeserializeObject<ApiResponse>(result);
                }

                return res;
            }
            catch (System.Net.WebException wex)
            {
                // wex.Response is null for failures with no HTTP reply, such as name resolution or
                // connection errors. In that case res stays null and is replaced by an empty
                // ApiResponse below.
                using (var response = wex.Response)
                {
                    HttpWebResponse httpResponse = (HttpWebResponse)response;
                    if (httpResponse != null)
                    {
                        // A 401 body is not parsed; it becomes an ApiResponse flagged
                        // isUnauthorized, so callers can react without reading status or message.
                        if (httpResponse.StatusCode == HttpStatusCode.Unauthorized)
                        {
                            res = new ApiResponse { isUnauthorized = true };
                        }
                        else
                        {
                            // Other error statuses still carry a JSON body, which is deserialized
                            // so the server's code and message reach the caller.
                            using (var sr = new StreamReader(httpResponse.GetResponseStream()))
                            {
                                var result = sr.ReadToEnd();
                                res = JsonConvert.DeserializeObject<ApiResponse>(result);
                            }
                        }
                    }
                }

                // Replacing null here means the catch path never returns null.
                if (res == null)
                    res = new ApiResponse();

                // Only responses that report failure and are not a 401 are logged, so an expired
                // token does not add an error entry.
                if (!res.status && !res.isUnauthorized)
                    AppLog.Error("TelreVoClass", "StartSendCheckOutStatus", wex.ToString(), "");

                return res;
            }
        }

        /// <summary>
        /// Receive CheckIn / CheckOut status from servers
        /// </summary>
        public MethodResponse ReceiveCheckOutStatus(int userID, string _accessToken, string _mainUrl, string _headerName, string _headerValuePrefix, bool _isFullSync = false)
        {
            // The method returns Status false on a null result or a server-reported failure, and
            // IsUnauthorized on a 401. Otherwise Status is true. Any exception the helper lets
            // through other than WebException is logged and reported as Status false.
            MethodResponse res = new MethodResponse();

            bool isExceptionOccured = false;
            try
            {
                CheckInOutClass checkInOut = StartReceiveCheckOutStatus(userID, _accessToken, _mainUrl, _headerName, _headerValuePrefix);

                {
                    // CheckInOutReceivedList is overwritten before any check, so it always
                    // reflects the latest completed call and becomes null when the helper returns
                    // null. If the helper throws, the earlier list is kept.
                    CheckInOutReceivedList = checkInOut?.check_in_out_info;

                    // The helper replaces null on its error path. A success body that deserializes
                    // to null, such as an empty body, still reaches this check.
                    if (checkInOut == null)
                    {
                        res.Status = false;
                        return res;
                    }

                    if (checkInOut.isUnauthorized)
                    {
                        res.IsUnauthorized = true;
                        return res;
                    }

                    // On a server-side failure, the code and message are copied so the caller can
                    // show them or act on them.
                    if (!checkInOut.status)
                    {
                        AppLog.Error("TelreVoClass", "ReceiveCheckOutStatus", "Error in getting Check-In/Out details : " + "\t" + "error code - " + checkInOut.code + " || error - " + checkInOut.message, "");

                        res.Status = false;
                        res.Code = checkInOut.code;
                        res.Message = checkInOut.message;

                        return res;
                    }
                    else
                    {
                        res.Status = true;
                        res.Code = checkInOut.code;
                        res.Message = checkInOut.message;
                    }
                }
            }
            catch (Exception ex)
            {
                isExceptionOccured = true;
                AppLog.Error("TelreVoClass", "ReceiveCheckOutStatus", ex.ToString(), "");
            }
            // Only the success branch falls through to this point, because every failure branch
            // above has already returned. This step therefore only separates success from a caught
            // exception.
            if (!isExceptionOccured)
                res.Status = true;
            else
                res.Status = false;

            return res;
        }
        /// <summary>
        /// Receive CheckIn / CheckOut status from servers
        /// </summary>
        private CheckInOutClass StartReceiveCheckOutStatus(int userID, string accessToken, string mainUrl, string headerName, string headerValuePrefix)
        {
            AllowSsl();

            CheckInOutClass checkInOut = null;
            string URI;
            // As with the send call, -1 means no employee filter and gives the bare info endpoint.
            // Any other value appends employeeId after _format=json.
            if (userID == -1)
                URI = "api/v1/checkinout/info";
            else
                URI = "api/v1/checkinout/info?_format=json" + "&employeeId=" + userID;
            var myReq = (HttpWebRequest)WebRequest.Create(mainUrl + URI);
            myReq.Method = "GET";
            try
            {
                // The request is a plain GET. Only the auth header is set, with no body or content
                // type.
                myReq.Headers.Add(headerName, headerValuePrefix + " " + accessToken.Trim());
                var response = (HttpWebResponse)myReq.GetResponse();
                using (var sr = new StreamReader(response.GetResponseStream()))
                {
                    var result = sr.ReadToEnd();
                    checkInOut = JsonConvert.DeserializeObject<CheckInOutClass>(result);
                }

                return checkInOut;
            }
            catch (System.Net.WebException wex)
            {
                using (var response = wex.Response)
                {
                    HttpWebResponse httpResponse = (HttpWebResponse)response;
                    if (httpResponse != null)
                    {
                        if (httpResponse.StatusCode == HttpStatusCode.Unauthorized)
                        {
                            checkInOut = new CheckInOutClass { isUnauthorized = true };
                        }
                        else
                        {
                            using (var sr = new StreamReader(httpResponse.GetResponseStream()))
                            {
                                var result = sr.ReadToEnd();
                                checkInOut = JsonConvert.DeserializeObject<CheckInOutClass>(result);
                            }

                            // Every non-401 HTTP error is logged here. ReceiveCheckOutStatus adds
                            // its own entry when the parsed status is false.
                            AppLog.Error("TelreVoClass", "StartReceiveCheckOutStatus", wex.ToString(), "");
                        }
                    }
                }

                // A failure with no response, or a body that deserializes to null, yields an empty
                // CheckInOutClass rather than null.
                if (checkInOut == null)
                    checkInOut = new CheckInOutClass();

                return checkInOut;
            }
        }
        /// <summary>
        /// Returns the list stored by the most recent ReceiveCheckOutStatus call without contacting
        /// the server.
        /// </summary>
        public IList<TelreVo.DTO.CheckInOutDTO> GetCheckOutList()
        {
            return CheckInOutReceivedList;
        }
        /// <summary>
        /// Get CampaignDiscount
        /// </summary>
        public MethodResponse ReceiveCampaignDiscountList(int _limit, string _accessToken, string _mainUrl, string _headerName, string _headerValuePrefix, bool _isFullSync = false)
        {
            MethodResponse response = new MethodResponse();

            int offset;
            bool isExceptionOccured = false;
            string msg = string.Empty;

            // The flag starts true and is cleared after the first page. startDate therefore keeps
            // the dateTimeBeforeQryExec of the first response only, and later pages do not move it
            // forward.
            bool isStartDateTimeAssigned = true;
            DateTime startDate = CoreHelper.DefaultDateTime;
            try
            {
                var dao = new TelreVo.DAO.CampaignsDAO();

                offset = 0;

                // A full sync passes CoreHelper.DefaultDateTime as fromDate instead of the stored
                // sync time.
                DateTime lastSyncDate = _isFullSync ? CoreHelper.DefaultDateTime : dao.GetCampaignsLastSyncDate();

                // The loop pages through the list with offset and limit until a short or empty
                // page arrives. With _limit 100, a 100-row page is saved and offset becomes 100. A
                // following 40-row page is saved, startDate is stored as the new sync time, and
                // the loop stops. _limit should be positive, because a non-empty page only counts
                // as the last one when it has fewer than _limit rows.
                do
                {
                    CampaignsDTOClass campDTO = StartReceiveCampaignDiscountList(lastSyncDate, offset, _limit, _accessToken, _mainUrl, _headerName, _headerValuePrefix);

                    // Each page is checked for null, 401 and failure before anything is saved. A
                    // failure on a later page returns without updating the sync time, but pages
                    // saved earlier stay saved.
                    if (campDTO == null)
                    {
                        response.Status = false;
                        return response;
                    }

                    if (campDTO.isUnauthorized)
                    {
                        response.IsUnauthorized = true;
                        return response;
                    }

                    if (!campDTO.status)
                    {
                        AppLog.Error("TelreVoClass", "ReceiveCampaignDiscountList", "Error in getting Product unit : " + "\t" + "error code - " + campDTO.code + " || error - " + campDTO.message, "");

                        response.Status = false;
                        response.Code = campDTO.code;
                        response.Message = campDTO.message;

                        return response;
                    }

                    IList<CampaignsDTO> campaignDiscountList = campDTO.campaigns;

                    //if start datetime still not assigned, assign
                    if (isStartDateTimeAssigned)
                    {
                        //start datetime is the time just before calling the service (in case data is added between post done and response received)
                        startDate = campDTO.dateTimeBeforeQryExec;
                        isStartDateTimeAssigned = false;
                    }

                    if (campaignDiscountList != null && campaignDiscountList.Count > 0)
                    {

                        // The DAO's return value is stored as isExceptionOccured. A true result
                        // stops paging, skips the sync-time update and makes the method report
                        // Status false.
                        isExceptionOccured = dao.SaveCampaigns(campaignDiscountList);

                        offset = offset + _limit; //add limit count to offset for next row set
                        // A page shorter than _limit is the last one. The sync time moves to
                        // startDate only if this last save returned false.
                        if (campaignDiscountList.Count < _limit) // end of data
                        {
                            if (!isExceptionOccured)
                            {
                                dao.UpdateSyncDateTime(startDate);
                            }
                            break;
                        }
                        else //need to re-call if limit = count
                        {
                            // A full page means more rows may follow, so the loop runs again
                            // unless this save returned true.
                            if (isExceptionOccured)
                            {
                                break;
                            }
                        }
                    }
                    else
                    {
                        // An empty page still advances the sync time; this happens, for example,
                        // when the previous page had exactly _limit rows. If total_count is 0, the
                        // method returns Status false with IsEmptyDataFound; any other count ends
                        // with Status true.
                        dao.UpdateSyncDateTime(startDate);
                        if (campDTO.total_count == 0)
                        {
                            response.Status = false;
                            response.IsEmptyDataFound = true;
                            return response;
                        }
                        break;
                    }
                }
                while (true);

            }
            catch (Exception ex)
            {
                // Exceptions from the DAO, from deserialization, or from request failures the
                // helper does not handle are reported here as Status false.
                isExceptionOccured = true;
                AppLog.Error("TelreVoClass", "ReceiveCampaignDiscountList", ex.ToString(), "");
            }
            // This point is reached after a break or a caught exception. The result is true only
            // if no save returned true and nothing was thrown.
            if (!isExceptionOccured)
                response.Status = true;
            else
                response.Status = false;
            return response;
        }
        /// <summary>
        /// Receive Campaign Discount Data from Server
        /// </summary>
        private CampaignsDTOClass StartReceiveCampaignDiscountList(DateTime lastSyncDate, int offset, int limit, string accessToken, string mainUrl, string headerName, string headerValuePrefix)
        {
            AllowSsl();
            CampaignsDTOClass campDTO = null;
            // fromDate, offset and limit go into the query string, so offset 200 with limit 100
            // gives &offset=200&limit=100. The date uses invariant culture, so its digits and
            // separators do not depend on the machine's regional settings.
            var URI = "api/v1/campaign/list?_format=json" + "&fromDate=" + (lastSyncDate.ToString("yyyy-MM-dd HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture)).Trim() + "&offset=" + (offset.ToString()).Trim() + "&limit=" + (limit.ToString()).Trim();
            var myReq = (HttpWebRequest)WebRequest.Create(mainUrl + URI);
            myReq.Method = "GET";
            try
            {
                myReq.Headers.Add(headerName, headerValuePrefix + " " + accessToken.Trim());
                var response = (HttpWebResponse)myReq.GetResponse();
                using (var sr = new StreamReader(response.GetResponseStream()))
                {
                    var result = sr.ReadToEnd();
                    campDTO = JsonConvert.DeserializeObject<CampaignsDTOClass>(result);
                }

                return campDTO;
            }
            catch (System.Net.WebException wex)
            {
                using (var response = wex.Response)
                {
                    HttpWebResponse httpResponse = (HttpWebResponse)response;
                    if (httpResponse != null)
                    {
                        if (httpResponse.StatusCode == HttpStatusCode.Unauthorized)
                        {
                            campDTO = new CampaignsDTOClass { isUnauthorized = true };
                        }
                        else
                        {
                            using (var sr = new StreamReader(httpResponse.GetResponseStream()))
                            {
                                var result = sr.ReadToEnd();
                                campDTO = JsonConvert.DeserializeObject<CampaignsDTOClass>(result);
                            }
                            // Non-401 HTTP errors are logged here even when their body parses into
                            // a response.
                            AppLog.Error("TelreVoClass", "StartReceiveCampaignDiscountList", wex.ToString(), "");
                        }
                    }
                }
                if (campDTO == null)
                    campDTO = new CampaignsDTOClass();

                return campDTO;
            }
        }

        /// <summary>
        ///  Receive SA Setting Data from Server
        /// </summary>
        public MethodResponse ReceiveSASettingsList(int _posID, string _accessToken, string _mainUrl, string _headerName, string _headerValuePrefix, bool _isFullSync = false)
        {
            MethodResponse response = new MethodResponse();

            bool isExceptionOccured = false;
            string msg = string.Empty;

            DateTime startDate = CoreHelper.DefaultDateTime;
            try
            {
                var dao = new TelreVo.DAO.SASettingDAO();

                // As with campaigns, a full sync sends CoreHelper.DefaultDateTime instead of the
                // stored time. Settings are fetched in one request with no paging.
                DateTime lastSyncDate = _isFullSync ? CoreHelper.DefaultDateTime : dao.GetSASettingsLastSyncDate();

                SASettingDTOClass supAdmnSettingsDTO = StartReceiveSASettingsList(lastSyncDate, _posID, _accessToken, _mainUrl, _headerName, _headerValuePrefix);

                if (supAdmnSettingsDTO == null)
                {
                    response.Status = false;
                    return response;
                }

                if (supAdmnSettingsDTO.isUnauthorized)
                {
                    response.IsUnauthorized = true;
                    return response;
                }

                if (!supAdmnSettingsDTO.status)
                {
                    AppLog.Error("TelreVoClass", "ReceiveSASettingsList", "Error in SA Settings: " + "\t" + "error code - " + supAdmnSettingsDTO.code + " || error - " + supAdmnSettingsDTO.message, "");

                    response.Status = false;
                    response.Code = supAdmnSettingsDTO.code;
                    response.Message = supAdmnSettingsDTO.message;

                    return response;
                }

                IList<SASettingDTO> supAdmnSettingsList = supAdmnSettingsDTO.superadmin_settings;

                //start datetime is the time just before calling the service (in case data is added between post done and response received)
                startDate = supAdmnSettingsDTO.dateTimeBeforeQryExec;

                // Settings are saved only when the list is non-empty and the server sets
                // updatedStatus. The sync time then moves to the server's pre-query time only if
                // SaveSASettings returned false; a true return gives Status false.
                if (supAdmnSettingsList != null && supAdmnSettingsList.Count > 0 && supAdmnSettingsDTO.updatedStatus)
                {
                    isExceptionOccured = dao.SaveSASettings(supAdmnSettingsList);

                    if (!isExceptionOccured)
                    {
                        dao.UpdateSyncDateTime(startDate);
                    }
                }
                else
                {
                    // When there is nothing to save, or updatedStatus is false, the sync time
                    // still advances. A total_count of 0 also returns Status false with
                    // IsEmptyDataFound; any other count ends with Status true.
                    dao.UpdateSyncDateTime(startDate);
                    if (supAdmnSettingsDTO.total_count == 0)
                    {
                        response.Status = false;
                        response.IsEmptyDataFound = true;
                        return response;
                    }
                }
            }
            catch (Exception ex)
            {
                isExceptionOccured = true;
                AppLog.Error("TelreVoClass", "ReceiveSASettingsList", ex.ToString(), "");
            }

            if (!isExceptionOccured)
            {
                response.Status = true;
            }
            else
            {
                response.Status = false;
            }

            return response;
        }


        /// <summary>
        /// Uses the same request and error handling as the campaign helper, filtered by fromDate
        /// and posId instead of paged.
        /// </summary>
        private SASettingDTOClass StartReceiveSASettingsList(DateTime lastSyncDate, int posId, string accessToken, string mainUrl, string headerName, string headerValuePrefix)
        {
            AllowSsl();
            SASettingDTOClass supAdmnSettingsDTO = null;
            var URI = "api/v1/superadmin/settings/list?_format=json" + "&fromDate=" + lastSyncDate.ToString("yyyy-MM-dd HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture).Trim() + "&posId=" + posId.ToString().Trim();
            var myReq = (HttpWebRequest)WebRequest.Create(mainUrl + URI);
            myReq.Method = "GET";
            try
            {
                myReq.Headers.Add(headerName, headerValuePrefix + " " + accessToken.Trim());
                var response = (HttpWebResponse)myReq.GetResponse();
                using (var sr = new StreamReader(response.GetResponseStream()))
                {
                    var result = sr.ReadToEnd();
                    supAdmnSettingsDTO = JsonConvert.DeserializeObject<SASettingDTOClass>(result);
                }

                return supAdmnSettingsDTO;
            }
            catch (System.Net.WebException wex)
            {
                using (var response = wex.Response)
                {
                    HttpWebResponse httpResponse = (HttpWebResponse)response;
                    if (httpResponse != null)
                    {
                        if (httpResponse.StatusCode == HttpStatusCode.Unauthorized)
                        {
                            supAdmnSettingsDTO = new SASettingDTOClass { isUnauthorized = true };
                        }
                        else
                        {
                            using (var sr = new StreamReader(httpResponse.GetResponseStream()))
                            {
                                var result = sr.ReadToEnd();
                                supAdmnSettingsDTO = JsonConvert.DeserializeObject<SASettingDTOClass>(result);
                            }

                            AppLog.Error("TelreVoClass", "StartReceiveSASettingsList", wex.ToString(), "");
                        }
                    }
                }

                if (supAdmnSettingsDTO == null)
                    supAdmnSettingsDTO = new SASettingDTOClass();

                return supAdmnSettingsDTO;
            }
        }

        /// <summary>
        ///  Send Client Sync failure error log Data to Server
        /// </summary>
        public Dictionary<DateTime, MethodResponse> SendClientAppLogFile(int _posID, DateTime _sendTime, PosClientDetailVM _posClientDetail, string _accessToken, string _mainUrl, string _headerName, string _headerValuePrefix, bool _isFullSync = false)
        {
            // Uploads one log file per calendar day, from the stored last sync date up to
            // _sendTime. Returns each upload's response keyed by the date it was sent for.
            MethodResponse response = new MethodResponse();

            bool isExceptionOccured = false;
            string msg = string.Empty;

            DateTime startDate = CoreHelper.DefaultDateTime;
            Dictionary<DateTime, MethodResponse> dictionaryMethodResp = new Dictionary<DateTime, MethodResponse>();

            MethodResponse appLogResponse = null;
            try
            {
                var dao = new TelreVo.DAO.AppLogDAO();

                DateTime lastSyncDate = dao.GetAppLogLastSyncDate(); // this value will be used to fetch the list available from the last sync date

                // Counts whole calendar days and ignores time of day. A last sync at 18:00 on one
                // day and a send time two days later at 09:00 give 2, so the loop visits three
                // dates. A last sync after _sendTime gives a negative count and no iterations.
                var totalNoOfDays = (_sendTime.Date - lastSyncDate.Date).TotalDays;
                // tempDate keeps the time of day of lastSyncDate as it advances. Only its date
                // part goes into file names, but the full value becomes the dictionary key.
                DateTime tempDate = lastSyncDate;

                // The counter is shared by the retry loop for one day and reset only after that
                // day's response is recorded.
                int retryAttemptCount = 0;
                for (int i = 0; i <= totalNoOfDays; i++)
                {
                    bool isSkipped = false;
                    do
                    {
                        // Log files sit under ApplicationPath\AppLog and are named per day as
                        // AppLog_yyyyMMdd.log. StartSendClientAppLogFile rebuilds the same path.
                        var fileName = Path.Combine(ApplicationVariables.ApplicationPath, @"AppLog\", "AppLog_" + tempDate.ToString("yyyyMMdd", System.Globalization.CultureInfo.InvariantCulture) + ".log");
                        // A day is skipped, and tempDate moves on, when its file is absent or was
                        // last written no later than the previous sync.
                        if (!File.Exists(fileName) || File.GetLastWriteTime(fileName) <= lastSyncDate)
                        {
                            isSkipped = true;
                            tempDate = tempDate.AddDays(1);
                            break;
                        }

                        appLogResponse = StartSendClientAppLogFile(_posID, tempDate, _posClientDetail, _accessToken, _mainUrl, _headerName, _headerValuePrefix);
                        // A null result or a 401 is retried up to two more times, giving each day
                        // at most three attempts. After the third attempt, an unauthorized
                        // response is kept as that day's result.
                        if (appLogResponse == null && retryAttemptCount < 2) //atempt thrice
                        {
                            response.Status = false;
                            retryAttemptCount++;
                            continue;
                        }
                        else if (appLogResponse.IsUnauthorized && retryAttemptCount < 2) //atempt thrice
                        {
                            response.IsUnauthorized = true;
                            retryAttemptCount++;
                            continue;
                        }
                        else
                            break;
                    } while (true);

                    // Only days that were attempted and produced a response are added. Keys stay
                    // unique because tempDate advances by one day after every added or skipped
                    // day.
                    if (!isSkipped && appLogResponse != null)
                    {
                        dictionaryMethodResp.Add(tempDate, appLogResponse);
                        tempDate = tempDate.AddDays(1);
                        retryAttemptCount = 0;
                    }
                }

                // The stored sync time moves to _sendTime if at least one day's response has
                // Status true, even when other days did not.
                int successfullyUpdated = dictionaryMethodResp.Where(m => m.Value.Status == true).Count();
                if (successfullyUpdated > 0)
                    dao.UpdateSyncDateTime(_sendTime);

                return dictionaryMethodResp;

            }
            catch (Exception ex)
            {
                // Any exception ends the whole loop, including one raised while writing a day's
                // request. The days handled so far are still returned.
                AppLog.Error("TelreVoClass", "SendClientAppLog", ex.ToString(), "");
                response.Status = false;
                return dictionaryMethodResp;
            }
        }
        /// <summary>
        /// Reads one day's log file and wraps it in a JSON object with the POS id, date, file name
        /// and PC details, then POSTs it to the error-log endpoint. A missing file returns Status
        /// true without sending anything.
        /// </summary>
        private MethodResponse StartSendClientAppLogFile(int _posID, DateTime _sendTime, PosClientDetailVM _posClientDetail, string accessToken, string mainUrl, string headerName, string headerValuePrefix)
        {
            AllowSsl();

            MethodResponse appLogResponse = null;

            var URI = "api/v1/pos/save/errorlog";
            var myReq = (HttpWebRequest)WebRequest.Create(mainUrl + URI);
            
            myReq.ContentType = "application/json";            
            myReq.KeepAlive = true; 

            // Headers, content type and method are all set before GetRequestStream is called,
            // because HttpWebRequest does not accept header changes after that.
            myReq.Headers.Add(headerName, headerValuePrefix + " " + accessToken.Trim());
            myReq.Method = "POST";

            string base64LogContent = string.Empty;
            var fileName = Path.Combine(ApplicationVariables.ApplicationPath, @"AppLog\", "AppLog_" + _sendTime.ToString("yyyyMMdd", System.Globalization.CultureInfo.InvariantCulture) + ".log");
            if (File.Exists(fileName))
            {
                DateTime startDate = CoreHelper.DefaultDateTime;

                var dao = new TelreVo.DAO.AppLogDAO();
                // The formatted file size is stored on the detail object before GetPCDetail is
                // called, so the PC detail it returns is read after the size is in place.
                dao._posClientDetail = _posClientDetail;
                
                // Divides by 1024 until the value is below 1024 or the unit reaches TB. 1,572,864
                // bytes become 1536 KB and then 1.5 MB, formatted as "AppLog Size : 1.5 MB" with
                // at most two decimals; a 500-byte file stays "500 B".
                string[] sizes = { "B", "KB", "MB", "GB", "TB" };
                double len = new FileInfo(fileName).Length;
                int order = 0;
                while (len >= 1024 && order < sizes.Length - 1)
                {
                    order++;
                    len = len / 1024;
                }
                string appLogFileSize = String.Format("AppLog Size : {0:0.##} {1}", len, sizes[order]);
                dao._posClientDetail.AppLogSize = appLogFileSize;
                var posMetaInfo = dao.GetPCDetail();

                // When AppLog.WriteLock is already set, or reading throws, counter grows and the
                // loop retries immediately. After the 101st such attempt the loop ends with
                // base64LogContent still empty, and that empty string is sent.
                int counter = 0;
                do
                {
                    try
                    {
                        if (!AppLog.WriteLock)
                        {
                            // The flag is set inside the lock on AppLog.locker while the file is
                            // copied and cleared afterwards. The catch also clears it, so a failed
                            // read does not leave it set.
                            lock (AppLog.locker)
                            {
                                AppLog.WriteLock = true;

                                // The whole file is copied into memory and Base64-encoded, so the
                                // request body is about four thirds of the file size plus the
                                // surrounding JSON.
                                Stream source = File.OpenRead(fileName);
                                using (MemoryStream memoryStream = new MemoryStream())
                                {
                                    using (source)
                                    {
                                        source.CopyTo(memoryStream);
                                    }
                                    base64LogContent = Convert.ToBase64String(memoryStream.ToArray());
                                }

                                AppLog.WriteLock = false;
                            }
                        }
                        else
                        {
                            counter++;
                            if (counter < 101)
                                continue;
                        }
                    }
                    catch (Exception ex)
                    {
                        AppLog.WriteLock = false;
                        counter++;
                        if (counter < 101)
                            continue;
                    }
                    break;
                } while (true);

                // The body is built property by property with JsonTextWriter. Indented formatting
                // only adds whitespace.
                StringWriter stringWriter = new StringWriter(new StringBuilder());
                try
                {
                    using (JsonWriter jsonWriter = new JsonTextWriter(stringWriter))
                    {
                        FileInfo fileInfo = new FileInfo(fileName);

                        jsonWriter.Formatting = Formatting.Indented;
                        jsonWriter.WriteStartObject();
                        jsonWriter.WritePropertyName("posId");
                        jsonWriter.WriteValue(_posID);
                        jsonWriter.WritePropertyName("logDate");
                        // logDate comes from _sendTime, which SendClientAppLogFile passes as the
                        // day being sent.
                        jsonWriter.WriteValue(_sendTime);
                        jsonWriter.WritePropertyName("fileName");
                        // Removes the extension from the file name, so AppLog_yyyyMMdd.log becomes
                        // AppLog_yyyyMMdd.
                        jsonWriter.WriteValue(fileInfo.Name.Replace(fileInfo.Extension, ""));
                        jsonWriter.WritePropertyName("posMetaDetails");
                        jsonWriter.WriteValue(posMetaInfo);
                        jsonWriter.WritePropertyName("posErrorLogData");
                        jsonWriter.WriteValue(base64LogContent);
                        jsonWriter.WriteEndObject();
                    }
                }
                catch (System.OutOfMemoryException exc)
                {
                    // If building the body fails, the error is logged and Status true is returned.
                    // SendClientAppLogFile then counts that day as sent, and nothing is posted.
                    AppLog.Error("TelreVoClass", "StartSendClientAppLogFile() - System.OutOfMemoryException ", exc.ToString(), "");
                    return new MethodResponse { Status = true };
                }
                catch (Exception ex)
                {
                    AppLog.Error("TelreVoClass", "StartSendClientAppLogFile()", ex.ToString(), "");
                    return new MethodResponse { Status = true };
                }

                var data = stringWriter.ToString();

                // The writer is disposed before GetResponse, so the body is flushed and the stream
                // closed first. Errors while opening or writing the stream are outside any try
                // here and reach SendClientAppLogFile's catch.
                using (var stream = myReq.GetRequestStream())
                using (var writer = new StreamWriter(stream))
                {
                    writer.Write(data);
                }

                try
                {
                    // Response handling matches the other helpers: a 401 becomes IsUnauthorized,
                    // other HTTP errors are parsed from their body, and a failure with no response
                    // becomes an empty MethodResponse.
                    var response = (HttpWebResponse)myReq.GetResponse();
                    using (var sr = new StreamReader(response.GetResponseStream()))
                    {
                        var result = sr.ReadToEnd();
                        appLogResponse = JsonConvert.DeserializeObject<MethodResponse>(result);
                    }

                    return appLogResponse;
                }
                catch (System.Net.WebException wex)
                {
                    using (var response = wex.Response)
                    {
                        HttpWebResponse httpResponse = (HttpWebResponse)response;
                        if (httpResponse != null)
                        {
                            if (httpResponse.StatusCode == HttpStatusCode.Unauthorized)
                            {
                                appLogResponse = new MethodResponse { IsUnauthorized = true };
                            }
                            else
                            {
                                using (var sr = new StreamReader(httpResponse.GetResponseStream()))
                                {
                                    var result = sr.ReadToEnd();
                                    appLogResponse = JsonConvert.DeserializeObject<MethodResponse>(result);
                                }
                            }
                        }
                    }

                    if (appLogResponse == null)
                        appLogResponse = new MethodResponse();

                    // The log entry is skipped for 401s and for error bodies that still report
                    // success.
                    if (!appLogResponse.Status && !appLogResponse.IsUnauthorized)
                        AppLog.Error("TelreVoClass", "StartSendClientAppLog", wex.ToString(), "");

                    return appLogResponse;
                }

            }
            else
                return new MethodResponse { Status = true };

        }

        /// <summary>
        /// Sends the DAO's app-log records for _sendTime through StartSendClientAppLog. On success,
        /// stores _sendTime as the new app-log sync time.
        /// </summary>
        public MethodResponse SendClientAppLog(int _posID, DateTime _sendTime, PosClientDetailVM _posClientDetail, string _accessToken, string _mainUrl, string _headerName, string _headerValuePrefix, bool _isFullSync = false)
        {
            MethodResponse response = new MethodResponse();

            bool isExceptionOccured = false;
            string msg = string.Empty;

            DateTime startDate = CoreHelper.DefaultDateTime;
            try
            {
                var dao = new TelreVo.DAO.AppLogDAO();
                dao._posClientDetail = _posClientDetail;
                
                DateTime lastSyncDate = _isFullSync ? CoreHelper.DefaultDateTime : dao.GetAppLogLastSyncDate();

                AppLogDTOClass appLogDTOClass = dao.GetAppLogDTO(_sendTime);
                // posId on the DTO is set from _posID before anything is sent.
                appLogDTOClass.posId = _posID;
                ApiResponse appLogResponse;
                // The records are sent only when the first one has non-blank logDetails. Otherwise
                // a local success response is used, so the method returns Status true and still
                // advances the sync time without contacting the server.
                if (appLogDTOClass.pos_app_log != null && appLogDTOClass.pos_app_log.Count > 0 && !string.IsNullOrWhiteSpace( appLogDTOClass.pos_app_log[0].logDetails))
                    appLogResponse = StartSendClientAppLog(_posID, appLogDTOClass, _accessToken, _mainUrl, _headerName, _headerValuePrefix);
                else
                    appLogResponse = new ApiResponse() { status = true };

                // The checks follow the same order as the other sync methods: null, then 401, then
                // a failed status whose code and message are passed on.
                if (appLogResponse == null)
                {
                    response.Status = false;
                    return response;
                }

                if (appLogResponse.isUnauthorized)
                {
                    response.IsUnauthorized = true;
                    return response;
                }

                if (!appLogResponse.status)
                {
                    AppLog.Error("TelreVoClass", "SendClientAppLog", "Error in AppLog: " + "\t" + "error code - " + appLogResponse.code + " || error - " + appLogResponse.message, "");

                    response.Status = false;
                    response.Code = appLogResponse.code;
                    response.Message = appLogResponse.message;

                    return response;
                }

                //start datetime is the time just before calling the service (in case data is added between post done and response received)
                startDate = appLogResponse.dateTimeBeforeQryExec;

                // The sync time becomes _sendTime, not the dateTimeBeforeQryExec value read just
                // above.
                if (appLogResponse.status)
                {
                    dao.UpdateSyncDateTime(_sendTime);
                }
            }
            catch (Exception ex)
            {
                // A null DTO from GetAppLogDTO, or any other exception, is logged here and
                // reported as Status false.
                isExceptionOccured = true;
                AppLog.Error("TelreVoClass", "SendClientAppLog", ex.ToString(), "");
            }

            if (!isExceptionOccured)
                response.Status = true;
            else
            {
                response.Status = false;
            }

            return response;
        }

    }
}
