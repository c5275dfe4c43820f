/*
 * Syncs a point-of-sale client with a remote HTTP API. It pulls POS modules, rooms, tables, user
 * info and server time, and pushes login history, receipt copy counts and a POS key. The
 * StartReceive and StartSend helpers below each build one HttpWebRequest with an auth header made
 * of the prefix, a space and the trimmed token, then read the JSON reply. Each helper turns a 401
 * into an object flagged isUnauthorized, other HTTP errors into the deserialized error body, and a
 * missing response into an empty object. The public Send and Receive methods wrap these calls with
 * DAO reads and writes and fold the result into a MethodResponse. Room and table sync page by
 * offset and limit, keep the first page's server time as the next sync mark, and call each other
 * when old data is to be removed.
 */
using System;
using Newtonsoft.Json;
using TelreVo.DAO;
using TelreVo.DTO;
using TelreVo.Common;
using System.Collections.Generic;
using System.Net;
using System.Web;
using Newtonsoft.Json.Converters;
using System.Linq;
using System.IO;
using System.Text;
using System.Globalization;

namespace TelreVo
{
    public partial class TelreVoClass
    {
        /// <summary>
        /// Fetches one page of POS modules changed since lastSyncDate. If the first successful
        /// reply has a total_count above zero, the loop asks again for the same offset and limit
        /// from CoreHelper.DefaultDateTime. The stored date therefore only decides whether anything
        /// changed; when something did, the page comes from the whole list. A zero total_count
        /// returns the first reply as is.
        /// </summary>
        private PosModuleClass StartReceivePosModulesList(
           DateTime lastSyncDate,
           Int32 offset, Int32 limit,
           string accessToken, string mainUrl, string headerName, string headerValuePrefix)
        {
            // Set once the date has been reset, so the while loop sends at most two requests per
            // call.
            Boolean isLastSyncDateResetedToDefault = false;
            AllowSsl();
            // Every pass ends in a return except the single reset pass, which continues once.
            while (true)
            {

                PosModuleClass objPosModule = null;
                // Invariant culture keeps the digits and separators independent of the machine
                // locale. Offset and limit are appended as plain integers, e.g. offset 100 and
                // limit 50 give "&offset=100&limit=50".
                string ltsModifiedDateTime = lastSyncDate.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture).Trim();
                string qryStr = "api/v1/posmodules/list?_format=json&" +
                                    "fromDate=" + ltsModifiedDateTime +
                                     "&offset=" + offset.ToString().Trim() +
                                     "&limit=" + limit.ToString().Trim();
                // A new request object is built on every pass because an HttpWebRequest can be
                // sent only once.
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(mainUrl + qryStr);
                request.Method = CoreConstants.HTTP_REQUEST_METHOD_GET;

                try
                {
                    // Setting api key header
                    request.Headers.Add(headerName, headerValuePrefix +
                        " " + accessToken.Trim());

                    // GetResponse throws WebException for error status codes, which is how a 401
                    // and other server errors reach the catch below.
                    HttpWebResponse response = (HttpWebResponse)request.GetResponse();

                    using (var streamReader = new StreamReader(response.GetResponseStream()))
                    {
                        string result = streamReader.ReadToEnd();
                        // If the body deserializes to null, reading total_count on the next line
                        // throws a NullReferenceException, which this method does not catch.
                        objPosModule = JsonConvert.DeserializeObject<PosModuleClass>(result);
                        if (objPosModule.total_count > 0 && !isLastSyncDateResetedToDefault)
                        {
                            lastSyncDate = CoreHelper.DefaultDateTime;
                            isLastSyncDateResetedToDefault = true;
                            // continue leaves the using block, so the reader is disposed, and the
                            // next pass repeats the request with the default date.
                            continue;
                        }
                    }
                    return objPosModule;
                }
                catch (WebException webException)
                {
                    // webException.Response is null when no HTTP reply arrived, for example on a
                    // connection failure; using accepts null, and otherwise disposing it closes
                    // the error response.
                    using (var resp = webException.Response)
                    {
                        HttpWebResponse response = (HttpWebResponse)resp;
                        if (response != null)
                        {

                            // A 401 is reported only through isUnauthorized, without reading the
                            // body; callers here return IsUnauthorized when they see it.
                            if (response.StatusCode == HttpStatusCode.Unauthorized)
                            {
                                objPosModule = new PosModuleClass
                                {
                                    isUnauthorized = true
                                };
                            }
                            else
                            {
                                // Other error statuses carry a JSON body, which is deserialized so
                                // the server's status, code and message reach the caller.
                                using (var streamReader = new StreamReader(response.GetResponseStream()))
                                {
                                    string result = streamReader.ReadToEnd();

                                    objPosModule = JsonConvert.DeserializeObject<PosModuleClass>(result);
                                }

                                TelreVo.Common.AppLog.Error(
                                        "TelreVoClass", "StartReceivePosModulesList",
                                        webException.ToString(), "");
                            }
                        }
                    }
                    // Covers a failure with no response, or an error body that deserialized to
                    // null, so the catch path always returns a non-null object.
                    if (objPosModule == null)
                        objPosModule = new PosModuleClass();

                    return objPosModule;
                }
            }
        }

        #region Login History

