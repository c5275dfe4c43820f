/*
 * Pulls data sets from a remote REST service into the local database, then pushes pending local
 * records back. SynchroniseClientData loads configuration and fetches one access token. It then
 * runs each receive job and each send job in a fixed order, logging failed jobs and carrying on.
 * Each receiver reads a last-sync date from its DAO, or uses the default date on a full sync, and
 * has a Start helper issue one authenticated GET whose JSON reply is deserialized. The list
 * receivers page with offset and limit until a short or empty page, saving each page and storing
 * the server's pre-query time once every page has saved. The Start helpers turn HTTP 401 into a
 * flagged result and other HTTP errors into the deserialized error body, so callers check status
 * fields rather than catch web errors.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using TelreVo.Common;
using TelreVo.DAO;
using TelreVo.DTO;
using Newtonsoft.Json;
using System.Linq;

namespace TelreVo
{
    public partial class TelreVoClass
    {
        #region Private Variables
        /// <summary>
        /// Base address constant; every Start helper below takes its own mainUrl parameter, which
        /// hides this field inside those methods, so requests go to whatever base URL the caller
        /// passes in.
        /// </summary>
        private const String mainUrl = "http://ws.sync-service.example:8054/";
        #endregion

        #region Private Methods

        #region Synchronise Client Data

        /// <summary>
        /// Runs one synchronisation pass: every receive job and then every send job, all with the
        /// same token and configuration values read once at the start. Nothing is returned, so
        /// callers learn about failed jobs only through the log written by the local Log helper.
        /// </summary>
        public void SynchroniseClientData()
        {
            // Init runs before the reads on the next lines, which take their values from
            // ApplicationVariables as they stand after this call.
            ApplicationVariables.Init();
            string url = ApplicationVariables.ApiUrl, header = ApplicationVariables.ApiHeaderName, prefix = ApplicationVariables.ApiHeaderValuePrefix;
            // limit is the page size handed to the paging receivers and to several send jobs;
            // posId selects data for this point of sale; max and hours are passed only to the send
            // jobs.
            int posId = ApplicationVariables.PosId, limit = ApplicationVariables.Limit, max = ApplicationVariables.MaxAttempt, hours = ApplicationVariables.AttemptDurationInHours;

            // One token is fetched for the whole run and reused by every job below; a job that
            // comes back with IsUnauthorized does not cause a new token to be requested within
            // this run.
            string token = ReceiveAccessToken(ApplicationVariables.ApiUsername, ApplicationVariables.ApiPassword, url);
            // An empty result or the literal text Unauthorized ends the run before any receive or
            // send job starts, so no job ever runs without a token.
            if (String.IsNullOrEmpty(token) || token == "Unauthorized")
            {
                AppLog.Error("TelreVoClass", "SynchroniseClientData", "Access token not received: " + token, "");
                return;
            }

            // Local helper shared by every job call. It writes a log line only for real failures:
            // a job with Status true writes nothing, and a job with Status false but
            // IsEmptyDataFound set (the server had no data) also stays silent.
            void Log(string job, MethodResponse response)
            {
                // Example: a response with Status false, IsUnauthorized true and no empty-data
                // flag logs 'Sync failed (unauthorized): error code - ... || error - ...' under
                // the job name passed in, with the response's Code and Message filling the gaps.
                if (!response.Status && !response.IsEmptyDataFound)
                    AppLog.Error("TelreVoClass", job, "Sync failed" + (response.IsUnauthorized ? " (unauthorized)" : "") + ": error code - " + response.Code + " || error - " + response.Message, "");
            }

            // receive, in the order their data depend on each other
            Log("ReceiveClientInfo", ReceiveClientInfo(token, url, header, prefix));
            Log("ReceiveDepartmentInfo", ReceiveDepartmentInfo(token, url, header, prefix));
            Log("ReceiveDepartmentsList", ReceiveDepartmentsList(limit, token, url, header, prefix));
            Log("ReceivePosList", ReceivePosList(limit, token, url, header, prefix));
            Log("ReceivePosModulesList", ReceivePosModulesList(limit, token, url, header, prefix));
            // The settings job is keyed by posId instead of a page size, unlike the list jobs
            // around it.
            Log("ReceiveSASettingsList", ReceiveSASettingsList(posId, token, url, header, prefix));
            Log("ReceivePaymentTypesList", ReceivePaymentTypesList(limit, token, url, header, prefix));
            Log("ReceiveSupportContactDetailsList", ReceiveSupportContactDetailsList(limit, token, url, header, prefix));
            Log("ReceiveZipCodeList", ReceiveZipCodeList(limit, token, url, header, prefix));
            Log("ReceiveCustomersList", ReceiveCustomersList(limit, token, url, header, prefix));
            Log("ReceivePermissionsList", ReceivePermissionsList(limit, token, url, header, prefix));
            Log("ReceiveUserGroupsList", ReceiveUserGroupsList(limit, token, url, header, prefix));
            // This is the only call here that passes _isFullSync: true; the other receivers run
            // with their default value.
            Log("ReceiveUserGroupPermissionsList", ReceiveUserGroupPermissionsList(limit, token, url, header, prefix, _isFullSync: true));
            Log("ReceiveUsersList", ReceiveUsersList(limit, token, url, header, prefix));
            Log("ReceiveCategoriesList", ReceiveCategoriesList(limit, token, url, header, prefix));
            Log("ReceiveVariantGroupsList", ReceiveVariantGroupsList(limit, token, url, header, prefix));
            Log("ReceiveVariantGroupValuesList", ReceiveVariantGroupValuesList(limit, token, url, header, prefix));
            Log("ReceiveVatRateList", ReceiveVatRateList(limit, token, url, header, prefix));
            Log("ReceiveSuppliersList", ReceiveSuppliersList(limit, token, url, header, prefix));
            Log("ReceiveSupplierContactPersonsList", ReceiveSupplierContactPersonsList(limit, token, url, header, prefix));
            Log("ReceiveBrandsList", ReceiveBrandsList(limit, token, url, header, prefix));
            Log("ReceiveProductUnitList", ReceiveProductUnitList(limit, token, url, header, prefix));
            // Products take posId as an extra trailing argument after the usual page size, token,
            // URL and header values.
            Log("ReceiveProductsList", ReceiveProductsList(limit, token, url, header, prefix, posId));
            Log("ReceiveAllProductStockList", ReceiveAllProductStockList(limit, token, url, header, prefix));
            Log("ReceiveCampaignDiscountList", ReceiveCampaignDiscountList(limit, token, url, header, prefix));
            // The tile group, room, folder, tile, tile product and table receivers all pass the
            // same two trailing boolean arguments, false then true.
            Log("ReceiveTileGroupList", ReceiveTileGroupList(limit, token, url, header, prefix, false, true));
            Log("ReceiveRoomList", ReceiveRoomList(limit, token, url, header, prefix, false, true));
            Log("ReceiveFoldersList", ReceiveFoldersList(limit, token, url, header, prefix, false, true));
            Log("ReceiveTilesList", ReceiveTilesList(limit, token, url, header, prefix, false, true));
            Log("ReceiveTileProductsList", ReceiveTileProductsList(limit, token, url, header, prefix, false, true));
            Log("ReceiveTablesList", ReceiveTablesList(limit, token, url, header, prefix, false, true));
            // Parked orders are the last data set received, keyed by both posId and the page size.
            Log("ReceiveParkedOrdersList", ReceiveParkedOrdersList(posId, limit, token, url, header, prefix));

            // send the pending local records
            Log("SendCustomer", SendCustomer(limit, max, hours, token, url, header, prefix));
            // Send jobs start only after every receive call above has returned, whatever their
            // results; max and hours are passed to each send job.
            Log("SendOrder", SendOrder(posId, limit, max, hours, token, url, header, prefix));
            Log("SendReceiptCopyCount", SendReceiptCopyCount(posId, max, hours, token, url, header, prefix));
            Log("SendParkedOrder", SendParkedOrder(posId, limit, max, hours, token, url, header, prefix));
            Log("SendWaste", SendWaste(limit, max, hours, token, url, header, prefix));
            Log("SendLoginHistory", SendLoginHistory(posId, max, hours, token, url, header, prefix));
            Log("SendPosSettings", SendPosSettings(posId, max, hours, token, url, header, prefix));
            Log("SendCashSettlement", SendCashSettlement(posId, limit, max, hours, token, url, header, prefix));
            // This send returns a sequence of date-keyed results rather than one response; each
            // entry is logged on its own, with its day formatted as yyyy-MM-dd appended to the job
            // name so failures can be told apart by day.
            foreach (var dayResponse in SendClientAppLogFile(posId, DateTime.Now, new PosClientDetailVM(), token, url, header, prefix))
                Log("SendClientAppLogFile " + dayResponse.Key.ToString("yyyy-MM-dd"), dayResponse.Value);
            // DateTime.Now is read again for this call, so it and the log file send above may see
            // slightly different times.
            Log("SendClientAppLog", SendClientAppLog(posId, DateTime.Now, new PosClientDetailVM(), token, url, header, prefix));
        }

        #endregion

        #region Receive Client Info

        /// <summary>
        /// Fetches the single client record changed since the stored sync date, or since the
        /// default date when _isFullSync is true, and saves it. There is no paging because the
        /// reply carries one object. Status true means the save reported no error; Status false
        /// with IsEmptyDataFound means the server sent no record.
        /// </summary>
        public MethodResponse ReceiveClientInfo(string _accessToken, string _mainUrl, string _headerName, string _headerValuePrefix, Boolean _isFullSync = false)
        {
            MethodResponse response = new MethodResponse();

            Int32 offset;
            Boolean isError = false;
            String errorMessage = String.Empty;

            try
            {
                ClientDetailDAO dao = new ClientDetailDAO();

                offset = 0;

                DateTime lastSyncDate;
                // A full sync ignores the DAO's stored date, so the server is asked for the record
                // from the helper's default date instead.
                if (_isFullSync)
                    lastSyncDate = CoreHelper.DefaultDateTime;
                else
                    lastSyncDate = dao.GetClientInfoLastSyncDate();

                // The helper maps HTTP errors into a result object, so exceptions reaching the
                // catch below come from elsewhere, such as an unparsable error body, a null token
                // or the DAO.
                ClientDetailClass mainResponse = StartReceiveClientInfo(lastSyncDate, _accessToken, _mainUrl, _headerName, _headerValuePrefix);

                // Null arrives only when a successful reply body deserializes to null, such as an
                // empty body; the helper's error path always returns an instance.
                if (mainResponse == null)
                {
                    response.Status = false;
                    return response;
                }
                else if (mainResponse.isUnauthorized)
                {
                    // Only the flag marks this case; Status is left as the new MethodResponse set
                    // it.
                    response.IsUnauthorized = true;
                    return response;
                }
                else if (!mainResponse.status)
                {
                    // A non-401 HTTP error also arrives here, because the helper deserializes the
                    // error body into the same type, so its status, code and message are read like
                    // those of a normal reply and copied into the response.
                    AppLog.Error(CoreHelper.ExceptionAtClass, CoreHelper.ExceptionAtMethodReceiveClientInfo, "Error in getting Client details : " +
                                  "\terror code - " + mainResponse.code + " || error - " + mainResponse.message, "");

                    response.Status = false;
                    response.Code = mainResponse.code;
                    response.Message = mainResponse.message;
                    return response;
                }
                else
                {
                    ClientDetailDTO entity = mainResponse.client_info;

                    if (entity != null)
                    {
                        // The server's updatedStatus is passed through; it is only ever set to
                        // true here, never cleared.
                        if (entity.updatedStatus)
                            response.updatedStatus = true;

                        // The DAO's return value is an error flag: true means the save failed. It
                        // decides whether the sync time is stored below and whether the final
                        // Status is false.
                        isError = dao.SaveClientInfo(entity);

                        offset = offset + _limit;

                        if (!isError)
                        {
                            // The local clock is stored as the new sync point; after a failed save
                            // the old sync date stays, so the record is asked for again on the
                            // next run.
                            dao.UpdateSyncDateTime(DateTime.Now);
                        }
                    }
                    else
                    {
                        // With no record the sync time still moves to now, and the result is
                        // flagged as empty so SynchroniseClientData does not log it as a failure.
                        dao.UpdateSyncDateTime(DateTime.Now);

                        response.Status = false;
                        response.IsEmptyDataFound = true;
                        return response;
                    }
                }
            }
            catch (Exception exception)
            {
                isError = true;

                // Any exception, including JSON or database errors, is logged with its full text
                // and turned into Status false instead of propagating to SynchroniseClientData.
                AppLog.Error(CoreHelper.ExceptionAtClass, CoreHelper.ExceptionAtMethodReceiveClientInfo, exception.ToString(), "");
            }

            // Reached after a saved record or an exception; a save error or an exception gives
            // Status false, otherwise Status true.
            if (!isError)
                response.Status = true;
            else
                response.Status = false;

            return response;
        }

        /// <summary>
        /// Sends one GET for the client record with fromDate as a query parameter and the auth
        /// header, and returns the parsed reply. HTTP 401 yields an instance with only
        /// isUnauthorized set; any other HTTP error with a response yields the parsed error body;
        /// an error with no response yields an empty instance.
        /// </summary>
        private ClientDetailClass StartReceiveClientInfo(DateTime lastSyncDate, string accessToken, String mainUrl, String headerName, String headerValuePrefix)
        {
            AllowSsl();

            // The invariant culture keeps the 24-hour pattern and its separators the same whatever
            // the machine's regional settings are.
            String url = "api/v1/client/info?_format=json&fromDate=" +
                         lastSyncDate.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture).Trim();

            // Create sits outside the try, so a malformed base URL throws before the WebException
            // handling and ends up in the caller's general catch.
            HttpWebRequest webRequest = (HttpWebRequest)WebRequest.Create(mainUrl + url);

            webRequest.Method = "GET";

            ClientDetailClass myDeserializedClass = null;

            try
            {
                // The header value is the prefix, one space and the trimmed token; for example,
                // prefix Bearer and token ' abc ' give 'Bearer abc'. A null token throws a
                // NullReferenceException here, which the WebException catch does not handle.
                webRequest.Headers.Add(headerName, headerValuePrefix + " " + accessToken.Trim());

                // GetResponse throws WebException for non-success status codes, which is why error
                // replies are read in the catch block rather than here.
                HttpWebResponse webResponse = (HttpWebResponse)webRequest.GetResponse();
                using (StreamReader responseStream = new StreamReader(webResponse.GetResponseStream()))
                {
                    String responseString = responseStream.ReadToEnd();
                    // An empty or literal null body deserializes to null; the caller checks for
                    // that and returns Status false.
                    myDeserializedClass = JsonConvert.DeserializeObject<ClientDetailClass>(responseString);
                }

                return myDeserializedClass;
            }
            catch (WebException webException)
            {
                // Response is null when no HTTP reply arrived at all, for example on a timeout or
                // a failed name lookup; the using disposes the error response once its body has
                // been read.
                using (WebResponse errorResponse = webException.Response)
                {
                    HttpWebResponse httpResponse = (HttpWebResponse)errorResponse;

                    if (httpResponse != null)
                    {
                        // The 401 body is not parsed: only the flag is set, so callers can tell a
                        // rejected token apart from other errors.
                        if (httpResponse.StatusCode == HttpStatusCode.Unauthorized)
                        {
                            myDeserializedClass = new ClientDetailClass()
                            {
                                isUnauthorized = true
                            };
                        }
                        else
                        {
                            // For any other status code the body is deserialized into the same
                            // type, so the service's status, code and message reach the caller; a
                            // body that is not valid JSON throws from here into the caller's
                            // catch.
                            using (StreamReader errorResponseStream = new StreamReader(httpResponse.GetResponseStream()))
                            {
                                String responseString = errorResponseStream.ReadToEnd();
                                myDeserializedClass = JsonConvert.DeserializeObject<ClientDetailClass>(responseString);
                            }

                            AppLog.Error(CoreHelper.ExceptionAtClass, CoreHelper.ExceptionAtMethodStartReceiveClientInfo, webException.ToString(), "");
                        }
                    }
                }

                // With no HTTP response, or an error body that parsed to null, an empty instance
                // is returned instead, and the caller judges it by its status field like any other
                // reply.
                if (myDeserializedClass == null)
                    myDeserializedClass = new ClientDetailClass();

                return myDeserializedClass;
            }
        }

        #endregion

        #region Receive Department Info

        /// <summary>
        /// Same single-record flow as ReceiveClientInfo, for the department record and using the
        /// department DAO's stored sync date. Unlike the client version, empty data is reported
        /// only when the server's total_count is 0.
        /// </summary>
        public MethodResponse ReceiveDepartmentInfo(string _accessToken, string _mainUrl, string _headerName, string _headerValuePrefix, Boolean _isFullSync = false)
        {
            MethodResponse response = new MethodResponse();

            Int32 offset;
            Boolean isError = false;
            String errorMessage = String.Empty;

            try
            {
                DepartmentDAO dao = new DepartmentDAO();

                offset = 0;

                DateTime lastSyncDate;
                // A full sync asks the server from the default date instead of the department
                // DAO's stored date.
                if (_isFullSync)
                    lastSyncDate = CoreHelper.DefaultDateTime;
                else
                    lastSyncDate = dao.GetDepartmentLastSyncDate();

                // Any HTTP failure comes back as an object from the helper, so the branches below
                // cover null, unauthorized and error replies.
                DepartmentClass mainResponse = StartReceiveDepartmentInfo(lastSyncDate, _accessToken, _mainUrl, _headerName, _headerValuePrefix);

                if (mainResponse == null)
                {
                    response.Status = false;
                    return response;
                }
                else if (mainResponse.isUnauthorized)
                {
                    response.IsUnauthorized = true;
                    return response;
                }
                else if (!mainResponse.status)
                {
                    AppLog.Error(CoreHelper.ExceptionAtClass, CoreHelper.ExceptionAtMethodReceiveDepartmentInfo, "Error in getting Department details : " +
                                  "\terror code - " + mainResponse.code + " || error - " + mainResponse.message, "");

                    response.Status = false;
                    response.Code = mainResponse.code;
                    response.Message = mainResponse.message;
                    return response;
                }
                else
                {
                    // department_info carries the single record; null here means the reply had no
                    // record.
                    DepartmentDTO entity = mainResponse.department_info;

                    if (entity != null)
                    {
                        if (entity.updatedStatus)
                            response.updatedStatus = true;

                        // The save result is an error flag, true on failure, and it alone decides
                        // the final Status unless an exception occurs.
                        isError = dao.SaveDepartmentInfo(entity);

                        offset = offset + _limit;
                    }
                    else
                    {
                        // A missing record with total_count 0 is marked as empty data, so
                        // SynchroniseClientData skips it in its log.
                        if (mainResponse.total_count == 0)
                        {
                            response.Status = false;
                            response.IsEmptyDataFound = true;
                            return response;
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                isError = true;

                // Exceptions from the DAO or from parsing are logged with their full text and end
                // as Status false.
                AppLog.Error(CoreHelper.ExceptionAtClass, CoreHelper.ExceptionAtMethodReceiveDepartmentInfo, exception.ToString(), "");
            }

            if (!isError)
                response.Status = true;
            else
                response.Status = false;

            return response;
        }

        /// <summary>
        /// Builds the department info request and maps errors exactly as the client info helper
        /// does: 401 sets isUnauthorized, other HTTP errors return the parsed error body, and no
        /// response gives an empty instance.
        /// </summary>
        private DepartmentClass StartReceiveDepartmentInfo(DateTime lastSyncDate, string accessToken, String mainUrl, String headerName, String headerValuePrefix)
        {
            AllowSsl();

            // Only fromDate is sent, formatted with the invariant culture; there are no offset or
            // limit parameters because the reply holds one record.
            String url = "api/v1/department/info?_format=json&fromDate=" +
                         lastSyncDate.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture).Trim();

            HttpWebRequest webRequest = (HttpWebRequest)WebRequest.Create(mainUrl + url);

            webRequest.Method = "GET";

            DepartmentClass myDeserializedClass = null;

            try
            {
                // The header value is the prefix, a space and the trimmed token.
                webRequest.Headers.Add(headerName, headerValuePrefix + " " + accessToken.Trim());

                HttpWebResponse webResponse = (HttpWebResponse)webRequest.GetResponse();
                using (StreamReader responseStream = new StreamReader(webResponse.GetResponseStream()))
                {
                    String responseString = responseStream.ReadToEnd();
                    myDeserializedClass = JsonConvert.DeserializeObject<DepartmentClass>(responseString);
                }

                return myDeserializedClass;
            }
            catch (WebException webException)
            {
                using (WebResponse errorResponse = webException.Response)
                {
                    HttpWebResponse httpResponse = (HttpWebResponse)errorResponse;

                    if (httpResponse != null)
                    {
                        // A 401 skips reading the body and returns only the unauthorized flag.
                        if (httpResponse.StatusCode == HttpStatusCode.Unauthorized)
                        {
                            myDeserializedClass = new DepartmentClass()
                            {
                                isUnauthorized = true
                            };
                        }
                        else
                        {
                            // Other error bodies are parsed into the same reply type so their code
                            // and message reach ReceiveDepartmentInfo.
                            using (StreamReader errorResponseStream = new StreamReader(httpResponse.GetResponseStream()))
                            {
                                String responseString = errorResponseStream.ReadToEnd();
                                myDeserializedClass = JsonConvert.DeserializeObject<DepartmentClass>(responseString);
                            }

                            AppLog.Error(CoreHelper.ExceptionAtClass, CoreHelper.ExceptionAtMethodStartReceiveDepartmentInfo, webException.ToString(), "");
                        }
                    }
                }

                if (myDeserializedClass == null)
                    myDeserializedClass = new DepartmentClass();

                return myDeserializedClass;
            }
        }

        #endregion

        #region Receive Pos List

        /// <summary>
        /// Pages through the POS details changed since the stored sync date and saves each page.
        /// The sync time is stored only when paging ends cleanly. Status true means every page
        /// saved; Status false with IsEmptyDataFound means the server reported a total_count of 0.
        /// </summary>
        public MethodResponse ReceivePosList(int _limit, string _accessToken, string _mainUrl, string _headerName, string _headerValuePrefix, Boolean _isFullSync = false)
        {
            MethodResponse response = new MethodResponse();

            Int32 offset;
            Boolean isError = false;
            String errorMessage = String.Empty;

            // Guards the one-time capture of the server's pre-query time, so only the first page's
            // value is kept.
            Boolean isSyncTimeRead = true;
            DateTime lastSyncDate;
            // Starts at the default date so the value is defined before the loop; it is replaced
            // by the first successful reply before any update can use it.
            DateTime currentSyncTime = CoreHelper.DefaultDateTime;

            try
            {
                PosDetailDAO dao = new PosDetailDAO();

                offset = 0;

                if (_isFullSync)
                    lastSyncDate = CoreHelper.DefaultDateTime;
                else
                    lastSyncDate = dao.GetPosDetailLastSyncDate();

                // The loop leaves by break on a short page, an empty page or a failed save, or by
                // return on an error reply; each full page moves offset forward by _limit.
                // Example: _limit 100 and 250 changed rows give requests at offsets 0, 100 and
                // 200; the third page holds 50 rows, fewer than 100, so the sync time is stored
                // and the loop ends.
                while (true)
                {
                    // The same lastSyncDate is sent on every page, so the pages all come from one
                    // filtered result set and only offset changes between requests.
                    PosDetailClass mainResponse = StartReceivePosList(lastSyncDate, offset, _limit, _accessToken, _mainUrl, _headerName, _headerValuePrefix);

                    if (mainResponse == null)
                    {
                        response.Status = false;
                        return response;
                    }
                    else if (mainResponse.isUnauthorized)
                    {
                        response.IsUnauthorized = true;
                        return response;
                    }
                    else if (!mainResponse.status)
                    {
                        // An error reply on any page returns at once; pages already saved stay in
                        // the database, but the sync time is not stored, so the next run starts
                        // again from the old date.
                        AppLog.Error(CoreHelper.ExceptionAtClass, CoreHelper.ExceptionAtMethodReceivePosList, "Error in getting POS details : " +
                                      "\terror code - " + mainResponse.code + " || error - " + mainResponse.message, "");

                        response.Status = false;
                        response.Code = mainResponse.code;
                        response.Message = mainResponse.message;
                        return response;
                    }
                    else
                    {
                        IList<PosDetailDTO> entities = mainResponse.pos_details;

                        if (isSyncTimeRead)
                        {
                            // Storing the server's time from before the first query, rather than
                            // the end time, means rows changed while the pages were being read are
                            // newer than the stored sync point and are fetched on the next run.
                            currentSyncTime = mainResponse.dateTimeBeforeQryExec;
                            isSyncTimeRead = false;
                        }

                        if (entities != null && entities.Count > 0)
                        {
                            // The error flag is overwritten per page, but the loop breaks on the
                            // first failed save, so a true value is never hidden by a later page.
                            isError = dao.SavePosDetails(entities);

                            offset = offset + _limit;

                            // A page shorter than _limit must be the last one; the sync time is
                            // stored only if this final save succeeded.
                            if (entities.Count < _limit)
                            {
                                if (!isError)
                                {
                                    dao.UpdateSyncDateTime(currentSyncTime);
                                }
                                break;
                            }
                            else
                            {
                                // A failed save on a full page stops paging without storing the
                                // sync time, so the next run starts from the old date again and
                                // Status ends false.
                                if (isError)
                                    break;
                            }
                        }
                        else
                        {
                            // An empty page comes either on the first request or right after a
                            // full page: with exactly 200 rows and _limit 100, the third request
                            // at offset 200 is empty. Earlier pages all saved without error to get
                            // here, so the sync time is stored in both cases.
                            dao.UpdateSyncDateTime(currentSyncTime);
                            // A total_count of 0 turns the result into empty data, which the
                            // caller does not log; any other count ends the loop with Status true.
                            if (mainResponse.total_count == 0)
                            {
                                response.Status = false;
                                response.IsEmptyDataFound = true;
                                return response;
                            }
                            break;
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                // An exception keeps any pages saved so far; unless it came from the sync-time
                // update itself, the stored sync date stays as it was, so the next run asks again
                // from the old date.
                isError = true;

                AppLog.Error(CoreHelper.ExceptionAtClass, CoreHelper.ExceptionAtMethodReceivePosList, exception.ToString(), "");
            }

            if (!isError)
                response.Status = true;
            else
                response.Status = false;

            return response;
        }

        /// <summary>
        /// Requests one page of POS details. For example, offset 100 and limit 100 append
        /// '&amp;offset=100&amp;limit=100' after the invariant-culture fromDate. The reply and HTTP
        /// errors are handled as in the single-record helpers.
        /// </summary>
        private PosDetailClass StartReceivePosList(DateTime lastSyncDate, int offset, int limit, string accessToken, String mainUrl, String headerName, String headerValuePrefix)
        {
            AllowSsl();

            String url = "api/v1/pos/list?_format=json&fromDate=" +
                         lastSyncDate.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture).Trim() +
                         "&offset=" + offset.ToString().Trim() + "&limit=" + limit.ToString().Trim();

            HttpWebRequest webRequest = (HttpWebRequest)WebRequest.Create(mainUrl + url);

            webRequest.Method = "GET";

            PosDetailClass myDeserializedClass = null;

            try
            {
                // The header is added inside the try, so a null token throws here and reaches the
                // caller's general catch rather than the WebException handler.
                webRequest.Headers.Add(headerName, headerValuePrefix + " " + accessToken.Trim());

                HttpWebResponse webResponse = (HttpWebResponse)webRequest.GetResponse();
                using (StreamReader responseStream = new StreamReader(webResponse.GetResponseStream()))
                {
                    String responseString = responseStream.ReadToEnd();
                    myDeserializedClass = JsonConvert.DeserializeObject<PosDetailClass>(responseString);
                }

                return myDeserializedClass;
            }
            catch (WebException webException)
            {
                using (WebResponse errorResponse = webException.Response)
                {
                    HttpWebResponse httpResponse = (HttpWebResponse)errorResponse;

                    if (httpResponse != null)
                    {
                        // A 401 produces an instance carrying only the unauthorized flag, which
                        // makes ReceivePosList return at once with IsUnauthorized set.
                        if (httpResponse.StatusCode == HttpStatusCode.Unauthorized)
                        {
                            myDeserializedClass = new PosDetailClass()
                            {
                                isUnauthorized = true
                            };
                        }
                        else
                        {
                            using (StreamReader errorResponseStream = new StreamReader(httpResponse.GetResponseStream()))
                            {
                                String responseString = errorResponseStream.ReadToEnd();
                                myDeserializedClass = JsonConvert.DeserializeObject<PosDetailClass>(responseString);
                            }

                            AppLog.Error(CoreHelper.ExceptionAtClass, CoreHelper.ExceptionAtMethodStartReceivePosList, webException.ToString(), "");
                        }
                    }
                }

                // The error path never hands back null: a failure with no response body becomes an
                // empty instance that the caller judges by its status field.
                if (myDeserializedClass == null)
                    myDeserializedClass = new PosDetailClass();

                return myDeserializedClass;
            }
        }

        #endregion

        #region Receive Payment Types List

        /// <summary>
        /// Pages payment types with the same loop as ReceivePosList; only the DAO, the reply type,
        /// the endpoint and the log keys differ. A failed save, an error reply or an exception
        /// leaves the stored sync date unchanged.
        /// </summary>
        public MethodResponse ReceivePaymentTypesList(int _limit, string _accessToken, string _mainUrl, string _headerName, string _headerValuePrefix, Boolean _isFullSync = false)
        {
            MethodResponse response = new MethodResponse();

            Int32 offset;
            Boolean isError = false;
            String errorMessage = String.Empty;

            Boolean isSyncTimeRead = true;
            DateTime lastSyncDate;
            DateTime currentSyncTime = CoreHelper.DefaultDateTime;

            try
            {
                PaymentTypeDAO dao = new PaymentTypeDAO();

                offset = 0;

                // A full sync starts the page requests from the default date instead of the stored
                // payment type date.
                if (_isFullSync)
                    lastSyncDate = CoreHelper.DefaultDateTime;
                else
                    lastSyncDate = dao.GetPaymentTypeLastSyncDate();

                while (true)
                {
                    // Each iteration requests the next page at the current offset with the
                    // unchanged lastSyncDate and page size.
                    PaymentTypeClass mainResponse = StartReceivePaymentTypesList(lastSyncDate, offset, _limit, _accessToken, _mainUrl, _headerName, _headerValuePrefix);

                    if (mainResponse == null)
                    {
                        response.Status = false;
                        return response;
                    }
                    else if (mainResponse.isUnauthorized)
                    {
                        response.IsUnauthorized = true;
                        return response;
                    }
                    else if (!mainResponse.status)
                    {
                        // Logged with the error code and message from the reply, then copied into
                        // the response so SynchroniseClientData can log them again under the job
                        // name.
                        AppLog.Error(CoreHelper.ExceptionAtClass, CoreHelper.ExceptionAtMethodReceivePaymentTypesList, "Error in getting Payment types : " +
                                      "\terror code - " + mainResponse.code + " || error - " + mainResponse.message, "");

                        response.Status = false;
                        response.Code = mainResponse.code;
                        response.Message = mainResponse.message;
                        return response;
                    }
                    else
                    {
                        IList<PaymentTypeDTO> entities = mainResponse.payment_types;

                        if (isSyncTimeRead)
                        {
                            // The first page's pre-query time becomes the sync point for all the
                            // pages of this run.
                            currentSyncTime = mainResponse.dateTimeBeforeQryExec;
                            isSyncTimeRead = false;
                        }

                        if (entities != null && entities.Count > 0)
                        {
                            //save entities to the database
                            isError = dao.SavePaymentTypes(entities);

                            offset = offset + _limit;

                            // A short page ends paging, e.g. 30 rows with _limit 50 are the last
                            // rows available.
                            if (entities.Count < _limit)
                            {
                                //update last sync date of entity
                                if (!isError)
                                {
                                    dao.UpdateSyncDateTime(currentSyncTime);
                                }
                                break;
                            }
                            else
                            {
                                // A save error on a full page stops without requesting more pages
                                // and without storing a sync time.
                                if (isError)
                                    break;
                            }
                        }
                        else
                        {
                            // Stored before the total_count check, so even a reply with no data at
                            // all moves the stored sync date forward.
                            dao.UpdateSyncDateTime(currentSyncTime);

                            if (mainResponse.total_count == 0)
                            {
                                response.Status = false;
                                response.IsEmptyDataFound = true;
                                return response;
                            }
                            break;
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                // Any exception turns into Status false after logging, so one failing job does not
                // stop the jobs after it in SynchroniseClientData.
                isError = true;

                AppLog.Error(CoreHelper.ExceptionAtClass, CoreHelper.ExceptionAtMethodReceivePaymentTypesList, exception.ToString(), "");
            }

            if (!isError)
                response.Status = true;
            else
                response.Status = false;

            return response;
        }

        /// <summary>
        /// Requests one page of payment types with fromDate, offset and limit in the query string;
        /// error mapping matches the other Start helpers.
        /// </summary>
        private PaymentTypeClass StartReceivePaymentTypesList(DateTime lastSyncDate, int offset, int limit, string accessToken, String mainUrl, String headerName, String headerValuePrefix)
        {
            AllowSsl();

            String url = "api/v1/paymenttypes/list?_format=json&fromDate=" +
                         lastSyncDate.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture).Trim() +
                         "&offset=" + offset.ToString().Trim() + "&limit=" + limit.ToString().Trim();

            HttpWebRequest webRequest = (HttpWebRequest)WebRequest.Create(mainUrl + url);

            webRequest.Method = "GET";

            PaymentTypeClass myDeserializedClass = null;

            try
            {
                // The header value is the prefix, a single space and the trimmed token.
                webRequest.Headers.Add(headerName, headerValuePrefix + " " + accessToken.Trim());

                
                HttpWebResponse webResponse = (HttpWebResponse)webRequest.GetResponse();
                using (StreamReader responseStream = new StreamReader(webResponse.GetResponseStream()))
                {
                    String responseString = responseStream.ReadToEnd();
                    myDeserializedClass = JsonConvert.DeserializeObject<PaymentTypeClass>(responseString);
                }
                

                return myDeserializedClass;
            }
            catch (WebException webException)
            {
                using (WebResponse errorResponse = webException.Response)
                {
                    HttpWebResponse httpResponse = (HttpWebResponse)errorResponse;

                    if (httpResponse != null)
                    {
                        // Only a 401 is turned into the unauthorized flag; every other status code
                        // goes through the body-parsing branch below.
                        if (httpResponse.StatusCode == HttpStatusCode.Unauthorized)
                        {
                            myDeserializedClass = new PaymentTypeClass()
                            {
                                isUnauthorized = true
                            };
                        }
                        else
                        {
                            using (StreamReader errorResponseStream = new StreamReader(httpResponse.GetResponseStream()))
                            {
                                String responseString = errorResponseStream.ReadToEnd();
                                myDeserializedClass = JsonConvert.DeserializeObject<PaymentTypeClass>(responseString);
                            }

                            AppLog.Error(CoreHelper.ExceptionAtClass, CoreHelper.ExceptionAtMethodStartReceivePaymentTypesList, webException.ToString(), "");
                        }
                    }
                }

                // Returns an empty instance rather than null when no usable error reply could be
                // read.
                if (myDeserializedClass == null)
                    myDeserializedClass = new PaymentTypeClass();

                return myDeserializedClass;
            }
        }

        #endregion

        #region Receive Support Contact Details List

        /// <summary>
        /// Pages support contact details since the stored sync date with the same offset-and-limit
        /// loop as ReceivePosList, storing the first page's pre-query time only after every page
        /// has saved.
        /// </summary>
        public MethodResponse ReceiveSupportContactDetailsList(int _limit, string _accessToken, string _mainUrl, string _headerName, string _headerValuePrefix, Boolean _isFullSync = false)
        {
            MethodResponse response = new MethodResponse();

            Int32 offset;
            Boolean isError = false;
            String errorMessage = String.Empty;

            Boolean isSyncTimeRead = true;
            DateTime lastSyncDate;
            DateTime currentSyncTime = CoreHelper.DefaultDateTime;

            try
            {
                SupportContactDetailDAO dao = new SupportContactDetailDAO();

                offset = 0;

                if (_isFullSync)
                    lastSyncDate = CoreHelper.DefaultDateTime;
                else
                    lastSyncDate = dao.GetSupportContactDetailLastSyncDate();

                while (true)
                {
                    // Each call passes the unchanged lastSyncDate with the current offset, so the
                    // pages walk through one filtered set on the server.
                    SupportContactDetailClass mainResponse = StartReceiveSupportContactDetailsList(lastSyncDate, offset, _limit, _accessToken, _mainUrl, _headerName, _headerValuePrefix);

                    if (mainResponse == null)
                    {
                        response.Status = false;
                        return response;
                    }
                    else if (mainResponse.isUnauthorized)
                    {
                        response.IsUnauthorized = true;
                        return response;
                    }
                    else if (!mainResponse.status)
                    {
                        AppLog.Error(CoreHelper.ExceptionAtClass, CoreHelper.ExceptionAtMethodReceiveSupportContactDetailsList, "Error in getting Support conatct details : " +
                                      "\terror code - " + mainResponse.code + " || error - " + mainResponse.message, "");

                        response.Status = false;
                        response.Code = mainResponse.code;
                        response.Message = mainResponse.message;
                        return response;
                    }
                    else
                    {
                        IList<SupportContactDetailDTO> entities = mainResponse.support_contact_details;

                        if (isSyncTimeRead)
                        {
                            // Captured once, on the first successful reply, and reused when the
                            // loop ends on a later page.
                            currentSyncTime = mainResponse.dateTimeBeforeQryExec;
                            isSyncTimeRead = false;
                        }

                        if (entities != null && entities.Count > 0)
                        {
                            //save entities to the database
                            isError = dao.SaveSupportContactDetails(entities);

                            offset = offset + _limit;

                            // For example, with _limit 20 a page of 7 rows is the last one and
                            // ends the loop.
                            if (entities.Count < _limit)
                            {
                                //update last sync date of entity
                                if (!isError)
                                {
                                    dao.UpdateSyncDateTime(currentSyncTime);
                                }
                                break;
                            }
                            else
                            {
                                // A failed save on a full page ends paging; the stored sync date
                                // stays at its old value.
                                if (isError)
                                    break;
                            }
                        }
                        else
                        {
                            // Every path that reaches here had all earlier pages saved, so it is
                            // consistent to store the sync time now.
                            dao.UpdateSyncDateTime(currentSyncTime);
                            if (mainResponse.total_count == 0)
                            {
                                response.Status = false;
                                response.IsEmptyDataFound = true;
                                return response;
                            }
                            break;
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                isError = true;

                // Exceptions, including ones thrown by the save or by JSON parsing in the helper,
                // are logged and reported as Status false.
                AppLog.Error(CoreHelper.ExceptionAtClass, CoreHelper.ExceptionAtMethodReceiveSupportContactDetailsList, exception.ToString(), "");
            }

            if (!isError)
                response.Status = true;
            else
                response.Status = false;

            return response;
        }

        /// <summary>
        /// Requests one page of support contact details; the reply and HTTP errors are handled as
        /// in the other Start helpers.
        /// </summary>
        private SupportContactDetailClass StartReceiveSupportContactDetailsList(DateTime lastSyncDate, int offset, int limit, string accessToken, String mainUrl, String headerName, String headerValuePrefix)
        {
            AllowSsl();

            // The query string repeats the same pattern as the other list endpoints: fromDate as
            // invariant text, then offset and limit.
            String url = "api/v1/supportcontactdetails/list?_format=json&fromDate=" +
                         lastSyncDate.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture).Trim() +
                         "&offset=" + offset.ToString().Trim() + "&limit=" + limit.ToString().Trim();

            HttpWebRequest webRequest = (HttpWebRequest)WebRequest.Create(mainUrl + url);

            webRequest.Method = "GET";

            SupportContactDetailClass myDeserializedClass = null;

            try
            {
                webRequest.Headers.Add(headerName, headerValuePrefix + " " + accessToken.Trim());

                HttpWebResponse webResponse = (HttpWebResponse)webRequest.GetResponse();
                using (StreamReader responseStream = new StreamReader(webResponse.GetResponseStream()))
                {
                    String responseString = responseStream.ReadToEnd();
                    myDeserializedClass = JsonConvert.DeserializeObject<SupportContactDetailClass>(responseString);
                }

                return myDeserializedClass;
            }
            catch (WebException webException)
            {
                using (WebResponse errorResponse = webException.Response)
                {
                    HttpWebResponse httpResponse = (HttpWebResponse)errorResponse;

                    if (httpResponse != null)
                    {
                        // A 401 sets only the unauthorized flag, and the response body is not
                        // read.
                        if (httpResponse.StatusCode == HttpStatusCode.Unauthorized)
                        {
                            myDeserializedClass = new SupportContactDetailClass()
                            {
                                isUnauthorized = true
                            };
                        }
                        else
                        {
                            using (StreamReader errorResponseStream = new StreamReader(httpResponse.GetResponseStream()))
                            {
                                String responseString = errorResponseStream.ReadToEnd();
                                myDeserializedClass = JsonConvert.DeserializeObject<SupportContactDetailClass>(responseString);
                            }

                            AppLog.Error(CoreHelper.ExceptionAtClass, CoreHelper.ExceptionAtMethodStartReceiveSupportContactDetailsList, webException.ToString(), "");
                        }
                    }
                }

                // With no HTTP response at all, an empty instance is returned and the caller reads
                // its status field.
                if (myDeserializedClass == null)
                    myDeserializedClass = new SupportContactDetailClass();

                return myDeserializedClass;
            }
        }

        #endregion

        #region Receive Customers List

        /// <summary>
        /// Pages customers changed since the stored sync date and saves each page, with the same
        /// loop and the same Status and IsEmptyDataFound rules as ReceivePosList.
        /// </summary>
        public MethodResponse ReceiveCustomersList(int _limit, string _accessToken, string _mainUrl, string _headerName, string _headerValuePrefix, Boolean _isFullSync = false)
        {
            MethodResponse response = new MethodResponse();

            Int32 offset;
            Boolean isError = false;
            String errorMessage = String.Empty;

            Boolean isSyncTimeRead = true;
            DateTime lastSyncDate;
            DateTime currentSyncTime = CoreHelper.DefaultDateTime;

            try
            {
                CustomerDAO dao = new CustomerDAO();

                offset = 0;

                // A full sync asks from the default date, so every customer the server returns for
                // that range is requested page by page.
                if (_isFullSync)
                    lastSyncDate = CoreHelper.DefaultDateTime;
                else
                    lastSyncDate = dao.GetCustomerLastSyncDate();

                while (true)
                {
                    // Each request uses the same lastSyncDate and moves only the offset forward.
                    ReceiveCustomersListClass mainResponse = StartReceiveCustomersList(lastSyncDate, offset, _limit, _accessToken, _mainUrl, _headerName, _headerValuePrefix);

                    if (mainResponse == null)
                    {
                        response.Status = false;
                        return response;
                    }
                    else if (mainResponse.isUnauthorized)
                    {
                        response.IsUnauthorized = true;
                        return response;
                    }
                    else if (!mainResponse.status)
                    {
                        // The server's error code and message are logged here and copied into the
                        // response for the caller's own log line.
                        AppLog.Error(CoreHelper.ExceptionAtClass, CoreHelper.ExceptionAtMethodReceiveCustomersList, "Error in getting Customers : " +
                                      "\terror code - " + mainResponse.code + " || error - " + mainResponse.message, "");

                        response.Status = false;
                        response.Code = mainResponse.code;
                        response.Message = mainResponse.message;
                        return response;
                    }
                    else
                    {
                        IList<CustomerDTO> entities = mainResponse.customers;

                        if (isSyncTimeRead)
                        {
                            // The pre-query time of the first page is the value later stored as
                            // the customer sync date.
                            currentSyncTime = mainResponse.dateTimeBeforeQryExec;
                            isSyncTimeRead = false;
                        }

                        if (entities != null && entities.Count > 0)
                        {
                            //save entities to the database
                            isError = dao.SaveCustomers(entities);

                            offset = offset + _limit;

                            // A page smaller than _limit is the final one; with _limit 100, a page
                            // of 99 rows ends the loop.
                            if (entities.Count < _limit)
                            {
                                //update last sync date of entity
                                if (!isError)
                                {
                                    dao.UpdateSyncDateTime(currentSyncTime);
                                }
                                break;
                            }
                            else
                            {
                                // A failed save on a full page ends the loop, and no sync time is
                                // written.
                                if (isError)
                                    break;
                            }
                        }
                        else
                        {
                            // Stored whether or not total_count is 0, because every earlier page,
                            // if any, saved without error.
                            dao.UpdateSyncDateTime(currentSyncTime);

                            if (mainResponse.total_count == 0)
                            {
                                response.Status = false;
                                response.IsEmptyDataFound = true;
                                return response;
                            }
                            break;
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                // The catch sets the error flag, so any exception during paging gives Status false
                // after it is logged.
                isError = true;

                AppLog.Error(CoreHelper.ExceptionAtClass, CoreHelper.ExceptionAtMethodReceiveCustomersList, exception.ToString(), "");
            }

            if (!isError)
                response.Status = true;
            else
                response.Status = false;

            return response;
        }

        /// <summary>
        /// Requests one page of customers with fromDate, offset and limit, returning the parsed
        /// reply, an unauthorized-only instance on 401, the parsed error body on other HTTP errors,
        /// or an empty instance when there is no response.
        /// </summary>
        private ReceiveCustomersListClass StartReceiveCustomersList(DateTime lastSyncDate, int offset, int limit, string accessToken, String mainUrl, String headerName, String headerValuePrefix)
        {
            AllowSsl();

            // For example, offset 0 and limit 50 append '&offset=0&limit=50' after the
            // invariant-culture fromDate.
            String url = "api/v1/customer/list?_format=json&fromDate=" +
                         lastSyncDate.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture).Trim() + "&offset=" +
                         offset.ToString().Trim() + "&limit=" + limit.ToString().Trim();

            HttpWebRequest webRequest = (HttpWebRequest)WebRequest.Create(mainUrl + url);

            webRequest.Method = "GET";

            ReceiveCustomersListClass myDeserializedClass = null;

            try
            {
                // The header is added inside the try, so a null token throws here and reaches
                // ReceiveCustomersList's general catch.
                webRequest.Headers.Add(headerName, headerValuePrefix + " " + accessToken.Trim());

                HttpWebResponse webResponse = (HttpWebResponse)webRequest.GetResponse();
                using (StreamReader responseStream = new StreamReader(webResponse.GetResponseStream()))
                {
                    String responseString = responseStream.ReadToEnd();
                    myDeserializedClass = JsonConvert.DeserializeObject<ReceiveCustomersListClass>(responseString);
                }

                return myDeserializedClass;
            }
            catch (WebException webException)
            {
                using (WebResponse errorResponse = webException.Response)
                {
                    HttpWebResponse httpResponse = (HttpWebResponse)errorResponse;

                    if (httpResponse != null)
                    {
                        // The 401 check comes before any body read, so the unauthorized case never
                        // depends on what the body contains.
                        if (httpResponse.StatusCode == HttpStatusCode.Unauthorized)
                        {
                            myDeserializedClass = new ReceiveCustomersListClass()
                            {
                                isUnauthorized = true
                            };
                        }
                        else
                        {
                            // The error body is parsed into the customers reply type; if it is not
                            // valid JSON, the parse throws into the caller's catch.
                            using (StreamReader errorResponseStream = new StreamReader(httpResponse.GetResponseStream()))
                            {
                                String responseString = errorResponseStream.ReadToEnd();
                                myDeserializedClass = JsonConvert.DeserializeObject<ReceiveCustomersListClass>(responseString);
                            }

                            AppLog.Error(CoreHelper.ExceptionAtClass, CoreHelper.ExceptionAtMethodStartReceiveCustomersList, webException.ToString(), "");
                        }
                    }
                }

                // Ensures a non-null return on the error path, so ReceiveCustomersList reaches its
                // status check instead of its null check.
                if (myDeserializedClass == null)
                    myDeserializedClass = new ReceiveCustomersListClass();

                return myDeserializedClass;
            }
        }

        #endregion

        #endregion
    }
}
