/*
 * Pushes application logs and waste records to a remote REST API, and pulls product stock, order
 * handling info and license validation results from it, using HttpWebRequest with an auth header
 * built from a prefix and an access token. Each Start method makes one HTTP call. It turns an HTTP
 * 401 into a result flagged isUnauthorized, an error response body into the same DTO deserialized
 * from that body, and a failure with no response into an empty DTO. The public wrappers call
 * these, log failures through AppLog and map outcomes onto a MethodResponse with Status,
 * IsUnauthorized, IsEmptyDataFound, Code and Message. The data to send and the sync watermarks
 * come from WasteDAO and AllProductStockDAO, which the wrappers create on each call.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Reflection;
using System.Text;

using TelreVo.Common;
using TelreVo.DTO;
using TelreVo.DAO;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using PTEntityModel;

namespace TelreVo
{
    public partial class TelreVoClass
    {
        /// <summary>
        /// Shared instance field; none of the methods shown here read it, because each one takes
        /// its own token parameter.
        /// </summary>
        private string _accessToken = String.Empty;
        /// <summary>
        /// Default page size of 2. SendWaste and ReceiveAllProductStockList declare a parameter
        /// with the same name, which shadows this field inside them.
        /// </summary>
        private int _limit = 2;
        /// <summary>
        /// Instance-level list of check-in/out DTOs; it starts empty and no method shown here fills
        /// or reads it.
        /// </summary>
        IList<CheckInOutDTO> CheckInOutReceivedList = new List<CheckInOutDTO>();

        /// <summary>
        /// Posts one application log payload as JSON and returns the server's ApiResponse. A 401
        /// becomes isUnauthorized, and other HTTP errors are read from the error body. The request
        /// stream is opened and written before the try, so a connection failure at that point is
        /// thrown to the caller instead of being turned into a response.
        /// </summary>
        private ApiResponse StartSendClientAppLog(int _posID, AppLogDTOClass appLogForSync, string accessToken,
                                                           string mainUrl,
                                                           string headerName, string headerValuePrefix)
        {
            AllowSsl();
            ApiResponse apiResponse = null;
            string urlTail = "api/v1/pos/log/details";
            // The path is appended directly, so mainUrl must already end with a slash for the URL
            // to be well formed.
            var httpWebRequest = (HttpWebRequest)WebRequest.Create(mainUrl + urlTail);
            httpWebRequest.Method = "POST";

            // Dates are serialized as "yyyy-MM-dd HH:mm:ss" in the invariant culture, so the
            // machine's regional settings never change the wire format.
            var serializedPostData = JsonConvert.SerializeObject(appLogForSync, Newtonsoft.Json.Formatting.None,
                   new JsonConverter[] {
                    new IsoDateTimeConverter () {
                        DateTimeFormat = "yyyy-MM-dd HH:mm:ss",
                        Culture = CultureInfo.InvariantCulture
                    }
                   });

            byte[] post = Encoding.UTF8.GetBytes(serializedPostData);
            httpWebRequest.ContentType = "application/json";
            // ContentLength must be set before GetRequestStream; it is the UTF-8 byte count, not
            // the character count, so non-ASCII text is sized correctly.
            httpWebRequest.ContentLength = post.Length;
            // The header value is the prefix, one space and the trimmed token; for example, prefix
            // "Bearer" and token " abc " give "Bearer abc".
            httpWebRequest.Headers.Add(headerName, headerValuePrefix + " " + accessToken.Trim());

            Stream requestStream = httpWebRequest.GetRequestStream();
            requestStream.Write(post, 0, post.Length);

            try
            {
                var response = (HttpWebResponse)httpWebRequest.GetResponse();
                //The following code gets the response
                using (var streamReader = new StreamReader(response.GetResponseStream()))
                {
                    var receiveResult = streamReader.ReadToEnd();
                    // On the success path no empty object is substituted, so an empty or "null"
                    // body makes this method return null and callers must allow for that.
                    apiResponse = JsonConvert.DeserializeObject<ApiResponse>(receiveResult);
                }

                return apiResponse;
            }
            catch (WebException ex)
            {
                // ex.Response is null when the server never answered (DNS, timeout, refused
                // connection); only then does apiResponse stay null here.
                using (WebResponse webResponse = ex.Response)
                {
                    var httpResponse = (HttpWebResponse)webResponse;
                    if (httpResponse != null)
                    {
                        // A 401 short-circuits body parsing so that callers can detect an expired
                        // token through the isUnauthorized flag.
                        if (httpResponse.StatusCode == HttpStatusCode.Unauthorized)
                        {
                            apiResponse = new ApiResponse
                            {
                                isUnauthorized = true
                            };
                        }
                        else
                        {
                            // Other HTTP errors carry the API's own JSON error body, which is
                            // deserialized so that status, code and message reach the caller.
                            using (var streamReader = new StreamReader(httpResponse.GetResponseStream()))
                            {
                                var receiveResult = streamReader.ReadToEnd();
                                apiResponse = JsonConvert.DeserializeObject<ApiResponse>(receiveResult);
                            }
                        }
                    }
                }
                // Guarantees a non-null result on every WebException path, including when there
                // was no response at all or the error body deserialized to null.
                if (apiResponse == null)
                {
                    apiResponse = new ApiResponse();
                }
                // Only genuine failures are logged; an unauthorized result or an error body that
                // still reports status true is returned silently.
                if (apiResponse.status || apiResponse.isUnauthorized)
                {
                }
                else
                {
                    AppLog.Error(MethodBase.GetCurrentMethod().DeclaringType.Name,
                        MethodBase.GetCurrentMethod().Name,
                        ex.ToString(), "");
                }
                return apiResponse;
            }
        }

        /// <summary>
        /// Sends one batch of pending waste products and updates their sync bookkeeping. The DAO
        /// picks rows using the limit, the maximum attempt count and the attempt window in hours.
        /// Status is explicitly set to true only when saving the sync data returns false and the
        /// server reported success; when the save returns true, Status is left as MethodResponse
        /// created it. Any exception, including request-stream failures thrown by StartSendWaste,
        /// is caught here, logged, and gives Status false.
        /// </summary>
        public MethodResponse SendWaste(int _limit, int _maxAttempt, int _attemptDurationInHours, string _accessToken,
                                                   string _mainUrl, string _headerName, string _headerValuePrefix, bool _isFullSync = false)
        {
            var response = new MethodResponse();
            WasteReponse wasteResponse = null;

            try
            {

                var objWaste = new WasteDAO();

                // When the DAO returns null, none of the branches below run and the freshly
                // created response is returned unchanged.
                var dataToSend = objWaste.GetWasteData(_limit, _maxAttempt, _attemptDurationInHours);
             
                if (dataToSend != null)
                {
                    // A null wasteProductsData would throw here and end up in the catch block
                    // below as Status false.
                    if (dataToSend.wasteProductsData.Count > 0)
                    {
                        wasteResponse = StartSendWaste(dataToSend, _accessToken, _mainUrl, _headerName, _headerValuePrefix);

                        // A null result means the success body deserialized to nothing; it is
                        // treated as a failure without logging.
                        if (wasteResponse == null)
                        {
                            response.Status = false;
                        }
                        else if (wasteResponse.isUnauthorized)
                        {
                            // Status is not touched here; callers are expected to check
                            // IsUnauthorized and refresh the token.
                            response.IsUnauthorized = true;
                        }
                        else if (wasteResponse != null)
                        {
                            //Update the attempt counts for document received for sync
                            if (!objWaste.SaveWasteSyncData(wasteResponse, wasteResponse.saved_waste_product_ids, _maxAttempt, dataToSend.wasteProductsData))
                            {
                                // The save call records which product ids the server accepted and
                                // the attempt counts; its return value, not the server status
                                // alone, decides whether this result mapping runs.
                                if (wasteResponse.status)
                                    response.Status = true;
                                else
                                {
                                    AppLog.Error(MethodBase.GetCurrentMethod().DeclaringType.Name,
                                    MethodBase.GetCurrentMethod().Name,
                                        "Error in send Waste : " +
                                        "\terror code - " + wasteResponse.code +
                                        " || error - " + wasteResponse.message, "");
                                    // The server's code and message are copied so that the caller
                                    // can report the API's own error.
                                    response.Status = false;
                                    response.Code = wasteResponse.code;
                                    response.Message = wasteResponse.message;
                                }
                            }
                            else
                            {
                            }
                        }
                        else
                        {
                        }
                    }
                    else if (dataToSend.wasteProductsData.Count == 0)
                    {
                        // An empty batch is reported as Status false plus IsEmptyDataFound, so
                        // callers can tell "nothing to send" apart from a real error.
                        response.Status = false;
                        response.IsEmptyDataFound = true;
                    }
                    else
                    {
                    }
                }

                return response;
            }
            catch (Exception ex)
            {
                AppLog.Error(MethodBase.GetCurrentMethod().DeclaringType.Name,
                    MethodBase.GetCurrentMethod().Name,
                    ex.ToString(), "");
                response.Status = false;
                return response;
            }
        }

        /// <summary>
        /// Posts a waste batch as JSON and returns WasteReponse. It follows the same request and
        /// error mapping as StartSendClientAppLog, and it is also public.
        /// </summary>
        public WasteReponse StartSendWaste(WasteDTOClass wasteForSync, string accessToken,
                                                            string mainUrl,
                                                            string headerName, string headerValuePrefix)
        {
            AllowSsl();
            WasteReponse apiResponse = null;
            string urlTail = "api/v1/waste/products/sync";
            var httpWebRequest = (HttpWebRequest)WebRequest.Create(mainUrl + urlTail);
            httpWebRequest.Method = "POST";
            // Uses the same invariant "yyyy-MM-dd HH:mm:ss" date format as the log upload, so both
            // payloads match.
            var serializedPostData = JsonConvert.SerializeObject(wasteForSync, Newtonsoft.Json.Formatting.None,
                   new JsonConverter[] {
                    new IsoDateTimeConverter () {
                        DateTimeFormat = "yyyy-MM-dd HH:mm:ss",
                        Culture = CultureInfo.InvariantCulture
                    }
                   });

            byte[] post = Encoding.UTF8.GetBytes(serializedPostData);
            httpWebRequest.ContentType = "application/json";
            httpWebRequest.ContentLength = post.Length;
            httpWebRequest.Headers.Add(headerName, headerValuePrefix + " " + accessToken.Trim());

            Stream requestStream = httpWebRequest.GetRequestStream();
            requestStream.Write(post, 0, post.Length);

            try
            {
                var response = (HttpWebResponse)httpWebRequest.GetResponse();
                //The following code gets the response
                using (var streamReader = new StreamReader(response.GetResponseStream()))
                {
                    var receiveResult = streamReader.ReadToEnd();
                    apiResponse = JsonConvert.DeserializeObject<WasteReponse>(receiveResult);
                }

                return apiResponse;
            }
            catch (WebException ex)
            {
                using (WebResponse webResponse = ex.Response)
                {
                    var httpResponse = (HttpWebResponse)webResponse;
                    if (httpResponse != null)
                    {
                        if (httpResponse.StatusCode == HttpStatusCode.Unauthorized)
                        {
                            apiResponse = new WasteReponse
                            {
                                isUnauthorized = true
                            };
                        }
                        else
                        {
                            // On a non-401 HTTP error, the full serialized payload is written to
                            // the info log before the error body is read, so the rejected request
                            // can be inspected.
                            AppLog.Info("Send Customer Data: " + serializedPostData);
                            using (var streamReader = new StreamReader(httpResponse.GetResponseStream()))
                            {
                                var receiveResult = streamReader.ReadToEnd();
                                apiResponse = JsonConvert.DeserializeObject<WasteReponse>(receiveResult);
                            }
                        }
                    }
                }
                // An empty WasteReponse is returned when the server gave no response, so SendWaste
                // does not get null on this path.
                if (apiResponse == null)
                {
                    apiResponse = new WasteReponse();
                }
                if (apiResponse.status || apiResponse.isUnauthorized)
                {
                }
                else
                {
                    AppLog.Error(MethodBase.GetCurrentMethod().DeclaringType.Name,
                        MethodBase.GetCurrentMethod().Name,
                        ex.ToString(), "");
                }
                return apiResponse;
            }
        }

        /// <summary>
        /// Pulls product stock page by page starting from a watermark date and saves each page,
        /// advancing the stored watermark only when all pages were saved. Early returns cover a
        /// null page, a 401, a server-side failure, and the case where the server has no stock at
        /// all. Otherwise Status ends true only if no save or exception set isErrorOccured.
        /// </summary>
        public MethodResponse ReceiveAllProductStockList(int _limit, string _accessToken,
                                                                  string _mainUrl, string _headerName, string _headerValuePrefix, bool _isFullSync = false)
        {
            var response = new MethodResponse();
            var isErrorOccured = false;
            var allProductStockList = string.Empty;
            // Makes sure the watermark is taken from the first page only, so later pages cannot
            // move it forward.
            var captureFirstRun = true;
            // Holds the server's pre-query timestamp, which is stored as the next watermark after
            // a successful run.
            DateTime syncTill = CoreHelper.DefaultDateTime;

            try
            {
                var objAllProductStock = new AllProductStockDAO();
                var offset = 0;

                // A full sync starts from CoreHelper.DefaultDateTime so the server returns
                // everything; otherwise only changes since the stored date are requested.
                var lastSyncDate = _isFullSync ? CoreHelper.DefaultDateTime : objAllProductStock.GetAllProductStockLastSyncDate();

                while (true)
                {
                    // The same lastSyncDate is sent on every page; only the offset changes between
                    // requests.
                    AllProductStockClass apiResponse = StartReceiveAllProductStockList(lastSyncDate, offset, _limit,
                                          _accessToken, _mainUrl, _headerName, _headerValuePrefix);


                    // A null page means an empty success body; the run stops without touching the
                    // watermark.
                    if (apiResponse == null)
                    {
                        response.Status = false;
                        return response;
                    }
                    else if (apiResponse.isUnauthorized)
                    {
                        response.IsUnauthorized = true;
                        return response;
                    }
                    else if (!apiResponse.status)
                    {
                        AppLog.Error(MethodBase.GetCurrentMethod().DeclaringType.Name,
                        MethodBase.GetCurrentMethod().Name,
                            "Error in getting All Product Stock : " +
                            "\terror code - " + apiResponse.code +
                            " || error - " + apiResponse.message, "");
                        response.Status = false;
                        response.Code = apiResponse.code;
                        response.Message = apiResponse.message;
                        return response;
                    }
                    else
                    {
                        // The server's dateTimeBeforeQryExec from the first page becomes the
                        // watermark, so the stored date is when the first query began, not when
                        // the client finished.
                        IList<ProductStockDTO> itemList = apiResponse.product_stock_info;

                        if (captureFirstRun)
                        {
                            syncTill = apiResponse.dateTimeBeforeQryExec;
                            captureFirstRun = false;
                        }

                        if (itemList != null && itemList.Count > 0)
                        {
                            // SaveAllProductStock returns true on error; its result overwrites the
                            // flag for each page, and a page that fails stops the loop before the
                            // next save.
                            isErrorOccured = objAllProductStock.SaveAllProductStock(itemList);

                            ///Stop, logically there are no more data to fetch
                            offset = offset + _limit;
                            // A page shorter than the limit is the last one. For example, with
                            // limit 100 and 250 rows, the pages at offsets 0, 100 and 200 return
                            // 100, 100 and 50 rows, and the 50-row page ends the loop.
                            if (itemList.Count < _limit)
                            {
                                ///Update the sync date time
                                if (!isErrorOccured)
                                {
                                    // The watermark advances only if this final page was saved; an
                                    // earlier failed full page would already have left the loop.
                                    objAllProductStock.UpdateSyncDateTime(syncTill);
                                }
                                break;
                            }
                            else
                            {
                                // A failed full page stops paging without updating the watermark,
                                // so the next run re-requests from the old date.
                                if (isErrorOccured) break;
                                else continue;
                            }
                        }
                        else
                        {
                            // An empty page is reached only after every earlier page saved without
                            // error, for example at offset 200 when exactly 200 rows exist, so the
                            // watermark is advanced here.
                            objAllProductStock.UpdateSyncDateTime(syncTill);

                            //No product stock found
                            if (apiResponse.total_count == 0)
                            {
                                // When the server reports a total of zero, the run returns Status
                                // false with IsEmptyDataFound after the watermark has already been
                                // updated.
                                response.Status = false;
                                response.IsEmptyDataFound = true;
                                return response;
                            }

                            break;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception, including one thrown by the DAO or the request setup, marks the
                // run as failed.
                isErrorOccured = true;
                TelreVo.Common.AppLog.Error(MethodBase.GetCurrentMethod().DeclaringType.Name,
                    MethodBase.GetCurrentMethod().Name,
                    ex.ToString(), "");
            }

            // This is reached after a break or an exception; Status is true only if the last save
            // and the whole loop raised no error.
            if (!isErrorOccured) response.Status = true;
            else response.Status = false;
            return response;
        }

        /// <summary>
        /// Fetches one page of product stock changed since lastSyncDate. The date, offset and limit
        /// go into the query string, and HTTP errors are mapped onto an AllProductStockClass.
        /// </summary>
        private AllProductStockClass StartReceiveAllProductStockList(DateTime lastSyncDate, int offset, int limit,
                                                        string accessToken, string mainUrl,
                                                        string headerName, string headerValuePrefix)
        {
            AllowSsl();
            AllProductStockClass apiResponse = null;
            // The date is formatted in the invariant culture with the same "yyyy-MM-dd HH:mm:ss"
            // pattern the upload methods use.
            string urltail = "api/v1/allproductstock/list?_format=json&fromDate="
                                + lastSyncDate.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture).Trim()
                                + "&offset=" + offset.ToString().Trim()
                                + "&limit=" + limit.ToString().Trim();

            var httpWebRequest = (HttpWebRequest)WebRequest.Create(mainUrl + urltail);
            httpWebRequest.Method = "GET";

            try
            {
                // The auth header is added inside the try, unlike the POST methods, because a GET
                // has no request body to write first.
                httpWebRequest.Headers.Add(headerName, headerValuePrefix + " " + accessToken.Trim());
                var response = (HttpWebResponse)httpWebRequest.GetResponse();
                //The following code gets the response
                using (var streamReader = new StreamReader(response.GetResponseStream()))
                {
                    var receiveResult = streamReader.ReadToEnd();
                    apiResponse = JsonConvert.DeserializeObject<AllProductStockClass>(receiveResult);
                }

                return apiResponse;
            }
            catch (WebException ex)
            {
                using (WebResponse webResponse = ex.Response)
                {
                    var httpResponse = (HttpWebResponse)webResponse;
                    if (httpResponse != null)
                    {
                        if (httpResponse.StatusCode == HttpStatusCode.Unauthorized)
                        {
                            apiResponse = new AllProductStockClass
                            {
                                isUnauthorized = true
                            };
                        }
                        else
                        {
                            using (var streamReader = new StreamReader(httpResponse.GetResponseStream()))
                            {
                                var receiveResult = streamReader.ReadToEnd();
                                apiResponse = JsonConvert.DeserializeObject<AllProductStockClass>(receiveResult);
                            }

                            // Non-401 HTTP errors are logged here after the body is parsed, so the
                            // caller also logs the server's code and message separately.
                            AppLog.Error(MethodBase.GetCurrentMethod().DeclaringType.Name,
                                       MethodBase.GetCurrentMethod().Name,
                               ex.ToString(), "");
                        }

                    }
                }
                // Returning an empty object instead of null when there was no response lets
                // ReceiveAllProductStockList take its failure branches instead of its null branch.
                if (apiResponse == null)
                {
                    apiResponse = new AllProductStockClass();
                }
                return apiResponse;
            }
        }

        /// <summary>
        /// Looks up handling info for one receipt number and returns the raw response object. It
        /// only logs server-reported failures. The result can be null, either from an empty success
        /// body or from an exception thrown before a response was assigned, so callers must check
        /// for null before reading isUnauthorized or status.
        /// </summary>
        public OrderHandlerInfoClass ReceiveOrderHandlingInfo(string _orderNumber, string _accessToken,
                                                                  string _mainUrl, string _headerName, string _headerValuePrefix)
        {
            OrderHandlerInfoClass apiResponse = null;
            try
            {
                apiResponse = StartReceiveOrderHandlingInfo(_orderNumber, _accessToken, _mainUrl, _headerName, _headerValuePrefix);
                // A null result is passed straight back without logging.
                if (apiResponse == null) return apiResponse;
                if (apiResponse.isUnauthorized)
                {
                    return apiResponse;
                }
                // A failed lookup is logged but still returned, so callers can read code and
                // message themselves.
                if (!apiResponse.status)
                {
                    AppLog.Error(MethodBase.GetCurrentMethod().DeclaringType.Name,
                    MethodBase.GetCurrentMethod().Name,
                        "Error in getting order info : " +
                        "\terror code - " + apiResponse.code +
                        " || error - " + apiResponse.message, "");
                }
            }
            catch (Exception ex)
            {
                // A null orderNumber or token throws inside the Start method and is caught here,
                // leaving apiResponse null.
                TelreVo.Common.AppLog.Error(MethodBase.GetCurrentMethod().DeclaringType.Name,
                    MethodBase.GetCurrentMethod().Name,
                    ex.ToString(), "");
            }
            return apiResponse;
        }

        /// <summary>
        /// Performs the GET for one order. The receipt number is trimmed and appended to the query
        /// string as it is, and errors follow the same 401, error-body and empty-object mapping as
        /// the stock fetch.
        /// </summary>
        public OrderHandlerInfoClass StartReceiveOrderHandlingInfo(string orderNumber, string accessToken,
                                                        string mainUrl, string headerName, string headerValuePrefix)
        {
            AllowSsl();
            OrderHandlerInfoClass apiResponse = null;
            string urltail = "api/v1/orderhandling/info?_format=json&receiptNumber="
                                + orderNumber.Trim();

            var httpWebRequest = (HttpWebRequest)WebRequest.Create(mainUrl + urltail);
            httpWebRequest.Method = "GET";

            try
            {
                httpWebRequest.Headers.Add(headerName, headerValuePrefix + " " + accessToken.Trim());
                var response = (HttpWebResponse)httpWebRequest.GetResponse();
                //The following code gets the response
                using (var streamReader = new StreamReader(response.GetResponseStream()))
                {
                    var receiveResult = streamReader.ReadToEnd();
                    apiResponse = JsonConvert.DeserializeObject<OrderHandlerInfoClass>(receiveResult);
                }

                return apiResponse;
            }
            catch (WebException ex)
            {
                using (WebResponse webResponse = ex.Response)
                {
                    var httpResponse = (HttpWebResponse)webResponse;
                    if (httpResponse != null)
                    {
                        if (httpResponse.StatusCode == HttpStatusCode.Unauthorized)
                        {
                            apiResponse = new OrderHandlerInfoClass
                            {
                                isUnauthorized = true
                            };
                        }
                        else
                        {
                            using (var streamReader = new StreamReader(httpResponse.GetResponseStream()))
                            {
                                var receiveResult = streamReader.ReadToEnd();
                                apiResponse = JsonConvert.DeserializeObject<OrderHandlerInfoClass>(receiveResult);
                            }
                            AppLog.Error(MethodBase.GetCurrentMethod().DeclaringType.Name,
                                       MethodBase.GetCurrentMethod().Name,
                                ex.ToString(), "");
                        }

                    }
                }
                if (apiResponse == null)
                {
                    apiResponse = new OrderHandlerInfoClass();
                }
                return apiResponse;
            }
        }
        /// <summary>
        /// Validates a license key and POS key against the server using a form-encoded POST. Unlike
        /// the other calls, every failure, including one while opening or writing the request
        /// stream, ends as a LicenseResponseClass. An unexpected exception becomes status false
        /// with the exception message as the only entry of the message array.
        /// </summary>
        public LicenseResponseClass VerifyMultiLicense(string _licenseKey, string _posKey, string _mainUrl, string _headerName,
                                                                string _headerValuePrefix, string _accessToken)
        {
            LicenseResponseClass response = null;

            try
            {
                AllowSsl();
                // Both keys are trimmed and concatenated without URL encoding, so they are sent
                // exactly as given.
                var postData = "licenseKey=" + _licenseKey.Trim() + "&posKey=" + _posKey.Trim();
                byte[] data = Encoding.UTF8.GetBytes(postData);
                string strResult = string.Empty;
                string urlTail = "api/v2/license/validate";
                // mainUrl is trimmed here, unlike the other methods, so surrounding whitespace in
                // the configured base URL does not break this call.
                var request = (HttpWebRequest)WebRequest.Create(_mainUrl.Trim() + urlTail);
                request.Method = "POST";
                request.ContentType = "application/x-www-form-urlencoded";
                request.ContentLength = data.Length;
                request.Headers.Add(_headerName, _headerValuePrefix + " " + _accessToken.Trim());
                Stream stream = request.GetRequestStream();
                stream.Write(data, 0, data.Length);
                // The inner try handles HTTP-level WebExceptions from GetResponse, while the outer
                // catch below handles anything else.
                try
                {
                    WebResponse webResonse = request.GetResponse();

                    using (Stream answer = webResonse.GetResponseStream())
                    {
                        // If the response stream is null, response stays null and the method
                        // returns null from the success path.
                        if (answer != null)
                        {
                            using (StreamReader sr = new StreamReader(answer))
                            {
                                var receiveResult = sr.ReadToEnd();
                                response = JsonConvert.DeserializeObject<LicenseResponseClass>(receiveResult);
                            }
                        }
                    }
                    // An empty success body can also deserialize to null here, so callers must
                    // handle a null result.
                    return response;
                }
                catch (WebException ex)
                {
                    using (WebResponse webResponse = ex.Response)
                    {
                        var httpResponse = (HttpWebResponse)webResponse;

                        if (httpResponse != null)
                        {
                            if (httpResponse.StatusCode == HttpStatusCode.Unauthorized)
                            {
                                response = new LicenseResponseClass
                                {
                                    isUnauthorized = true
                                };
                            }
                            else
                            {
                                using (var streamReader = new StreamReader(httpResponse.GetResponseStream()))
                                {
                                    var receiveResult = streamReader.ReadToEnd();
                                    response = JsonConvert.DeserializeObject<LicenseResponseClass>(receiveResult);
                                }
                            }
                        }
                    }
                    // Makes sure a missing response on the WebException path yields an empty
                    // object, not null.
                    if (response == null)
                    {
                        response = new LicenseResponseClass();
                    }
                    return response;
                }
            }
            catch (Exception ex)
            {
                // The exception message is wrapped in a one-element array because message is a
                // string array on this response type.
                response = new LicenseResponseClass
                {
                    status = false,
                    message = new string[] { ex.Message }
                };
                return response;
            }
        }
    }
}