        /// <summary>
        /// Sends one pending login history record for the POS, chosen by the DAO from _posId,
        /// _maxAttempt and _attemptDurationInHours, then records the outcome. Having no pending
        /// record counts as success. A 401 sets IsUnauthorized and skips the DAO update. Otherwise
        /// the reply is stored through UpdateLoginHistorySyncStatus before Status is taken from the
        /// reply. If that update returns false, Status keeps the value MethodResponse starts with.
        /// </summary>
        public MethodResponse SendLoginHistory(
            Int32 _posId,
            Int32 _maxAttempt,
            Int32 _attemptDurationInHours,
            String _accessToken, String _mainUrl, String _headerName, String _headerValuePrefix,
            Boolean _isFullSync = false)
        {
            MethodResponse methodResponse = new MethodResponse();
            LoginHistoryClassResponse loginHistoryResponse = null;
            try
            {
                LoginHistoryDAO loginHistoryDAO = new LoginHistoryDAO();
                LoginHistoryDTO loginHistoryDTO = loginHistoryDAO.GetLoginHistory(_posId, _maxAttempt, _attemptDurationInHours);
                if (loginHistoryDTO != null)
                {
                    // StartSendLoginHistory writes the request body outside its own try.
                    // Exceptions raised there land in the catch of this method and give Status
                    // false.
                    loginHistoryResponse = StartSendLoginHistory(loginHistoryDTO, _posId, _accessToken, _mainUrl, _headerName, _headerValuePrefix);
                    if (loginHistoryResponse == null)
                    {
                        methodResponse.Status = false;
                    }
                    else if (loginHistoryResponse.isUnauthorized)
                    {
                        methodResponse.IsUnauthorized = true;
                    }
                    else
                    {
                        // The whole reply, the record id and _maxAttempt go to the DAO. The
                        // reply's status decides Status only when the DAO returns true.
                        if (loginHistoryDAO.UpdateLoginHistorySyncStatus(
                            loginHistoryResponse
                            , loginHistoryDTO.loginHistoryId, _maxAttempt))
                        {
                            if (loginHistoryResponse.status)
                                methodResponse.Status = true;
                            else
                            {
                                // A reply with status false is logged with its code and message,
                                // and both are copied into the MethodResponse for the caller.
                                TelreVo.Common.AppLog.Error(
                                "TelreVoClass", "SendLoginHistory",
                                "Error in send login history : " +
                                "\terror code - " + loginHistoryResponse.code +
                                " || error - " + loginHistoryResponse.message, "");

                                methodResponse.Status = false;
                                methodResponse.Code = loginHistoryResponse.code;
                                methodResponse.Message = loginHistoryResponse.message;
                            }
                        }
                    }
                }
                else
                {
                    // GetLoginHistory returned null, so nothing is waiting to be sent, and that is
                    // reported as success.
                    methodResponse.Status = true;
                }
                return methodResponse;
            }
            catch (Exception exception)
            {
                TelreVo.Common.AppLog.Error(
                    "TelreVoClass", "SendLoginHistory", exception.ToString(), "");

                methodResponse.Status = false;
                return methodResponse;
            }
        }

        /// <summary>
        /// Posts one login history record as JSON and returns the parsed reply. The DTO is wrapped
        /// as posUserActivity, and dates are written as yyyy-MM-dd HH:mm:ss in invariant culture.
        /// The request stream is opened and written before the try, so a failure while sending the
        /// body throws to the caller instead of becoming an empty reply.
        /// </summary>
        public LoginHistoryClassResponse StartSendLoginHistory(LoginHistoryDTO loginHistoryDTO,
            Int32 posId, String accessToken,
            String mainUrl, String headerName, String headerValuePrefix)
        {

            AllowSsl();
            LoginHistoryClassResponse loginHistoryResponse = null;
            // Unlike the GET helpers, this endpoint takes its data in the body rather than the
            // query string.
            string qryStr = "api/v2/posuser/loginactivity";
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(mainUrl + qryStr);

            LoginHistoryClass loginHistory = new LoginHistoryClass
            {
                posUserActivity = loginHistoryDTO
            };

            request.Method = "POST";
            Newtonsoft.Json.Converters.IsoDateTimeConverter dateTimeConverter = new Newtonsoft.Json.Converters.IsoDateTimeConverter()
            {
                DateTimeFormat = "yyyy-MM-dd HH:mm:ss",
                Culture = CultureInfo.InvariantCulture
            };

            string serializedData = JsonConvert.SerializeObject(loginHistory, Formatting.None, dateTimeConverter);
            // ContentLength must be the byte count, not the character count. A 10-character string
            // holding one two-byte UTF-8 character such as é is 11 bytes.
            var data = Encoding.UTF8.GetBytes(serializedData);

            request.ContentType = "application/json";
            request.ContentLength = data.Length;

            request.Headers.Add(headerName, headerValuePrefix + " " + accessToken.Trim());

            // Disposing the stream completes the body. With ContentLength set, all bytes must be
            // written before GetResponse is called.
            using (var stream = request.GetRequestStream())
            {
                stream.Write(data, 0, data.Length);
            }

            try
            {
                HttpWebResponse response = (HttpWebResponse)request.GetResponse();

                using (var streamReader = new StreamReader(response.GetResponseStream()))
                {
                    string result = streamReader.ReadToEnd();

                    loginHistoryResponse = JsonConvert.DeserializeObject<LoginHistoryClassResponse>(result);
                }
                return loginHistoryResponse;
            }
            catch (WebException webException)
            {

                using (var resp = webException.Response)
                {
                    HttpWebResponse response = (HttpWebResponse)resp;
                    if (response != null)
                    {

                        if (response.StatusCode == HttpStatusCode.Unauthorized)
                        {
                            loginHistoryResponse = new LoginHistoryClassResponse
                            {
                                isUnauthorized = true
                            };
                        }
                        else
                        {
                            // The JSON that was sent is logged only for non-401 error replies,
                            // next to the error logged below.
                            AppLog.Info("Send Login History Data: " + serializedData);

                            using (var streamReader = new StreamReader(response.GetResponseStream()))
                            {
                                string result = streamReader.ReadToEnd();

                                loginHistoryResponse = JsonConvert.DeserializeObject<LoginHistoryClassResponse>(result);
                            }
                        }
                    }
                }
                // No HTTP response, or an error body that deserialized to null, yields a fresh
                // reply object, so the checks below and the caller can read its flags.
                if (loginHistoryResponse == null)
                {
                    loginHistoryResponse = new LoginHistoryClassResponse();
                }
                // The exception is logged unless the error body reported status true or the reply
                // is the 401 marker.
                if (!loginHistoryResponse.status && !loginHistoryResponse.isUnauthorized)
                    TelreVo.Common.AppLog.Error(
                        "TelreVoClass", "StartSendLoginHistory", webException.ToString(), "");

                return loginHistoryResponse;
            }
        }

