/*
 * Synchronises local data with a remote REST API over HttpWebRequest. It pulls tables, parked
 * orders, departments and per-product department stock, and it pushes parked orders and a checkout
 * status. Each Start… method builds the request URL by appending a relative path and query string
 * to mainUrl, sends the token in a configurable header and deserializes the JSON body into a
 * response class. On a WebException, an HTTP 401 becomes an object flagged isUnauthorized, and any
 * other HTTP error body is deserialized into the same class and logged. The public wrappers turn
 * those objects into a MethodResponse, and the paged receivers save each page through a DAO before
 * advancing the stored sync date.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using System.Net;
using Newtonsoft.Json;
using System.Data.Entity;

using Newtonsoft.Json.Converters;
using TelreVo.DAO;
using TelreVo.DTO;
using TelreVo.Common;
using System.Data;
using System.Globalization;
using System.Net.Security;

namespace TelreVo
{
    public partial class TelreVoClass
    {
        #region Properties
        /// <summary>
        /// Fetches one page of tables changed since lastSyncDate. On an incremental run (isFullSync
        /// false), if the first response reports total_count &gt; 0, the method discards that
        /// response, resets the date to CoreHelper.DefaultDateTime and asks again. For example, if
        /// the first call returns total_count 3, the second call asks for everything from the
        /// default date, and its result is returned whatever its count. On a full sync, or when the
        /// first count is 0, the first response is returned directly.
        /// </summary>
        TableClass StartReceiveTablesList(DateTime lastSyncDate, int offset, int limit, string accessToken,
                                     string mainUrl, string headerName, string headerValuePrefix, bool isFullSync)
        {
            // Set once the date has been reset, so the loop makes at most two requests.
            bool isLastSyncDateResetedToDefault = false;
            AllowSsl();
            while (true)
            {
                TableClass tableClass = null;
                // The date is formatted with the invariant culture and a 24-hour pattern, so the
                // machine's regional settings cannot change the separators or digits the server
                // receives. Offset and limit are passed as given.
                string url = "api/v1/table/list?" + "_format=json" +
                    "&fromDate=" + lastSyncDate.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture).Trim() +
                    "&offset=" + offset.ToString().Trim() +
                    "&limit=" + limit.ToString().Trim();

                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(mainUrl + url);
                request.Method = "GET";
                HttpWebResponse webResponse;
                try
                {
                    // The header value is the prefix, a single space, then the trimmed token; with
                    // prefix P and token T it reads "P T".
                    request.Headers.Add(headerName, headerValuePrefix + " " + accessToken.Trim());
                    // GetResponse throws a WebException for HTTP error statuses, so 401 and other
                    // server errors are handled in the catch block rather than here.
                    webResponse = (HttpWebResponse)request.GetResponse();
                    using (var streamReader = new StreamReader(webResponse.GetResponseStream()))
                    {
                        string jsonResult = streamReader.ReadToEnd();
                        tableClass = JsonConvert.DeserializeObject<TableClass>(jsonResult);
                        // A reset is triggered only by a non-zero count on an incremental request
                        // that has not yet been reset.
                        if (tableClass.total_count > 0 && !isFullSync && !isLastSyncDateResetedToDefault)
                        {
                            lastSyncDate = CoreHelper.DefaultDateTime;
                            isLastSyncDateResetedToDefault = true;
                            // Restarts the loop so the URL is rebuilt with the default date,
                            // keeping the same offset and limit.
                            continue;
                        }
                        
                    }
                    return tableClass;
                }
                catch (WebException ex)
                {
                    // ex.Response is null when no HTTP response arrived, such as on a connection
                    // failure. In that case tableClass stays null and is replaced by an empty
                    // instance below.
                    using (var httpResponse = ex.Response)
                    {
                        webResponse = (HttpWebResponse)httpResponse;


                        if (webResponse != null)
                        {
                            // A 401 is not logged here; callers detect it through isUnauthorized
                            // and return early.
                            if (webResponse.StatusCode == HttpStatusCode.Unauthorized)
                            {
                                tableClass = new TableClass()
                                {
                                    isUnauthorized = true
                                };
                            }
                            else
                            {
                                using (var streamReader = new StreamReader(webResponse.GetResponseStream()))
                                {
                                    string jsonError = streamReader.ReadToEnd();
                                    // The error body is read into the same type, so the server's
                                    // status, code and message reach the caller.
                                    tableClass = JsonConvert.DeserializeObject<TableClass>(jsonError);
                                }

                                AppLog.Error("TelreVoClass", "StartReceiveTablesList", ex.ToString(), "");
                            }
                        }
                    }
                    // On this error path the caller gets an empty TableClass instead of null when
                    // nothing could be read.
                    if (tableClass == null)
                        tableClass = new TableClass();
                    return tableClass;

                }

            }
        }
        #endregion
        /// <summary>
        /// Loads pending parked orders from ParkedOrderDAO, posts them in one request and then
        /// passes the server's acknowledgement to the DAO to update their sync status. Status
        /// becomes true only when the DAO update returns true and the acknowledgement's status is
        /// true. A 401 returns IsUnauthorized without touching the database, and an empty list sets
        /// IsEmptyDataFound.
        /// </summary>
        public MethodResponse SendParkedOrder(int _posId, int _limit, int _maxAttempt, int _attemptDurationInHours,
            string _accessToken, string _mainUrl, string _headerName, string _headerValuePrefix, bool _isFullSync = false)
        {
            MethodResponse mr = new MethodResponse();
            ParkedOrdersReponse ackResult = null;
            try
            {
                ParkedOrderDAO parkedOrderDAO = new ParkedOrderDAO();
                // posId, limit, maxAttempt and attemptDurationInHours are passed straight to the
                // DAO, which decides which rows are returned.
                ParkedOrderListClass parkedOrderList = parkedOrderDAO.GetParkedOrder(_posId, _limit, _maxAttempt, _attemptDurationInHours);
                // With no list at all, the freshly created MethodResponse is returned without any
                // flag set.
                if (parkedOrderList == null)
                    return mr;

                if (parkedOrderList.parkedOrderData != null && parkedOrderList.parkedOrderData.Count > 0)
                {                           
                        // The whole list object, not just its rows, is serialized as the request
                        // body.
                        ackResult = StartSendParkedOrder(parkedOrderList, _accessToken, _mainUrl, _headerName, _headerValuePrefix);
                    if(ackResult == null)
                    {
                        mr.Status = false;
                        return mr;
                    }
                    // On a 401 the sync status update is skipped, so the rows remain as they were
                    // for the next attempt.
                    if(ackResult.isUnauthorized)
                    {
                        mr.IsUnauthorized = true;
                        return mr;
                    }
                    if (ackResult != null)
                    {
                        // The customer id comes from the first row only and falls back to 0 when
                        // that row has no customer_info. The same id is passed to the DAO for
                        // every parked order in the batch.
                        int customerId = parkedOrderList.parkedOrderData[0].customer_info != null ? parkedOrderList.parkedOrderData[0].customer_info.customerId : 0;
                        // Several rows can share one parkedOrderUuid, and grouping keeps the first
                        // of each. For example, rows with uuids A, A and B produce the id list [A,
                        // B], so each parked order is updated once.
                        var distinctParkedOrderData = parkedOrderList.parkedOrderData.GroupBy(x => x.parkedOrderUuid)
                                        .Select(y => y.First())
                                        .Distinct();

                        List<Guid> parkedOrderIds = distinctParkedOrderData.Select(p => p.parkedOrderUuid).ToList();
                        // The update runs with the acknowledgement whether its status is true or
                        // false. If the DAO returns false, mr keeps its defaults and no server
                        // error is copied into it.
                        if(parkedOrderDAO.UpdateParkedOrderSyncStatus(ackResult, parkedOrderIds, _maxAttempt, customerId))
                        {
                            if (ackResult.status)
                            {
                                mr.Status = true;
                            }
                            else
                            {
                                // On a server-side failure the code and message are both logged
                                // and copied into mr for the caller.
                                AppLog.Error("TelreVoClass", "SendParkedOrder", "Error in send parked order : " + "\t" +
                                              "error code - " + ackResult.code + " || " + "error - " + ackResult.message, "");
                                mr.Status = false;
                                mr.Code = ackResult.code;
                                mr.Message = ackResult.message;
                            }
                        }
                    }
                    
                }
                else if (parkedOrderList.parkedOrderData == null || parkedOrderList.parkedOrderData.Count == 0)
                {
                    // Reached when the DAO returned a list with no rows. Status false together
                    // with IsEmptyDataFound tells the caller there was nothing to send rather than
                    // that sending failed.
                    mr.Status = false;
                    mr.IsEmptyDataFound = true;
                }
            }
            catch (Exception ex)
            {
                // Any exception, including one thrown by the DAO or while writing the request,
                // ends with Status false.
                AppLog.Error("TelreVoClass", "SendParkedParkedOrder", ex.ToString(), "");
                mr.Status = false;
            }
            return mr;
        }

        /// <summary>
        /// Posts the parked order list as JSON and returns the acknowledgement. On an HTTP error it
        /// returns an object built from the error body, or one flagged isUnauthorized on a 401, or
        /// an empty object when no response arrived.
        /// </summary>
        public ParkedOrdersReponse StartSendParkedOrder(ParkedOrderListClass orderForSync, string accessToken, string mainUrl, string headerName, string headerValuePrefix)
        {
            AllowSsl();
            ParkedOrdersReponse ackResult = null;
            string url = "api/v2/parkorders/sync";
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(mainUrl + url);
            request.Method = "POST";
            // Every DateTime in the payload is written in the "yyyy-MM-dd HH:mm:ss" form with the
            // invariant culture, the same format used in the query strings of the receive calls.
            string json = JsonConvert.SerializeObject(orderForSync, Formatting.None,
                    new Newtonsoft.Json.Converters.IsoDateTimeConverter { DateTimeFormat = "yyyy-MM-dd HH:mm:ss", Culture = CultureInfo.InvariantCulture });
            byte[] data = Encoding.UTF8.GetBytes(json);
            request.ContentType = "application/json";
            // ContentLength must be the UTF-8 byte count, not the string length, because a
            // character such as "é" takes two bytes.
            request.ContentLength = data.Length;
            request.Headers.Add(headerName, headerValuePrefix + " " + accessToken.Trim());
            // Opening and writing the request stream happen before the try block. Failures here,
            // for example when the server cannot be reached, propagate to the caller, and
            // SendParkedOrder's catch turns them into Status false.
            Stream requestStream = request.GetRequestStream();
            requestStream.Write(data, 0, data.Length);

            HttpWebResponse webResponse;
            try
            {
                webResponse = (HttpWebResponse)request.GetResponse();
                using (var streamReader = new StreamReader(webResponse.GetResponseStream()))
                {
                    string jsonAckResult = streamReader.ReadToEnd();
                    ackResult = JsonConvert.DeserializeObject<ParkedOrdersReponse>(jsonAckResult);
                }
                return ackResult;
            }
            catch (WebException ex)
            {
                using (var httpResponse = ex.Response)
                {
                    webResponse = (HttpWebResponse)httpResponse;
                    if (webResponse != null )
                    {
                        if (webResponse.StatusCode == HttpStatusCode.Unauthorized)
                        {
                            ackResult = new ParkedOrdersReponse();
                            ackResult.isUnauthorized = true;
                        }
                        else
                        {
                            // For a non-401 error the full outgoing JSON is written to the info
                            // log before the error body is read.
                            AppLog.Info("Send Parked Order Data: " + json);
                            using (var streamReader = new StreamReader(webResponse.GetResponseStream()))
                            {
                                string jsonAckResult = streamReader.ReadToEnd();
                                ackResult = JsonConvert.DeserializeObject<ParkedOrdersReponse>(jsonAckResult);
                            }
                            
                        }
                    }
                }
                // When no response body could be read, an empty acknowledgement is returned
                // instead of null.
                if (ackResult == null)
                    ackResult = new ParkedOrdersReponse();
                // The exception is logged only if the resulting object is neither successful nor a
                // 401. An error body that deserializes with status true is therefore not logged
                // here.
                if (!ackResult.status && !ackResult.isUnauthorized)
                    AppLog.Error("TelreVoClass", "StartSendParkedOrder", ex.ToString(), "");
                return ackResult;
            }


        }

        #region Receive ParkedOrder

        /// <returns>isUnauthorized if 401</returns>
        public ParkedOrderInfoClass ReceiveParkedOrderInfo(string _tableId, string _accessToken, string _mainUrl, string _headerName, string _headerValuePrefix)
        {
            // Stays null if StartReceiveParkedOrderInfo throws, so the caller then receives null.
            ParkedOrderInfoClass pocs = null;
            try
            {
                
                // A null or whitespace-padded tableId is handled in the callee. A null id throws
                // from Trim before its try block and lands in this method's catch.
                pocs = StartReceiveParkedOrderInfo(_tableId, _accessToken, _mainUrl, _headerName, _headerValuePrefix);
                if(pocs == null)
                    return pocs;
                // A 401 is passed back unchanged so the caller can react to isUnauthorized.
                if (pocs.isUnauthorized)
                {
                    return pocs;
                }
                // A response with status false is only logged; the object is still returned so the
                // caller can read code and message.
                if (!pocs.status )
                {
                    AppLog.Error("TelreVoClass", "ReceiveParkedOrderInfo", "Error in getting parked order info : " + "\t" +
                                  "error code - " + pocs.code + " || " + "error - " + pocs.message, "");
                }
            }
            catch (Exception ex)
            {
                AppLog.Error("TelreVoClass", "ReceiveParkedOrderInfo", ex.ToString(), "");
            }

            return pocs;
        }

        /// <summary>
        /// Requests the parked order info for one table in a single GET with no paging. The error
        /// handling follows the same 401, error-body and no-response rules as the other Start
        /// methods.
        /// </summary>
        public ParkedOrderInfoClass StartReceiveParkedOrderInfo(string tableId, string
                    accessToken, string mainUrl, string headerName, string headerValuePrefix)
        {

            AllowSsl();
            ParkedOrderInfoClass pocs = null;
            string url = "api/v1/parkorders/info?" +
                            "_format=json" +
                            "&tableId=" + tableId.Trim();

            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(mainUrl + url);
            request.Method = "GET";
            HttpWebResponse webResponse;
            try
            {


                request.Headers.Add(headerName, headerValuePrefix + " " + accessToken.Trim());
                webResponse = (HttpWebResponse)request.GetResponse();
                using (var streamReader = new StreamReader(webResponse.GetResponseStream()))
                {
                    string jsonResult = streamReader.ReadToEnd();
                    pocs = JsonConvert.DeserializeObject<ParkedOrderInfoClass>(jsonResult);
                }
                return pocs;
            }
            catch (WebException ex)
            {
                using (var httpResponse = ex.Response)
                {
                    webResponse = (HttpWebResponse)httpResponse;


                    if (webResponse != null)
                    {
                        if (webResponse.StatusCode == HttpStatusCode.Unauthorized)
                        {
                            pocs = new ParkedOrderInfoClass()
                            {
                                isUnauthorized = true
                            };
                        }
                        else
                        {
                            using (var streamReader = new StreamReader(webResponse.GetResponseStream()))
                            {
                                string jsonError = streamReader.ReadToEnd();
                                pocs = JsonConvert.DeserializeObject<ParkedOrderInfoClass>(jsonError);
                            }

                            AppLog.Error("TelreVoClass", "StartReceiveParkedOrderInfo", ex.ToString(), "");
                        }
                    }
                }
                if (pocs == null)
                    pocs = new ParkedOrderInfoClass();
                return pocs;

            }
        }
        #endregion

        #region Receive ParkedOrdersList

        /// <returns>isUnauthorized = true if 401</returns>
        public MethodResponse ReceiveParkedOrdersList(int _posId, int _limit, string _accessToken,
            string _mainUrl, string _headerName, string _headerValuePrefix, bool _isFullSync = false)
        {
            // Pages through parked orders for one POS from the last sync date and saves each page.
            // For example, with limit 50 and pages of 50, 50 and 20 rows, the offsets are 0, 50
            // and 100. After the short third page the stored sync date is updated, as long as that
            // last save reported no error. Status is true only when the loop ends without a save
            // error or exception.
            MethodResponse mr = new MethodResponse();
            int offset;
            bool isErrorOccurred = false;

            // Only the first page's dateTimeBeforeQryExec is kept and later written as the new
            // sync date. Later pages therefore cannot move the sync point past changes made while
            // paging.
            bool firstTime = true;
            DateTime dateTimeBeforeQryExec = CoreHelper.DefaultDateTime;
            try
            {
                ParkedOrderDAO cpodao = new ParkedOrderDAO();
                offset = 0;
                DateTime lastSyncDate;
                // A full sync starts from CoreHelper.DefaultDateTime instead of the date stored by
                // the DAO.
                if (_isFullSync)
                    lastSyncDate = CoreHelper.DefaultDateTime;
                else
                    lastSyncDate = cpodao.GetParkedOrderLastSyncDate();
                while (true)
                {
                    ParkedOrdersClass pocl = StartReceiveParkedOrdersList(_posId, lastSyncDate, offset,
                                                _limit, _accessToken, _mainUrl,
                                                _headerName, _headerValuePrefix);
                    // A null page (possible if the body deserializes to null) ends the run with
                    // Status false and no sync date update.
                    if (pocl == null)
                    {
                        mr.Status = false;
                        return mr;
                    }
                    if (pocl.isUnauthorized)
                    {
                        mr.IsUnauthorized = true;
                        return mr;
                    }
                    // On a server-side failure the run stops at this page, and the sync date is
                    // not updated, so the next run starts from the same date.
                    if (!pocl.status)
                    {
                        AppLog.Error("TelreVoClass", "ReceiveParkedOrdersList", "Error in getting parked orders : " + "\t" +
                                      "error code - " + pocl.code + " || " + "error - " + pocl.message, "");
                        mr.Status = false;
                        mr.Code = pocl.code;
                        mr.Message = pocl.message;
                        return mr;
                    }
                    IList<ParkedOrderDTO> parkedOrder = pocl.parked_order_info;

                    if(firstTime)
                    {
                        dateTimeBeforeQryExec = pocl.dateTimeBeforeQryExec;
                        firstTime = false;
                    }

                    if (parkedOrder != null && parkedOrder.Count > 0)
                    {
                        // The DAO's return value is treated as an error flag, where true means the
                        // save failed. It is overwritten on each page, so the final Status
                        // reflects the last page saved.
                        isErrorOccurred = cpodao.SaveParkedOrders(parkedOrder);
                        
                        // The offset advances by the requested limit, not by the number of rows
                        // received.
                        offset += _limit;
                        // A page shorter than the limit is taken as the last one. The sync date
                        // moves forward only if this last save succeeded.
                        if (parkedOrder.Count < _limit)
                        {
                            if (!isErrorOccurred)
                            {
                                cpodao.UpdateSyncDateTime(dateTimeBeforeQryExec);
                            }
                            break;
                        }
                        else
                        {
                            // A full page that failed to save stops paging without updating the
                            // sync date, so those rows are fetched again next time.
                            if (isErrorOccurred)
                                break;
                        }
                    }
                    else
                    {
                        // Every earlier full page saved without error, because a failed one breaks
                        // the loop. An empty page can therefore safely advance the sync date. With
                        // limit 50 and exactly 100 rows, this happens on the third request at
                        // offset 100.
                        cpodao.UpdateSyncDateTime(dateTimeBeforeQryExec);
                        // When the server reports no matching rows at all, the sync date is still
                        // written, and then Status false with IsEmptyDataFound is returned.
                        if (pocl.total_count == 0)
                        {
                            mr.Status = false;
                            mr.IsEmptyDataFound = true;
                            return mr;
                        }
                        break;
                    }

                }


            }
            catch (Exception ex)
            {
                // Any exception, including a DAO failure, makes the final Status false.
                isErrorOccurred = true;
                AppLog.Error("TelreVoClass", "ReceiveParkedOrdersList", ex.ToString(), "");
            }

            if (!isErrorOccurred)
                mr.Status = true;
            else
                mr.Status = false;

            return mr;
        }

        /// <summary>
        /// Fetches one page of parked orders for a POS, passing the date, offset, limit and posId
        /// as query parameters. A 401 becomes isUnauthorized, other HTTP errors are read from the
        /// error body and logged, and having no response yields an empty object.
        /// </summary>
        private ParkedOrdersClass StartReceiveParkedOrdersList(int posId, DateTime lastSyncDate, int offset, int limit, string accessToken,
                                string mainUrl, string headerName, string headerValuePrefix)
        {
            AllowSsl();
            ParkedOrdersClass pocl = null;
            string url = "api/v1/parkedposorders/list?" +
                            "_format=json" +
                            "&fromDate=" + lastSyncDate.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture).Trim() +
                            "&offset=" + offset.ToString().Trim() +
                            "&limit=" + limit.ToString().Trim() +
                            "&posId=" + posId.ToString().Trim();

            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(mainUrl + url);
            request.Method = "GET";
            HttpWebResponse webResponse;
            try
            {


                request.Headers.Add(headerName, headerValuePrefix + " " + accessToken.Trim());
                webResponse = (HttpWebResponse)request.GetResponse();
                using (var streamReader = new StreamReader(webResponse.GetResponseStream()))
                {
                    string jsonResult = streamReader.ReadToEnd();
                    pocl = JsonConvert.DeserializeObject<ParkedOrdersClass>(jsonResult);
                }
                return pocl;
            }
            catch (WebException ex)
            {
                using (var httpResponse = ex.Response)
                {
                    webResponse = (HttpWebResponse)httpResponse;


                    if (webResponse != null)
                    {
                        if (webResponse.StatusCode == HttpStatusCode.Unauthorized)
                        {
                            pocl = new ParkedOrdersClass()
                            {
                                isUnauthorized = true
                            };
                        }
                        else
                        {
                            using (var streamReader = new StreamReader(webResponse.GetResponseStream()))
                            {
                                string jsonError = streamReader.ReadToEnd();
                                pocl = JsonConvert.DeserializeObject<ParkedOrdersClass>(jsonError);
                            }

                            AppLog.Error("TelreVoClass", "StartReceiveParkedOrdersList", ex.ToString(), "");
                        }
                    }
                }
                if (pocl == null)
                    pocl = new ParkedOrdersClass();
                return pocl;

            }
        }
        #endregion
        #region ReceiveProductDepartmentStock

        /// <returns>isUnauthorized = true if 401</returns>
        public DepartmentStockClass ReceiveProductDepartmentStock(int productId, string _accessToken,
            string _mainUrl, string _headerName, string _headerValuePrefix)
        {
            // Starts as an empty instance, so if the call below throws, this empty object is
            // returned instead of null.
            DepartmentStockClass pdsc = new DepartmentStockClass();
            try
            {
                // A null result is returned as-is, and a 401 result is returned without logging.
                pdsc = StartReceiveProductDepartmentStockList(productId, _accessToken, _mainUrl,
                                                _headerName, _headerValuePrefix);
                if(pdsc == null)
                {
                    return pdsc;
                }
                if(pdsc.isUnauthorized)
                {
                    return pdsc;
                }
                // A failed lookup is logged with the product id and the server's code and message,
                // and the object is still returned.
                if (!pdsc.status)
                {
                    AppLog.Error("TelreVoClass", "ReceiveProductDepartmentStock", "Error in getting Product Department stock : " + "\t" +
                        "product id - " + productId.ToString() + " error code - " + pdsc.code + " || " + "error - " + pdsc.message, "");
                }
            }
            catch (Exception ex)
            {
                AppLog.Error("TelreVoClass", "ReceiveProductDepartmentStock", ex.ToString(), "");
            }

            return pdsc;
        }

        /// <summary>
        /// Fetches the department stock for a single product id in one GET with no paging. The 401,
        /// error-body and no-response handling matches the other Start methods.
        /// </summary>
        private DepartmentStockClass StartReceiveProductDepartmentStockList(int productId, string accessToken,
                            string mainUrl, string headerName, string headerValuePrefix)
        {

            AllowSsl();
            DepartmentStockClass pdsc = null;
            string url = "api/v1/departmentproductstock/info?" +
                            "_format=json" +
                            "&productId=" + productId.ToString().Trim();
                            

            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(mainUrl + url);
            request.Method = "GET";
            HttpWebResponse webResponse;
            try
            {


                request.Headers.Add(headerName, headerValuePrefix + " " + accessToken.Trim());
                webResponse = (HttpWebResponse)request.GetResponse();
                using (var streamReader = new StreamReader(webResponse.GetResponseStream()))
                {
                    string jsonResult = streamReader.ReadToEnd();
                    pdsc = JsonConvert.DeserializeObject<DepartmentStockClass>(jsonResult);
                }
                return pdsc;
            }
            catch (WebException ex)
            {
                using (var httpResponse = ex.Response)
                {
                    webResponse = (HttpWebResponse)httpResponse;
                    if (webResponse != null)
                    {
                        if (webResponse.StatusCode == HttpStatusCode.Unauthorized)
                        {
                            pdsc = new DepartmentStockClass()
                            {
                                isUnauthorized = true
                            };
                        }
                        else
                        {
                            using (var streamReader = new StreamReader(webResponse.GetResponseStream()))
                            {
                                string jsonError = streamReader.ReadToEnd();
                                pdsc = JsonConvert.DeserializeObject<DepartmentStockClass>(jsonError);
                            }

                            AppLog.Error("TelreVoClass", "StartReceiveProductDepartmentStockList", ex.ToString(), "");
                        }
                    }
                }
                if (pdsc == null)
                    pdsc = new DepartmentStockClass();
                return pdsc;

            }
        }
        #endregion
        #region Receive Department

        /// <returns>isUnauthorized if 401</returns>
        public MethodResponse ReceiveDepartmentsList(int _limit, string _accessToken,
            string _mainUrl, string _headerName, string _headerValuePrefix, bool _isFullSync = false)
        {
            // Pages through departments changed since the last sync date and saves each page
            // through DepartmentDAO. It follows the same offset, sync date and empty-data rules as
            // ReceiveParkedOrdersList, but without a POS filter.
            MethodResponse mr = new MethodResponse();
            int offset;
            bool isErrorOccurred = false;
            
            bool firstTime = true;
            // The first page's server timestamp is written as the new sync date once paging
            // finishes successfully.
            DateTime dateTimeBeforeQryExec = CoreHelper.DefaultDateTime;
            try
            {
                DepartmentDAO ddao = new DepartmentDAO();
                offset = 0;
                DateTime lastSyncDate;
                // A full sync ignores the stored date and starts from CoreHelper.DefaultDateTime.
                if (_isFullSync)
                    lastSyncDate = CoreHelper.DefaultDateTime;
                else
                     lastSyncDate = ddao.GetDepartmentLastSyncDate();
                while (true)
                {
                    DepartmentListClass dl = StartReceiveDepartmentsList(lastSyncDate, offset,
                                                _limit, _accessToken, _mainUrl,
                                                _headerName, _headerValuePrefix);
                    if(dl == null)
                    {
                        mr.Status = false;
                        return mr;
                    }
                    if(dl.isUnauthorized)
                    {
                        mr.IsUnauthorized = true;
                        return mr;
                    }
                    // A failure reported by the server stops paging, leaves the sync date
                    // unchanged and copies the code and message into mr.
                    if (!dl.status)
                    {
                        AppLog.Error("TelreVoClass", "ReceiveDepartmentsList", "Error in getting Departments : " + "\t" +
                                      "error code - " + dl.code + " || " + "error - " + dl.message, "");
                         mr.Status = false;
                         mr.Code = dl.code;
                         mr.Message = dl.message;
                        return mr;
                    }
                    IList<DepartmentDTO> department = dl.department_list;
                    if (firstTime)
                    {
                        dateTimeBeforeQryExec = dl.dateTimeBeforeQryExec;
                        firstTime = false;
                    }

                    if (department != null && department.Count > 0)
                    {
                        // True from SaveDepartments means the save failed and stops any further
                        // paging.
                        isErrorOccurred = ddao.SaveDepartments(department);
                       
                        offset += _limit;
                        // With limit 50, a page of 30 rows is the last one, and the sync date is
                        // written only if its save succeeded.
                        if (department.Count < _limit)
                        {
                            if (!isErrorOccurred)
                            {
                                ddao.UpdateSyncDateTime(dateTimeBeforeQryExec);
                            }
                            break;
                        }
                        else
                        {
                            if (isErrorOccurred)
                                break;
                        }
                    }
                    else
                    {
                        // Reached only after every earlier full page saved successfully, so
                        // advancing the sync date here is consistent with the saved data.
                        ddao.UpdateSyncDateTime(dateTimeBeforeQryExec);
                        // No departments at all gives Status false with IsEmptyDataFound, after
                        // the sync date has been written.
                        if (dl.total_count == 0)
                        {
                            mr.Status = false;
                            mr.IsEmptyDataFound = true;
                            return mr;
                        }
                        break;
                    }

                }


            }
            catch (Exception ex)
            {
                isErrorOccurred = true;
                AppLog.Error("TelreVoClass", "ReceiveDepartmentsList", ex.ToString(), "");
            }

            if (!isErrorOccurred)
                mr.Status = true;
            else
                mr.Status = false;

            return mr;
        }

        /// <summary>
        /// Fetches one page of departments using the date, offset and limit query parameters. The
        /// 401, error-body and no-response handling matches the other Start methods.
        /// </summary>
        private DepartmentListClass StartReceiveDepartmentsList(DateTime lastSyncDate, int offset, int limit,
                                string accessToken, string mainUrl, string headerName, string headerValuePrefix)
        {
            AllowSsl();
            DepartmentListClass dl = null;
            string url = "api/v1/department/list?" +
                            "_format=json" +
                            "&fromDate=" + lastSyncDate.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture).Trim() +
                            "&offset=" + offset.ToString().Trim() +
                            "&limit=" + limit.ToString().Trim();

            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(mainUrl + url);
            request.Method = "GET";
            HttpWebResponse webResponse;
            try
            {


                request.Headers.Add(headerName, headerValuePrefix + " " + accessToken.Trim());
                webResponse = (HttpWebResponse)request.GetResponse();
                using (var streamReader = new StreamReader(webResponse.GetResponseStream()))
                {
                    string jsonResult = streamReader.ReadToEnd();
                    dl = JsonConvert.DeserializeObject<DepartmentListClass>(jsonResult);
                }
                return dl;
            }
            catch (WebException ex)
            {
                using (var httpResponse = ex.Response)
                {
                    webResponse = (HttpWebResponse)httpResponse;


                    if (webResponse != null)
                    {
                        if (webResponse.StatusCode == HttpStatusCode.Unauthorized)
                        {
                            dl = new DepartmentListClass()
                            {
                                isUnauthorized = true
                            };
                        }
                        else
                        {
                            using (var streamReader = new StreamReader(webResponse.GetResponseStream()))
                            {
                                string jsonError = streamReader.ReadToEnd();
                                dl = JsonConvert.DeserializeObject<DepartmentListClass>(jsonError);
                            }

                            AppLog.Error("TelreVoClass", "StartReceiveDepartmentsList", ex.ToString(), "");
                        }
                    }
                }
                if (dl == null)
                    dl = new DepartmentListClass();
                return dl;

            }
        }
        #endregion
        /// <summary>
        /// Sends a checkout status for a seller and user through StartSendCheckOutStatus and copies
        /// the ApiResponse fields into a MethodResponse. A null result gives Status false, a 401
        /// sets IsUnauthorized, and any exception is logged and gives Status false.
        /// </summary>
        public MethodResponse SendCheckOutStatus(int sellerID, int userID,
                string accessToken, string _mainUrl, string _headerName, string _headerValuePrefix, bool _isFullSync = false)
        {
            MethodResponse mr = new MethodResponse();
            ApiResponse checkOutStatusResult = null;
            try
            {

                checkOutStatusResult = StartSendCheckOutStatus(sellerID, userID, accessToken, _mainUrl, _headerName, _headerValuePrefix);
                // The three branches are checked in order, so a 401 result never copies status,
                // code or message into mr.
                if (checkOutStatusResult == null)
                {
                    mr.Status = false;
                }
                else if (checkOutStatusResult.isUnauthorized)
                {
                    mr.IsUnauthorized = true;
                }
                else
                {
                    mr.IsUnauthorized = checkOutStatusResult.isUnauthorized;
                    // For a normal response, the server's status, code and message are passed
                    // through unchanged.
                    mr.Status = checkOutStatusResult.status;
                    mr.Code = checkOutStatusResult.code;
                    mr.Message = checkOutStatusResult.message;
                }
                return mr;

            }
            catch (Exception ex)
            {
                AppLog.Error("TelreVoClass", "SendCheckOutStatus", ex.ToString(), "");
                mr.Status = false;
                return mr;
            }
        }
    }
}