        #endregion

        #region Receipt Count Copy

        /// <summary>
        /// Sends the receipt copy count of one order, which the DAO picks from the POS id, attempt
        /// limit and time window, then stores the reply via UpdateReceiptCopyCountStatus. A null
        /// order means success, and a null reply means failure. A 401 only sets IsUnauthorized. If
        /// the DAO update returns false, Status keeps its starting value.
        /// </summary>
        public MethodResponse SendReceiptCopyCount(
            Int32 _posId,
            Int32 _maxAttempt,
            Int32 _attemptDurationInHours,
            String _accessToken, String _mainUrl, String _headerName, String _headerValuePrefix)
        {
            MethodResponse methodResponse = new MethodResponse();
            ApiResponse response = null;
            try
            {
                OrderDAO orderDAO = new OrderDAO();
                OrderDTO orderDTO = orderDAO.GetReceiptCopyCountOrder(_posId, _maxAttempt, _attemptDurationInHours);

                if (orderDTO != null)
                {
                    // ReceiptCopyCount goes through Convert.ToInt32. A value that cannot become an
                    // Int32 throws, is caught below and gives Status false.
                    response = StartSendReceiptCopyCount(
                        orderDTO.receiptNumber, Convert.ToInt32(orderDTO.ReceiptCopyCount),
                        _accessToken, _mainUrl, _headerName, _headerValuePrefix);

                    if (response == null)
                    {
                        methodResponse.Status = false;
                    }
                    else if (response.isUnauthorized)
                    {
                        methodResponse.IsUnauthorized = true;
                    }
                    else
                    {
                        // Only a reply that is neither null nor the 401 marker is written back, so
                        // the DAO is not called for an unauthorized attempt.
                        if (orderDAO.UpdateReceiptCopyCountStatus(
                            response
                            , orderDTO.orderId, _maxAttempt))
                        {
                            if (response.status)
                                methodResponse.Status = true;
                            else
                            {
                                TelreVo.Common.AppLog.Error(
                                "TelreVoClass", "SendReceiptCopyCount",
                                "Error in send receipt copy count : " +
                                "\terror code - " + response.code +
                                " || error - " + response.message, "");

                                methodResponse.Status = false;
                                methodResponse.Code = response.code;
                                methodResponse.Message = response.message;
                            }
                        }
                    }
                }
                else
                {
                    methodResponse.Status = true;
                }
                return methodResponse;
            }
            catch (Exception exception)
            {
                TelreVo.Common.AppLog.Error(
                    "TelreVoClass", "SendProductStockUpdate", exception.ToString(), "");

                methodResponse.Status = false;
                return methodResponse;
            }
        }

        /// <summary>
        /// Reports the copy count of a receipt through a GET whose query carries the trimmed
        /// receipt number and the count. For example, receipt R1 with count 2 gives
        /// receiptNumber=R1&amp;receiptCopyCount=2. Non-401 error bodies are read as
        /// ProductStockUpdateClass, which the assignment requires to be assignable to ApiResponse.
        /// The exception is logged when the final reply lacks status and is not a 401.
        /// </summary>
        public ApiResponse StartSendReceiptCopyCount(
                            string receiptNumber,
                            int receiptCopyCount,
                            String accessToken,
                            String mainUrl, String headerName, String headerValuePrefix)
        {

            AllowSsl();
            ApiResponse response = null;
            // A null receiptNumber makes Trim throw a NullReferenceException before any request;
            // SendReceiptCopyCount catches it.
            string qryStr = "api/v1/receiptcopycount/update?_format=json&" +
                "receiptNumber=" + receiptNumber.Trim() +
                "&receiptCopyCount=" + receiptCopyCount.ToString().Trim();
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(mainUrl + qryStr);

            request.Method = CoreConstants.HTTP_REQUEST_METHOD_GET;

            try
            {
                // Setting api key header
                request.Headers.Add(headerName, headerValuePrefix +
                    " " + accessToken.Trim());

                HttpWebResponse httpResponse = (HttpWebResponse)request.GetResponse();

                using (var streamReader = new StreamReader(httpResponse.GetResponseStream()))
                {
                    string result = streamReader.ReadToEnd();

                    response = JsonConvert.DeserializeObject<ApiResponse>(result);
                }
                return response;
            }
            catch (WebException webException)
            {

                using (var resp = webException.Response)
                {
                    HttpWebResponse webResponse = (HttpWebResponse)resp;
                    if (webResponse != null)
                    {

                        if (webResponse.StatusCode == HttpStatusCode.Unauthorized)
                        {
                            response = new ApiResponse
                            {
                                isUnauthorized = true
                            };
                        }
                        else
                        {
                            using (var streamReader = new StreamReader(webResponse.GetResponseStream()))
                            {
                                string result = streamReader.ReadToEnd();

                                response = JsonConvert.DeserializeObject<ProductStockUpdateClass>(result);
                            }
                        }
                    }
                }
                // A missing response or a null body becomes a default ApiResponse, which the
                // status check below logs unless its status is true.
                if (response == null)
                    response = new ApiResponse();

                if (!response.status && !response.isUnauthorized)
                    TelreVo.Common.AppLog.Error(
                        "TelreVoClass", "StartSendReceiptCopyCount", webException.ToString(), "");

                return response;
            }
        }

        #endregion

        #region Users

        /// <summary>
        /// Fetches information for one POS user and logs a reply whose status is false. Unlike the
        /// Send methods, it returns the reply object itself. The result is null when
        /// StartReceiveUserInfo throws something other than a WebException, or when a successful
        /// body deserializes to null. Otherwise the caller must check isUnauthorized and status.
        /// </summary>
        public UserInfoClass ReceiveUserInfo(
            string _userId,
            string _accessToken, string _mainUrl, string _headerName, string _headerValuePrefix)
        {

            UserInfoClass userInfoClass = null;
            try
            {
                userInfoClass = StartReceiveUserInfo(
                    _userId,
                    _accessToken, _mainUrl,
                    _headerName, _headerValuePrefix);

                // Null and unauthorized replies are returned at once, without logging.
                if (userInfoClass == null)
                {
                    return userInfoClass;
                }
                else if (userInfoClass.isUnauthorized)
                {
                    return userInfoClass;
                }
                else
                {
                    if (!userInfoClass.status)
                    {
                        TelreVo.Common.AppLog.Error("TelreVoClass", "ReceiveUserInfo",
                            "Error in getting user info : " +
                            "\terror code - " + userInfoClass.code +
                            " || error - " + userInfoClass.message, "");
                    }
                }
            }
            catch (Exception exception)
            {
                TelreVo.Common.AppLog.Error("TelreVoClass", "ReceiveUserInfo", exception.ToString(), "");
            }
            return userInfoClass;
        }

        /// <summary>
        /// Sends a GET for one user by the trimmed posUserId. Non-401 error bodies are deserialized
        /// into UserInfoClass, and the exception is logged for them whatever status the body holds.
        /// A missing response gives an empty UserInfoClass and is not logged.
        /// </summary>
        public UserInfoClass StartReceiveUserInfo(string userId,
            String accessToken,
            String mainUrl, String headerName, String headerValuePrefix)
        {

            AllowSsl();
            UserInfoClass userInfoClass = null;
            // A null userId makes Trim throw before any request; ReceiveUserInfo catches that and
            // returns null.
            string qryStr = "api/v1/posuser/info?_format=json&posUserId=" + userId.Trim();
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(mainUrl + qryStr);

            request.Method = CoreConstants.HTTP_REQUEST_METHOD_GET;

            try
            {
                // Setting api key header
                request.Headers.Add(headerName, headerValuePrefix +
                    " " + accessToken.Trim());

                HttpWebResponse response = (HttpWebResponse)request.GetResponse();

                using (var streamReader = new StreamReader(response.GetResponseStream()))
                {
                    string result = streamReader.ReadToEnd();
                    userInfoClass = JsonConvert.DeserializeObject<UserInfoClass>(result);
                }
                return userInfoClass;
            }
            catch (WebException webException)
            {
                using (var resp = webException.Response)
                {
                    HttpWebResponse response = (HttpWebResponse)resp;
                    if (response != null)
                    {

                        if (response.StatusCode == HttpStatusCode.Unauthorized)
                        {
                            userInfoClass = new UserInfoClass
                            {
                                isUnauthorized = true
                            };
                        }
                        else
                        {
                            using (var streamReader = new StreamReader(response.GetResponseStream()))
                            {
                                string result = streamReader.ReadToEnd();

                                userInfoClass = JsonConvert.DeserializeObject<UserInfoClass>(result);
                            }
                            TelreVo.Common.AppLog.Error(
                                    "TelreVoClass", "StartReceiveUserInfo", webException.ToString(), "");
                        }
                    }
                }
                if (userInfoClass == null)
                    userInfoClass = new UserInfoClass();

                return userInfoClass;
            }
        }

        #endregion

        #region Server API

        /// <summary>
        /// Asks the server for its current date and time with a GET that carries only the format
        /// parameter. Failures follow the same pattern as the receipt copy count call, with the
        /// reply's message appended to the logged exception.
        /// </summary>
        public ApiResponse StartReceiveServerDateTime(
                                    String accessToken,
                                    String mainUrl, String headerName, String headerValuePrefix)
        {

            AllowSsl();
            ApiResponse response = null;
            string qryStr = "api/v1/server/datetime?_format=json";
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(mainUrl + qryStr);

            request.Method = CoreConstants.HTTP_REQUEST_METHOD_GET;

            try
            {
                // Setting api key header
                request.Headers.Add(headerName, headerValuePrefix +
                    " " + accessToken.Trim());

                HttpWebResponse httpResponse = (HttpWebResponse)request.GetResponse();

                using (var streamReader = new StreamReader(httpResponse.GetResponseStream()))
                {
                    string result = streamReader.ReadToEnd();

                    response = JsonConvert.DeserializeObject<ApiResponse>(result);
                }
                return response;
            }
            catch (WebException webException)
            {

                using (var resp = webException.Response)
                {
                    HttpWebResponse webResponse = (HttpWebResponse)resp;
                    if (webResponse != null)
                    {

                        if (webResponse.StatusCode == HttpStatusCode.Unauthorized)
                        {
                            response = new ApiResponse
                            {
                                isUnauthorized = true
                            };
                        }
                        else
                        {
                            using (var streamReader = new StreamReader(webResponse.GetResponseStream()))
                            {
                                string result = streamReader.ReadToEnd();

                                response = JsonConvert.DeserializeObject<ProductStockUpdateClass>(result);
                            }
                        }
                    }
                }
                if (response == null)
                    response = new ApiResponse();

                // response.message may be null for a reply built here; string concatenation treats
                // null as empty, so the log call still works.
                if (!response.status && !response.isUnauthorized)
                    TelreVo.Common.AppLog.Error("TelreVoClass", "StartReceiveServerDateTime",
                        webException.ToString(), " :: " + response.message);

                return response;
            }
        }

        #endregion

        #region Pos Key

        /// <summary>
        /// Posts the POS key as a form field, posKey= followed by the trimmed key, UTF-8 encoded,
        /// and returns the parsed ApiResponse. The body is written before the try block, so a
        /// failure to open or write the request stream throws to the caller instead of becoming an
        /// error reply.
        /// </summary>
        public ApiResponse StartSendSetPosKey(string posKey,
                            String accessToken,
                            String mainUrl, String headerName, String headerValuePrefix)
        {

            AllowSsl();
            ApiResponse response = null;
            string qryStr = "api/v1/pos/setkey";
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(mainUrl + qryStr);

            request.Method = CoreConstants.HTTP_REQUEST_METHOD_POST;
            var data = "posKey=" + posKey.Trim();
            byte[] postBytes = Encoding.UTF8.GetBytes(data);
            request.ContentType = "application/x-www-form-urlencoded";
            // ContentLength is the UTF-8 byte count of the form string, matching the bytes written
            // below.
            request.ContentLength = postBytes.Length;

            request.Headers.Add(headerName, headerValuePrefix +
                   " " + accessToken.Trim());

            Stream stream = request.GetRequestStream();
            stream.Write(postBytes, 0, postBytes.Length);

            try
            {
                // Setting api key header
                request.Headers.Add(headerName, headerValuePrefix +
                    " " + accessToken.Trim());

                HttpWebResponse httpResponse = (HttpWebResponse)request.GetResponse();

                using (var streamReader = new StreamReader(httpResponse.GetResponseStream()))
                {
                    string result = streamReader.ReadToEnd();

                    response = JsonConvert.DeserializeObject<ApiResponse>(result);
                }
                return response;
            }
            catch (WebException webException)
            {

                using (var resp = webException.Response)
                {
                    HttpWebResponse webResponse = (HttpWebResponse)resp;
                    if (webResponse != null)
                    {

                        if (webResponse.StatusCode == HttpStatusCode.Unauthorized)
                        {
                            response = new ApiResponse
                            {
                                isUnauthorized = true
                            };
                        }
                        else
                        {
                            using (var streamReader = new StreamReader(webResponse.GetResponseStream()))
                            {
                                string result = streamReader.ReadToEnd();

                                response = JsonConvert.DeserializeObject<ProductStockUpdateClass>(result);
                            }
                        }
                    }
                }
                if (response == null)
                    response = new ApiResponse();

                // Only a reply that is neither successful nor a 401 is logged, with its message
                // appended.
                if (!response.status && !response.isUnauthorized)
                    TelreVo.Common.AppLog.Error("TelreVoClass", "StartSendSetPosKey",
                        webException.ToString(), " :: " + response.message);

                return response;
            }
        }
        #endregion

        #region Rooms

        /// <summary>
        /// Syncs rooms page by page into the local store and returns a MethodResponse for the run.
        /// A full sync starts from CoreHelper.DefaultDateTime; an incremental one starts from the
        /// DAO's last room sync date. Each page of _limit rows is saved with SaveRooms, and a
        /// shorter page ends the run. With _isRemoveAllOldData, old rooms and tables are removed
        /// before the first page is saved. After the last page, ReceiveTablesList runs as a full
        /// sync before IsCopyRoomsTablesDataSuccessful is checked and the sync date is updated.
        /// </summary>
        public MethodResponse ReceiveRoomList(Int32 _limit,
            String _accessToken, String _mainUrl, String _headerName, String _headerValuePrefix,
            Boolean _isFullSync = false, Boolean _isRemoveAllOldData = false)
        {
            MethodResponse methodResponse = new MethodResponse();
            // Set when the last page starts the tables sync. The removal branches test it together
            // with isDateTimeMapped.
            bool isDataCopiedToMainTable = false;
            int offset;
            bool isAnyErrorOccurred = false;

            string errorMsg = string.Empty;

            // isDateTimeMapped stays true until the first non-empty page is handled. It marks that
            // page for both taking the server time and removing old data.
            Boolean isOldDataRemoved = false, isDateTimeMapped = true;
            DateTime lastSyncDate;
            // Server time taken before the first page's query, later stored as the sync date.
            // Changes made while later pages load are therefore requested again by the next
            // incremental sync.
            DateTime previousSyncdateTime = CoreHelper.DefaultDateTime;

            try
            {
                RoomDAO roomDAO = new RoomDAO();
                offset = 0;

                if (_isFullSync)
                    lastSyncDate = CoreHelper.DefaultDateTime;
                else
                    lastSyncDate = roomDAO.GetRoomLastSyncDate();

                while (true)
                {
                    // offset grows by _limit per page while lastSyncDate stays fixed for the run;
                    // the helper may still switch an incremental request to the default date.
                    RoomClass roomClass = StartReceiveRoomList(
                        lastSyncDate,
                        offset, _limit, _accessToken,
                        _mainUrl, _headerName, _headerValuePrefix,
                        _isFullSync);

                    if (roomClass == null)
                    {
                        methodResponse.Status = false;
                        return methodResponse;
                    }
                    if (roomClass.isUnauthorized)
                    {
                        methodResponse.IsUnauthorized = true;
                        return methodResponse;
                    }
                    if (!roomClass.status)
                    {
                        TelreVo.Common.AppLog.Error("TelreVoClass", "ReceiveRoomList",
                            "Error in getting Rooms : " +
                            "\terror code - " + roomClass.code +
                            " || error - " + roomClass.message, "");

                        methodResponse.Status = false;
                        methodResponse.Code = roomClass.code;
                        methodResponse.Message = roomClass.message;
                        return methodResponse;
                    }

                    IList<RoomDTO> roomList = roomClass.room_list;
                    // Only the first page's server time is kept; later pages leave it alone once
                    // isDateTimeMapped is false.
                    if (isDateTimeMapped)
                    {
                        previousSyncdateTime = roomClass.dateTimeBeforeQryExec;
                    }

                    // offset > 0 lets an empty page that follows full ones count as the final
                    // page. With _limit 50 and exactly 100 rooms, the request at offset 100
                    // returns 0 rows. It goes to the end-of-page branch and updates the sync date
                    // instead of being reported as empty data.
                    if (roomList != null && (roomList.Count > 0 || offset > 0))
                    /**************     RECEIVED DATA IS NOT EMPTY     *********************/
                    {
                        // Both branches call RemoveOldRoomAndTableData on the first page whenever
                        // _isRemoveAllOldData is set, full sync or not. They run before SaveRooms,
                        // so the first page is saved after the removal.
                        if (_isFullSync && _isRemoveAllOldData == true && isDateTimeMapped)
                        {
                            if (!isDataCopiedToMainTable)
                                isOldDataRemoved = roomDAO.RemoveOldRoomAndTableData();
                        }
                        else if (!_isFullSync && _isRemoveAllOldData == true && isDateTimeMapped)
                        {
                            if (!isDataCopiedToMainTable)
                                isOldDataRemoved = roomDAO.RemoveOldRoomAndTableData();
                        }

                        if (isDateTimeMapped) //Reset flag for next pages
                            isDateTimeMapped = false;

                        // The result is used as an error flag. True stops paging, skips the sync
                        // date update and makes the final Status false.
                        isAnyErrorOccurred = roomDAO.SaveRooms(roomList);
                        offset += _limit;

                        // Fewer rows than _limit means there are no more pages. For example, 120
                        // rooms with _limit 50 arrive as 50, 50 and 20, and the 20-row page ends
                        // the loop.
                        if (roomList.Count < _limit)
                        /*** END OF PAGE & NO ERROR OCCURRED ***/
                        {
                            if (!isAnyErrorOccurred)
                            {
                                // Without removal of old data, the sync date is written right
                                // away. Each of the two conditions pairs both values of
                                // _isFullSync, so only _isRemoveAllOldData decides between them.
                                if (!_isFullSync && !_isRemoveAllOldData || (_isFullSync && !_isRemoveAllOldData))
                                    roomDAO.UpdateSyncDateTime(previousSyncdateTime);
                                else if (!_isFullSync && _isRemoveAllOldData || (_isFullSync && _isRemoveAllOldData))
                                {
                                    // Tables are synced and the sync date written only when the
                                    // removal on the first page returned true.
                                    if (isOldDataRemoved)
                                    {
                                        // ReceiveTablesList is called with _isFullSync true and
                                        // _isRemoveAllOldData false. That call therefore neither
                                        // removes data nor calls back into ReceiveRoomList, so the
                                        // two methods nest at most one level.
                                        isDataCopiedToMainTable = true;
                                        //Also call for sync Tables
                                        MethodResponse tableMethodResponse = ReceiveTablesList(
                                                _limit, _accessToken, _mainUrl, _headerName, _headerValuePrefix, true);

                                        // An empty tables result is accepted, so rooms without
                                        // tables still finish. IsCopyRoomsTablesDataSuccessful
                                        // must return true before the room sync date is written.
                                        if (tableMethodResponse.Status || tableMethodResponse.IsEmptyDataFound)
                                        {
                                            if (roomDAO.IsCopyRoomsTablesDataSuccessful())
                                                roomDAO.UpdateSyncDateTime(previousSyncdateTime);
                                            else
                                            {
                                                methodResponse.Status = false;
                                                return methodResponse;
                                            }
                                        }
                                        else if (!tableMethodResponse.Status)
                                        {
                                            methodResponse.Status = false;
                                            return methodResponse;
                                        }
                                    }
                                }
                            }
                        }
                        else
                        /****************    PAGE IS NOT COMPLETE  *********************/
                        {
                            // A full page with no save error fetches the next offset; a save error
                            // falls through to break and ends the run with Status false.
                            if (!isAnyErrorOccurred)
                            {
                                continue;
                            }
                        }
                    }
                    else
                    /**************     RECEIVED NULL OR DATA COUNT IS ZERO     *********************/
                    {
                        // Reached for a null room_list or an empty first page. The sync date still
                        // moves to the server time. A total_count of 0 is returned as
                        // IsEmptyDataFound with Status false, so callers can tell an empty server
                        // list from a failure.
                        roomDAO.UpdateSyncDateTime(previousSyncdateTime);

                        //  Showing empty message when server does not find any result.
                        if (roomClass.total_count == 0)
                        {
                            methodResponse.Status = false;
                            methodResponse.IsEmptyDataFound = true;
                            return methodResponse;
                        }
                    }

                    // Every path that neither continues nor returns leaves the loop here, and the
                    // final Status then depends only on isAnyErrorOccurred.
                    break;
                }
            }
            catch (Exception exception)
            {
                // Any exception from the helper, the DAO or the tables sync gives Status false;
                // pages saved earlier are not undone by this method.
                isAnyErrorOccurred = true;
                TelreVo.Common.AppLog.Error("TelreVoClass", "ReceiveRoomList", exception.ToString(), "");
            }
            if (!isAnyErrorOccurred)
                methodResponse.Status = true;
            else
                methodResponse.Status = false;

            return methodResponse;
        }

        /// <summary>
        /// Fetches one page of rooms with the same retry rule as the POS module list, except that
        /// isFullSync skips the retry. A full sync already asks from CoreHelper.DefaultDateTime.
        /// For an incremental sync with a positive total_count at the stored date, the same offset
        /// and limit are requested again from the default date.
        /// </summary>
        private RoomClass StartReceiveRoomList(
                        DateTime lastSyncDate,
                        Int32 offset, Int32 limit,
                        string accessToken, string mainUrl, string headerName, string headerValuePrefix
            , Boolean isFullSync)
        {
            // Local to one call, so every page request of an incremental run can make its own
            // single retry.
            Boolean isLastSyncDateResetedToDefault = false;
            AllowSsl();
            while (true)
            {

                RoomClass roomClass = null;
                string ltsModifiedDateTime = lastSyncDate.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture).Trim();
                string qryStr = "api/v1/room/list?_format=json&" +
                                    "fromDate=" + ltsModifiedDateTime +
                                     "&offset=" + offset.ToString().Trim() +
                                     "&limit=" + limit.ToString().Trim();
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(mainUrl + qryStr);
                request.Method = CoreConstants.HTTP_REQUEST_METHOD_GET;

                try
                {
                    // Setting api key header
                    request.Headers.Add(headerName, headerValuePrefix +
                        " " + accessToken.Trim());

                    HttpWebResponse response = (HttpWebResponse)request.GetResponse();

                    using (var streamReader = new StreamReader(response.GetResponseStream()))
                    {
                        string result = streamReader.ReadToEnd();
                        roomClass = JsonConvert.DeserializeObject<RoomClass>(result);
                        // total_count is read first, so a body that deserializes to null throws a
                        // NullReferenceException here; ReceiveRoomList catches it and returns
                        // Status false.
                        if (roomClass.total_count > 0 && !isFullSync && !isLastSyncDateResetedToDefault)
                        {
                            lastSyncDate = CoreHelper.DefaultDateTime;
                            isLastSyncDateResetedToDefault = true;
                            continue;
                        }
                    }
                    return roomClass;
                }
                catch (WebException webException)
                {
                    using (var resp = webException.Response)
                    {
                        HttpWebResponse response = (HttpWebResponse)resp;
                        if (response != null)
                        {

                            if (response.StatusCode == HttpStatusCode.Unauthorized)
                            {
                                roomClass = new RoomClass
                                {
                                    isUnauthorized = true
                                };
                            }
                            else
                            {
                                using (var streamReader = new StreamReader(response.GetResponseStream()))
                                {
                                    string result = streamReader.ReadToEnd();

                                    roomClass = JsonConvert.DeserializeObject<RoomClass>(result);
                                }

                                // Non-401 error bodies are logged along with the exception, and
                                // ReceiveRoomList then reads the body's status, code and message.
                                TelreVo.Common.AppLog.Error(
                                        "TelreVoClass", "StartReceiveRoomList",
                                        webException.ToString(), "");
                            }
                        }
                    }
                    // A missing response yields a new RoomClass, whose flags ReceiveRoomList
                    // checks next.
                    if (roomClass == null)
                        roomClass = new RoomClass();

                    return roomClass;
                }
            }
        }
        #endregion

        #region Tables

        /// <summary>
        /// Syncs tables page by page like ReceiveRoomList, using SaveTables and the table sync
        /// date. Old data is removed only for an incremental run with _isRemoveAllOldData. In that
        /// case a full room sync runs right after the removal, before the first table page is
        /// saved. The table sync date is then written only if IsCopyRoomsTablesDataSuccessful
        /// returns true. A full run never removes data here.
        /// </summary>
        public MethodResponse ReceiveTablesList(Int32 _limit,
           String _accessToken, String _mainUrl, String _headerName, String _headerValuePrefix,
           Boolean _isFullSync = false, Boolean _isRemoveAllOldData = false)

        {
            MethodResponse methodResponse = new MethodResponse();
            // Set after the nested room sync; removal is only tried on the first page, while
            // isDateTimeMapped is still true.
            bool isDataCopiedToMainTable = false;
            int offset;
            bool isAnyErrorOccurred = false;

            string errorMsg = string.Empty;

            Boolean isOldDataRemoved = false, isDateTimeMapped = true;
            DateTime lastSyncDate;
            DateTime previousSyncdateTime = CoreHelper.DefaultDateTime;

            try
            {
                TableDAO tableDAO = new TableDAO();
                offset = 0;

                if (_isFullSync)
                    lastSyncDate = CoreHelper.DefaultDateTime;
                else
                    lastSyncDate = tableDAO.GetTableLastSyncDate();

                while (true)
                {
                    TableClass tableClass = StartReceiveTablesList(
                        lastSyncDate,
                        offset, _limit, _accessToken,
                        _mainUrl, _headerName, _headerValuePrefix,
                        _isFullSync);

                    if (tableClass == null)
                    {
                        methodResponse.Status = false;
                        return methodResponse;
                    }
                    if (tableClass.isUnauthorized)
                    {
                        methodResponse.IsUnauthorized = true;
                        return methodResponse;
                    }
                    if (!tableClass.status)
                    {
                        TelreVo.Common.AppLog.Error("TelreVoClass", "ReceiveTablesList",
                            "Error in getting Tables : " +
                            "\terror code - " + tableClass.code +
                            " || error - " + tableClass.message, "");

                        methodResponse.Status = false;
                        methodResponse.Code = tableClass.code;
                        methodResponse.Message = tableClass.message;
                        return methodResponse;
                    }

                    IList<TableDTO> tableList = tableClass.table_list;
                    if (isDateTimeMapped)
                    {
                        // Only the first page's server time is kept, as in ReceiveRoomList.
                        previousSyncdateTime = tableClass.dateTimeBeforeQryExec;
                    }

                    // Same page test as for rooms: an empty page counts as the last page once
                    // offset is past 0.
                    if (tableList != null && (tableList.Count > 0 || offset > 0))
                    /**************     RECEIVED DATA IS NOT EMPTY     *********************/
                    {
                        // A RoomDAO is created for each non-empty page. The removal and the later
                        // copy check both use it, and the copy check uses the instance from the
                        // final page.
                        RoomDAO roomDAO = new RoomDAO();
                        if (!_isFullSync && _isRemoveAllOldData == true && isDateTimeMapped)
                        {
                            if (!isDataCopiedToMainTable)
                                isOldDataRemoved = roomDAO.RemoveOldRoomAndTableData();

                            if (isOldDataRemoved)
                            {
                                isDataCopiedToMainTable = true;
                                //Also call for sync Rooms
                                MethodResponse roomMethodResponse = ReceiveRoomList(
                                        _limit, _accessToken, _mainUrl, _headerName, _headerValuePrefix, true); //need to pass true since always full type of sync will be called for it

                                // The room sync's IsEmptyDataFound result is accepted, so having
                                // no rooms does not stop the table sync.
                                if (!roomMethodResponse.Status && !roomMethodResponse.IsEmptyDataFound)
                                {
                                    methodResponse.Status = false;
                                    return methodResponse;
                                }
                            }
                        }

                        if (isDateTimeMapped) //Reset flag for next pages
                            isDateTimeMapped = false;

                        // As with SaveRooms, a true result is treated as an error.
                        isAnyErrorOccurred = tableDAO.SaveTables(tableList);
                        offset += _limit;

                        if (tableList.Count < _limit)
                        /*** END OF PAGE & NO ERROR OCCURRED ***/
                        {
                            if (!isAnyErrorOccurred)
                            {
                                // Full syncs and runs without removal write the table sync date
                                // directly. This is the path taken when ReceiveRoomList calls in
                                // with _isFullSync true.
                                if (_isFullSync || !_isRemoveAllOldData)
                                    tableDAO.UpdateSyncDateTime(previousSyncdateTime);
                                else
                                {
                                    // With removal requested, the date is written only if the
                                    // removal returned true and the copy check passes; otherwise
                                    // the stored date stays as it was.
                                    if (isOldDataRemoved)
                                    {
                                        if (roomDAO.IsCopyRoomsTablesDataSuccessful())
                                            tableDAO.UpdateSyncDateTime(previousSyncdateTime);
                                        else
                                        {
                                            methodResponse.Status = false;
                                            return methodResponse;
                                        }
                                    }
                                }
                            }
                        }
                        else
                        /****************    PAGE IS NOT COMPLETE  *********************/
                        {
                            // A full page with no save error requests the next offset.
                            if (!isAnyErrorOccurred)
                            {
                                continue;
                            }
                        }
                    }
                    else
                    /**************     RECEIVED NULL OR DATA COUNT IS ZERO     *********************/
                    {
                        // As for rooms, a null table_list or an empty first page still advances
                        // the sync date. A total_count of 0 is reported as IsEmptyDataFound, which
                        // ReceiveRoomList accepts.
                        tableDAO.UpdateSyncDateTime(previousSyncdateTime);

                        //  Showing empty message when server does not find any result.
                        if (tableClass.total_count == 0)
                        {
                            methodResponse.Status = false;
                            methodResponse.IsEmptyDataFound = true;
                            return methodResponse;
                        }
                    }

                    break;
                }
            }
            catch (Exception exception)
            {
                // Exceptions from the helper, either DAO or the nested room sync end the run with
                // Status false.
                isAnyErrorOccurred = true;
                TelreVo.Common.AppLog.Error("TelreVoClass",
                    "ReceiveTablesList", exception.ToString(), "");
            }
            if (!isAnyErrorOccurred)
                methodResponse.Status = true;
            else
                methodResponse.Status = false;

            return methodResponse;
        }
        #endregion
    }
}
