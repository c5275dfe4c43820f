/*
 * Synchronises a local point-of-sale database with a remote HTTP API. It pulls tile products page
 * by page into local storage, fetches an access token, checks licences, and pushes stock changes,
 * orders and customers. Every request first calls AllowSsl, which changes process-wide TLS and
 * certificate settings, and every request except the token request sends the token in a header
 * built from a caller-supplied name and prefix. Each Start* method makes one request and maps
 * failures into its reply object: a 401 sets isUnauthorized, and other HTTP errors have their JSON
 * error body parsed. The public wrappers turn that reply into a MethodResponse and update local
 * sync state through the DAO classes.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using TelreVo.Common;
using TelreVo.DAO;
using TelreVo.DTO;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Security;
using System.Text;
using System.Data;
using System.IO;
using System.Globalization;

namespace TelreVo
{
    public partial class TelreVoClass
    {
        //TileProduct
        public MethodResponse ReceiveTileProductsList(int _limit, string _accessToken, string _mainUrl, string _headerName, string _headerValuePrefix, bool _isFullSync = false, bool _isRemoveAllOldData = false)
        {
            // Pulls every page of tile products changed since the last sync, or from the default
            // date on a full sync, and saves each page. On the last page it stores the timestamp
            // taken from the first reply as the new sync date. A null, unauthorized or error reply
            // returns at once. Status ends true only when no save failed and no exception was
            // thrown. When _isRemoveAllOldData is set on an incremental sync, local folder and
            // tile data are wiped and tile groups, folders and tiles are pulled again in full
            // before the first page is saved.
            MethodResponse objMethodResponse = new MethodResponse();
            // Set once the wipe and full re-pull have started, so they run at most once per call.
            // It stays false when RemoveOldFolderAndTileData returns false, so the next page tries
            // the wipe again.
            bool isAttemptToRemoveOldData = false;

            int offset;
            // Holds the value SaveTileProducts returns, where true means the save failed. A true
            // value stops paging and makes the final Status false.
            bool isAnyException = false;
            string stringResponse = string.Empty;
            bool isOldDataRemoved = false;
            bool isFirstSync = true;
            // Taken from the first reply only, guarded by isFirstSync. Later pages leave it
            // unchanged, and this is the value UpdateSyncDateTime stores when paging ends.
            DateTime dateTimeBeforeQryExec = CoreHelper.DefaultDateTime;

            try
            {
                TileProductDAO objTileProductDAO = new TileProductDAO();
                TileGroupDAO objTileGroupDAO = new TileGroupDAO();

                offset = 0;
                DateTime lastSyncDate;
                // A full sync starts from CoreHelper.DefaultDateTime. An incremental sync starts
                // from the date the DAO stored after the last successful run.
                if (_isFullSync)
                    lastSyncDate = CoreHelper.DefaultDateTime;
                else
                    lastSyncDate = objTileProductDAO.GetTileProductLastSyncDate();
                // Each pass fetches one page at the current offset. The loop ends through a return
                // or the break at the bottom, and only a full page saved without failure goes
                // round again.
                while (true)
                {
                    TileProductClass tileProductClass = StartReceiveTileProductsList(lastSyncDate, offset, _limit, _accessToken, _mainUrl, _headerName, _headerValuePrefix, _isFullSync);
                    // A 401 arrives with isUnauthorized set, and it is checked before status. This
                    // way the caller sees IsUnauthorized instead of a logged data error.
                    if (tileProductClass == null)
                    {
                        objMethodResponse.Status = false;
                        return objMethodResponse;
                    }
                    else if (tileProductClass.isUnauthorized)
                    {
                        objMethodResponse.IsUnauthorized = true;
                        return objMethodResponse;
                    }
                    else if (!tileProductClass.status)
                    {
                        AppLog.Error("TelreVoClass", "ReceiveTileProductsList", "Error in getting Tile products : \t" + "error code - " + tileProductClass.code + " || error - " + tileProductClass.message, "");
                        objMethodResponse.Status = false;
                        objMethodResponse.Code = tileProductClass.code;
                        objMethodResponse.Message = tileProductClass.message;
                        return objMethodResponse;
                    }
                    IList<TileProductDTO> tileProducts = tileProductClass.tile_products;
                    if (isFirstSync)
                    {
                        dateTimeBeforeQryExec = tileProductClass.dateTimeBeforeQryExec;
                        isFirstSync = false;
                    }
                    // An empty first page goes to the else branch, but an empty page after offset
                    // 0 is still handled here so the last-page steps run. Example with _limit 100
                    // and 200 records: the pages at offsets 0 and 100 are full and continue. The
                    // request at offset 200 returns 0 items, and because offset is 200 the empty
                    // list is saved and 0 < 100 triggers the final steps.
                    if (tileProducts != null && (tileProducts.Count > 0 || offset > 0))
                    {
                        // The wipe applies only to incremental syncs; a full sync skips this block
                        // even when _isRemoveAllOldData is true.
                        if (!_isFullSync && _isRemoveAllOldData)
                        {
                            //remove old data attempt
                            if (!isAttemptToRemoveOldData)
                            {
                                //Shiny database - remove all Tile Folders and all Tile data/configurations.
                                isOldDataRemoved = objTileGroupDAO.RemoveOldFolderAndTileData();
                            }
                            // Re-pulls tile groups, then folders, then tiles, each with the
                            // full-sync flag set. A step passes when it returns Status or
                            // IsEmptyDataFound. The first step that fails ends this method with
                            // Status false before any product is saved.
                            if (isOldDataRemoved && !isAttemptToRemoveOldData)
                            {
                                isAttemptToRemoveOldData = true;

                                MethodResponse receiveReply = ReceiveTileGroupList(_limit, _accessToken, _mainUrl, _headerName, _headerValuePrefix, true);
                                if (receiveReply.Status || receiveReply.IsEmptyDataFound)
                                {
                                    receiveReply = ReceiveFoldersList(_limit, _accessToken, _mainUrl, _headerName, _headerValuePrefix, true);
                                    if (receiveReply.Status || receiveReply.IsEmptyDataFound)
                                    {
                                        receiveReply = ReceiveTilesList(_limit, _accessToken, _mainUrl, _headerName, _headerValuePrefix, true);
                                        if (!receiveReply.Status && !receiveReply.IsEmptyDataFound)
                                        {
                                            objMethodResponse.Status = false;
                                            return objMethodResponse;
                                        }
                                    }
                                    else if (!receiveReply.Status)
                                    {
                                        objMethodResponse.Status = false;
                                        return objMethodResponse;
                                    }
                                }
                                else if (!receiveReply.Status)
                                {
                                    objMethodResponse.Status = false;
                                    return objMethodResponse;
                                }
                            }
                        }
                        isAnyException = objTileProductDAO.SaveTileProducts(tileProducts);
                        // Offsets advance by the page size, so for _limit 100 the requests use
                        // offsets 0, 100, 200 and so on.
                        offset += _limit;

                        // A page shorter than _limit is the last one. For example, 250 records
                        // with _limit 100 give pages of 100, 100 and 50, and the 50-item page ends
                        // the sync. The sync date is stored only when that page saved without
                        // failure and IsCopyTilesDataSuccessful returns true. If the copy fails,
                        // Status false is returned and the stored date is left as it was, so the
                        // next incremental run starts from the old date again.
                        if (tileProducts.Count < _limit)
                        {
                            if (!isAnyException)
                            {
                                if (objTileGroupDAO.IsCopyTilesDataSuccessful())
                                    objTileProductDAO.UpdateSyncDateTime(dateTimeBeforeQryExec);
                                else
                                {
                                    objMethodResponse.Status = false;
                                    return objMethodResponse;
                                }
                            }
                        }
                        else
                        {
                            // A full page saved without failure fetches the next page. A failed
                            // save falls through to the break and the method ends with Status
                            // false.
                            if (!isAnyException)
                                continue;
                        }
                    }
                    else
                    {
                        // Reached when the product list is null or the first page is empty, and
                        // the sync date still advances. A total_count of 0 is reported as
                        // IsEmptyDataFound with Status false. Any other count leaves the loop and
                        // ends with Status true.
                        objTileProductDAO.UpdateSyncDateTime(dateTimeBeforeQryExec);
                        if (tileProductClass.total_count == 0)
                        {
                            objMethodResponse.Status = false;
                            objMethodResponse.IsEmptyDataFound = true;
                            return objMethodResponse;
                        }
                    }
                    break;
                }
            }
            catch (Exception ex)
            {
                // Exceptions from the DAO calls or from the request helper land here, such as JSON
                // parse errors, which the helper does not catch. Paging stops and the final Status
                // is false.
                isAnyException = true;
                AppLog.Error("TelreVoClass", "ReceiveTileProductsList", ex.ToString(), "");
            }

            if (!isAnyException)
                objMethodResponse.Status = true;
            else
                objMethodResponse.Status = false;

            return objMethodResponse;
        }

        private TileProductClass StartReceiveTileProductsList(DateTime lastSyncDate, int offset, int limit, string accessToken, string mainUrl, string headerName, string headerValuePrefix, bool isFullSync)
        {
            // Guards the single retry below, so the request is sent from the default date at most
            // once per page.
            bool _isFromDefaultDateTime = false;

            AllowSsl();
            // The loop runs at most twice: the first reply may trigger the retry through continue,
            // and every other path returns.
            while (true)
            {
                TileProductClass tileProductClass = null;
                // The date uses the invariant culture so its digits and separators do not depend
                // on the machine's locale. offset and limit come straight from the caller's
                // paging.
                string url = "api/v1/tileproduct/list?_format=json&fromDate=" + lastSyncDate.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture).Trim() + "&offset=" + offset.ToString().Trim() + "&limit=" + limit.ToString().Trim();
                var httpWebRequest = (HttpWebRequest)WebRequest.Create(mainUrl + url);

                httpWebRequest.Method = "GET";
                try
                {
                    httpWebRequest.Headers.Add(headerName, headerValuePrefix + " " + accessToken.Trim());
                    var httpResponse = (HttpWebResponse)httpWebRequest.GetResponse();
                    using (var streamReader = new StreamReader(httpResponse.GetResponseStream()))
                    {
                        var result = streamReader.ReadToEnd();
                        tileProductClass = JsonConvert.DeserializeObject<TileProductClass>(result);
                        // On an incremental request whose reply reports total_count above 0, the
                        // same request is sent again from CoreHelper.DefaultDateTime, the same
                        // start a full sync uses. The change to lastSyncDate is local to this
                        // method, and the flag stops it from happening a second time.
                        if (tileProductClass.total_count > 0 && !isFullSync && !_isFromDefaultDateTime)
                        {
                            lastSyncDate = CoreHelper.DefaultDateTime;
                            _isFromDefaultDateTime = true;
                            continue;
                        }
                    }
                    // A body that parses to null, such as an empty body or the literal null, is
                    // returned as null, and the caller treats that as failure.
                    return tileProductClass;


                }
                catch (WebException ex)
                {

                    using (var httpResponse = ex.Response)
                    {
                        var response = (HttpWebResponse)httpResponse;
                        if (response != null)
                        {
                            // A 401 becomes an object with only isUnauthorized set, so the caller
                            // can ask for a new token instead of treating it as a data error.
                            // Other status codes have their JSON error body parsed and logged.
                            if (response.StatusCode == HttpStatusCode.Unauthorized)
                            {
                                tileProductClass = new TileProductClass()
                                {
                                    isUnauthorized = true
                                };
                            }
                            else
                            {
                                using (var streamReader = new StreamReader(response.GetResponseStream()))
                                {
                                    var result = streamReader.ReadToEnd();
                                    tileProductClass = JsonConvert.DeserializeObject<TileProductClass>(result);
                                }
                                AppLog.Error("TelreVoClass", "StartReceiveTileProductsList", ex.ToString(), "");
                            }
                        }
                    }
                    // When the exception carries no response, as with a timeout or refused
                    // connection, or the error body parses to null, an empty object is returned
                    // instead of null.
                    if (tileProductClass == null)
                            tileProductClass = new TileProductClass();
                    return tileProductClass;
                }

            }
        }

        private void AllowSsl()
        {
            // These ServicePointManager settings are process-wide, so they apply to every later
            // HttpWebRequest in the process, not only these calls. TLS 1.2 is the only protocol
            // enabled.
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
            ServicePointManager.ServerCertificateValidationCallback = (param0, param1, param2, param3) =>
            {
                // Accepts the server certificate only when the framework reported no
                // SslPolicyErrors for it.
                return param3 == SslPolicyErrors.None;
            };
        }

        public string ReceiveAccessToken(string _username, string _password, string _mainUrl)
        {
            // Returns the token on success, the literal string "Unauthorized" on a 401, and an
            // empty string on every other failure. Callers must tell these three results apart
            // before using the value as a token.
            string _accessToken = string.Empty;
            try
            {
                ApplicationVariables.Init();

                AllowSsl();
                // Both values are trimmed and percent-escaped because they are sent as an
                // application/x-www-form-urlencoded body.
                string api_parameters = "username=" + Uri.EscapeDataString(_username.Trim()) + "&password=" + Uri.EscapeDataString(_password.Trim());
                byte[] byteArray = Encoding.UTF8.GetBytes(api_parameters);

                string path_url = "api/v1/getaccesstoken";
                var httpWebRequest = (HttpWebRequest)WebRequest.Create(_mainUrl + path_url);
                httpWebRequest.Method = "POST";
                httpWebRequest.ContentType = "application/x-www-form-urlencoded";
                // Must be set before GetRequestStream is called, because HttpWebRequest rejects a
                // ContentLength change once the request stream is open.
                httpWebRequest.ContentLength = byteArray.Length;
                using (Stream stream = httpWebRequest.GetRequestStream())
                {
                    //write to the stream
                    stream.Write(byteArray, 0, byteArray.Length);
                }

                try
                {
                    var httpResponse = httpWebRequest.GetResponse();
                    //capture the response from the method

                    using (Stream dataStream = httpResponse.GetResponseStream())
                    {
                        if (dataStream != null)
                        {
                            using (StreamReader streamReader = new StreamReader(dataStream))
                            {
                                Dictionary<string, string> dictResponseParameters = JsonConvert.DeserializeObject<Dictionary<string, string>>(streamReader.ReadToEnd());
                                // The reply must be a flat JSON object of string values with a
                                // "token" key. A nested value or a missing key throws, and the
                                // outer catch then returns an empty string.
                                _accessToken = dictResponseParameters["token"];
                            }
                        }
                    }
                    return _accessToken;

                }
                catch (WebException ex)
                {
                    using (var httpResponse = ex.Response)
                    {
                        var response = (HttpWebResponse)httpResponse;
                        if (response != null)
                        {
                            if (response.StatusCode == HttpStatusCode.Unauthorized)
                            {
                                // This sentinel string lets the caller tell rejected credentials
                                // apart from a network or server failure, which leaves the result
                                // empty.
                                _accessToken = "Unauthorized";
                            }
                            else
                            {
                                AppLog.Error("TelreVoClass", "ReceiveAccessToken", ex.ToString(), "");
                            }
                        }
                    }

                    return _accessToken;
                }




            }
            catch (Exception ex)
            {
                // Covers failures while building or sending the request, such as a connection
                // error from GetRequestStream, and parse errors. In each case the token is still
                // empty.
                AppLog.Error("TelreVoClass", "ReceiveAccessToken", ex.ToString(), "");
                return _accessToken;
            }
        }

        public LicenseResponseClass VerifyLicense(string _licenseKey, string _posKey, string _mainUrl, string _headerName, string _headerValuePrefix, string _accessToken)
        {
            // Posts the licence key and POS key to the validate endpoint and returns the parsed
            // reply. A success body that parses to null is returned as null. A 401 sets
            // isUnauthorized. Other HTTP errors log the keys that were sent and return the parsed
            // error body. A failure with no response returns an empty object. Any other exception
            // returns status false with the exception message as the only entry in message.
            LicenseResponseClass _responseProducts = null;
            try
            {
                AllowSsl();
                string api_parameters = "licenseKey=" + _licenseKey.Trim() + "&posKey=" + _posKey.Trim();
                byte[] byteArray = Encoding.UTF8.GetBytes(api_parameters);

                string stringResponse = string.Empty;
                string path_url = "api/v1/license/validate";
                var httpWebRequest = (HttpWebRequest)WebRequest.Create(_mainUrl.Trim() + path_url);
                httpWebRequest.Method = "POST";
                httpWebRequest.ContentType = "application/x-www-form-urlencoded";
                httpWebRequest.ContentLength = byteArray.Length;
                httpWebRequest.Headers.Add(_headerName, _headerValuePrefix + " " + _accessToken.Trim());
                Stream writeStream = httpWebRequest.GetRequestStream();
                writeStream.Write(byteArray, 0, byteArray.Length);

                try
                {
                    var httpResponse = httpWebRequest.GetResponse();
                    using (Stream dataStream = httpResponse.GetResponseStream())
                    {
                        if (dataStream != null)
                        {
                            using (var streamReader = new StreamReader(dataStream))
                            {
                                var result = streamReader.ReadToEnd();
                                _responseProducts = JsonConvert.DeserializeObject<LicenseResponseClass>(result);
                            }
                        }
                    }
                    return _responseProducts;
                }
                catch (WebException ex)
                {
                    using (var httpResponse = ex.Response)
                    {
                        var response = (HttpWebResponse)httpResponse;
                        if (response != null)
                        {
                            if (response.StatusCode == HttpStatusCode.Unauthorized)
                            {
                                _responseProducts = new LicenseResponseClass()
                                {
                                    isUnauthorized = true
                                };
                            }
                            else
                            {
                                // Logged before the error body is read, so the keys are recorded
                                // even if reading or parsing that body throws.
                                AppLog.Info("Send License Data: " + "licenseKey=" + _licenseKey.Trim() + ", &posKey=" + _posKey.Trim());

                                using (var streamReader = new StreamReader(response.GetResponseStream()))
                                {
                                    var result = streamReader.ReadToEnd();
                                    _responseProducts = JsonConvert.DeserializeObject<LicenseResponseClass>(result);
                                }
                                AppLog.Error("TelreVoClass", "VerifyLicense", ex.ToString(), "");
                            }
                        }
                    }


                    // Replaces null, which comes from a failure with no response or an error body
                    // that parses to null, so this path never returns null.
                    if (_responseProducts == null)
                        _responseProducts = new LicenseResponseClass();

                    return _responseProducts;
                }
            }
            catch (Exception ex)
            {
                // Any exception not handled above is turned into a reply, so the caller gets
                // status false and the reason in message instead of an exception.
                _responseProducts = new LicenseResponseClass
                {
                    status = false,
                    message = new string[] { ex.Message }
                };

                AppLog.Error("TelreVoClass", "VerifyLicense", ex.ToString(), "");
                return _responseProducts;
            }
        }

        public LicenseResponseClass VerifyLicense(string _licenseKey, string _mainUrl, string _headerName, string _headerValuePrefix, string _accessToken)
        {
            // Same flow as the overload above, but it sends only the licence key, uses the status
            // endpoint, and does not log the key on HTTP errors.
            LicenseResponseClass _responseProducts = null;
            try
            {
                AllowSsl();
                string api_parameters = "licenseKey=" + _licenseKey.Trim();
                byte[] byteArray = Encoding.UTF8.GetBytes(api_parameters);

                string stringResponse = string.Empty;
                string path_url = "api/v1/license/status";
                var httpWebRequest = (HttpWebRequest)WebRequest.Create(_mainUrl.Trim() + path_url);
                httpWebRequest.Method = "POST";
                httpWebRequest.ContentType = "application/x-www-form-urlencoded";
                httpWebRequest.ContentLength = byteArray.Length;
                httpWebRequest.Headers.Add(_headerName, _headerValuePrefix + " " + _accessToken.Trim());
                Stream writeStream = httpWebRequest.GetRequestStream();
                writeStream.Write(byteArray, 0, byteArray.Length);

                try
                {
                    var httpResponse = httpWebRequest.GetResponse();
                    using (Stream dataStream = httpResponse.GetResponseStream())
                    {
                        if (dataStream != null)
                        {
                            using (var streamReader = new StreamReader(dataStream))
                            {
                                var result = streamReader.ReadToEnd();
                                _responseProducts = JsonConvert.DeserializeObject<LicenseResponseClass>(result);
                            }
                        }
                    }
                    return _responseProducts;
                }
                catch (WebException ex)
                {
                    using (var httpResponse = ex.Response)
                    {
                        var response = (HttpWebResponse)httpResponse;
                        if (response != null)
                        {
                            if (response.StatusCode == HttpStatusCode.Unauthorized)
                            {
                                _responseProducts = new LicenseResponseClass()
                                {
                                    isUnauthorized = true
                                };
                            }
                            else
                            {
                                using (var streamReader = new StreamReader(response.GetResponseStream()))
                                {
                                    var result = streamReader.ReadToEnd();
                                    _responseProducts = JsonConvert.DeserializeObject<LicenseResponseClass>(result);
                                }
                                AppLog.Error("TelreVoClass", "VerifyLicense", ex.ToString(), "");
                            }
                        }
                    }


                    if (_responseProducts == null)
                        _responseProducts = new LicenseResponseClass();

                    return _responseProducts;
                }
            }
            catch (Exception ex)
            {
                _responseProducts = new LicenseResponseClass
                {
                    status = false,
                    message = new string[] { ex.Message }
                };

                AppLog.Error("TelreVoClass", "VerifyLicense", ex.ToString(), "");
                return _responseProducts;
            }
        }

        //Stock Update
        public ProductStockUpdateClass SendProductStockUpdate(int _productID, int _quantity, int _limit, string _accessToken, string _mainUrl, string _headerName, string _headerValuePrefix)
        {
            ProductStockUpdateDAO objProductStockUpdateDAO = new ProductStockUpdateDAO();
            // Sends one stock change and logs when the reply's status is false. Every path returns
            // the reply from StartSendProductStockUpdate as it is, or null when that call returned
            // null or threw an exception other than WebException.
            ProductStockUpdateClass objProductStockUpdateClass = null;
            try
            {
                objProductStockUpdateClass = StartSendProductStockUpdate(_productID, _quantity, _accessToken, _mainUrl, _headerName, _headerValuePrefix);
                if (objProductStockUpdateClass == null)
                    return objProductStockUpdateClass;

                // Logs the server's code and message. An unauthorized reply whose status is false
                // is logged here too before it is returned.
                if (!objProductStockUpdateClass.status)
                {
                    AppLog.Error("TelreVoClass", "SendProductStockUpdate", "Error in updating stock : \t" + "error code - " + objProductStockUpdateClass.code + " || error - " + objProductStockUpdateClass.message, "");
                }
                if (objProductStockUpdateClass != null)
                {
                    if (objProductStockUpdateClass.isUnauthorized)
                    {
                        return objProductStockUpdateClass;
                    }
                    else if (objProductStockUpdateClass.status)
                    {
                        return objProductStockUpdateClass;
                    }
                }
                return objProductStockUpdateClass;

            }
            catch (Exception ex)
            {
                AppLog.Error("TelreVoClass", "SendProductStockUpdate", ex.ToString(), "");
            }
            return objProductStockUpdateClass;
        }

        public ProductStockUpdateClass StartSendProductStockUpdate(int productID, int quantity, string accessToken, string mainUrl, string headerName, string headerValuePrefix)
        {
            // Sends the product id and quantity as query parameters of a GET request. It maps
            // errors the same way as the tile product request: a 401 sets isUnauthorized, other
            // HTTP errors return the parsed body, and a failure with no response returns an empty
            // object.
            AllowSsl();
            ProductStockUpdateClass objProductStockUpdateClass = null;
            // Both values are formatted with the current culture's integer formatting, so a
            // negative quantity keeps its minus sign.
            string url = "api/v1/productstock/update?_format=json&productId=" + productID.ToString().Trim() + "&quantity=" + quantity.ToString().Trim();
            var httpWebRequest = (HttpWebRequest)WebRequest.Create(mainUrl + url);

            httpWebRequest.Method = "GET";
            try
            {
                httpWebRequest.Headers.Add(headerName, headerValuePrefix + " " + accessToken.Trim());
                var httpResponse = (HttpWebResponse)httpWebRequest.GetResponse();
                using (var streamReader = new StreamReader(httpResponse.GetResponseStream()))
                {
                    var result = streamReader.ReadToEnd();
                    objProductStockUpdateClass = JsonConvert.DeserializeObject<ProductStockUpdateClass>(result);
                }
                return objProductStockUpdateClass;
            }
            catch (WebException ex)
            {
                using (var httpResponse = ex.Response)
                {
                    var response = (HttpWebResponse)httpResponse;
                    if (response != null)
                    {
                        if (response.StatusCode == HttpStatusCode.Unauthorized)
                        {
                            objProductStockUpdateClass = new ProductStockUpdateClass()
                            {
                                isUnauthorized = true
                            };
                        }
                        else
                        {
                            using (var streamReader = new StreamReader(response.GetResponseStream()))
                            {
                                var result = streamReader.ReadToEnd();
                                objProductStockUpdateClass = JsonConvert.DeserializeObject<ProductStockUpdateClass>(result);
                            }
                            AppLog.Error("TelreVoClass", "StartSendProductStockUpdate", ex.ToString(), "");
                        }

                    }
                }

                // Replaces null, which comes from a failure with no response or an error body that
                // parses to null, so this path never returns null.
                if (objProductStockUpdateClass == null)
                    objProductStockUpdateClass = new ProductStockUpdateClass();

                return objProductStockUpdateClass;
            }


        }


        //Send Order
        public MethodResponse SendOrder(int _posId, int _limit, int _maxAttempt, int _attemptDurationInHours, string _accessToken, string _mainUrl, string _headerName, string _headerValuePrefix, bool _isFullSync = false)
        {
            // Takes a batch of pending orders from OrderDAO.GetOrder, which receives _posId,
            // _limit, _maxAttempt and _attemptDurationInHours. It posts the whole batch in one
            // request and then records the result against each order. Status is true only when the
            // server reports success and every per-order update returns true. If any update
            // returns false, no flag is set on the response. A null batch also returns the
            // response untouched.
            MethodResponse objMethodResponse = new MethodResponse();
            OrdersReponse _ordersResponse = null;

            try
            {
                OrderDAO objOrderDAO = new OrderDAO();
                OrdersListClass orders = objOrderDAO.GetOrder(_posId, _limit, _maxAttempt, _attemptDurationInHours);

                if (orders != null)
                {
                    if (orders.orderData.Count > 0)
                    {
                        _ordersResponse = StartSendOrder(orders, _accessToken, _mainUrl, _headerName, _headerValuePrefix);

                        if (_ordersResponse == null)
                        {
                            objMethodResponse.Status = false;
                        }
                        else if (_ordersResponse.isUnauthorized)
                        {
                            objMethodResponse.IsUnauthorized = true;
                        }
                        else if (_ordersResponse != null)
                        {
                            // ToList makes every UpdateOrderSyncStatus call run before All is
                            // checked; All on the lazy sequence alone would stop at the first
                            // false and skip the remaining orders. The same server reply is
                            // applied to each order. Orders with no customer_info pass customer id
                            // 0.
                            if (orders.orderData.Select(o => objOrderDAO.UpdateOrderSyncStatus(_ordersResponse, o.orderId, _maxAttempt, o.customer_info != null ? o.customer_info.customerId : 0)).ToList().All(isUpdated => isUpdated))
                            {
                                if (_ordersResponse.status)
                                    objMethodResponse.Status = true;
                                else
                                {
                                    // The server's code and message are copied onto the
                                    // MethodResponse so the caller can show or act on the
                                    // rejection reason.
                                    AppLog.Error("TelreVoClass", "SendOrder", "Error in send order : \t" + "error code - " + _ordersResponse.code + " || error - " + _ordersResponse.message, "");
                                    objMethodResponse.Status = false;
                                    objMethodResponse.Code = _ordersResponse.code;
                                    objMethodResponse.Message = _ordersResponse.message;
                                }
                            }
                        }
                    }
                    else if (orders.orderData.Count == 0)
                    {
                        // An empty batch sets IsEmptyDataFound with Status false, so callers can
                        // tell "nothing to send" apart from a failed send.
                        objMethodResponse.Status = false;
                        objMethodResponse.IsEmptyDataFound = true;
                    }
                }
                return objMethodResponse;
            }
            catch (Exception ex)
            {
                // Also catches a null orderData list, which throws when Count is read, and
                // request-stream failures from StartSendOrder.
                AppLog.Error("TelreVoClass", "SendOrder", ex.ToString(), "");
                objMethodResponse.Status = false;
                return objMethodResponse;
            }
        }

        public MethodResponse SendOrder(OrdersListClass objListOrder, int _limit, int _maxAttempt, int _attemptDurationInHours, string _accessToken, string _mainUrl, string _headerName, string _headerValuePrefix, bool _isFullSync = false)
        {
            // Sends an order list supplied by the caller instead of reading one from the database,
            // and records no per-order sync status afterwards. Status follows only the server's
            // status flag, while an empty list still sets IsEmptyDataFound.
            MethodResponse objMethodResponse = new MethodResponse();
            OrdersReponse _ordersResponse = null;

            try
            {
                OrderDAO objOrderDAO = new OrderDAO();
                OrdersListClass orders = objListOrder;

                if (orders != null)
                {
                    if (orders.orderData.Count > 0)
                    {
                        _ordersResponse = StartSendOrder(orders, _accessToken, _mainUrl, _headerName, _headerValuePrefix);

                        if (_ordersResponse == null)
                        {
                            objMethodResponse.Status = false;
                        }
                        else if (_ordersResponse.isUnauthorized)
                        {
                            objMethodResponse.IsUnauthorized = true;
                        }
                        else if (_ordersResponse != null)
                        {
                            if (_ordersResponse.status)
                                objMethodResponse.Status = true;
                            else
                            {
                                AppLog.Error("TelreVoClass", "SendOrder", "Error in send order : \t" + "error code - " + _ordersResponse.code + " || error - " + _ordersResponse.message, "");
                                objMethodResponse.Status = false;
                                objMethodResponse.Code = _ordersResponse.code;
                                objMethodResponse.Message = _ordersResponse.message;
                            }
                        }
                    }
                    else if (orders.orderData.Count == 0)
                    {
                        objMethodResponse.Status = false;
                        objMethodResponse.IsEmptyDataFound = true;
                    }
                }
                return objMethodResponse;
            }
            catch (Exception ex)
            {
                AppLog.Error("TelreVoClass", "SendOrder", ex.ToString(), "");
                objMethodResponse.Status = false;
                return objMethodResponse;
            }
        }

        public OrdersReponse StartSendOrder(OrdersListClass orderForSync, string accessToken, string mainUrl, string headerName, string headerValuePrefix)
        {
            // Posts the whole batch as one JSON body to the order sync endpoint. A 401 sets
            // isUnauthorized, other HTTP errors return the parsed error body, and a failure with
            // no response returns an empty object.
            AllowSsl();
            OrdersReponse _responseOrders = null;
            string url = "api/v2/orders/sync";
            var httpWebRequest = (HttpWebRequest)WebRequest.Create(mainUrl + url);

            httpWebRequest.Method = "POST";

            // Dates are serialised as "yyyy-MM-dd HH:mm:ss" in the invariant culture, the same
            // format used for fromDate in the tile product request. Without this converter
            // Json.NET would write its default ISO 8601 form.
            var postData = JsonConvert.SerializeObject(orderForSync, Formatting.None, new JsonConverter[] { new IsoDateTimeConverter { DateTimeFormat = "yyyy-MM-dd HH:mm:ss", Culture = CultureInfo.InvariantCulture } });
            var data = Encoding.UTF8.GetBytes(postData);


            httpWebRequest.ContentType = "application/json";
            httpWebRequest.ContentLength = data.Length;
            httpWebRequest.Headers.Add(headerName, headerValuePrefix + " " + accessToken.Trim());
            // The body is written outside the try, so a WebException while opening or writing the
            // request stream, such as no connection, is not mapped here. It reaches SendOrder's
            // catch, which returns Status false.
            using (var stream = httpWebRequest.GetRequestStream())
                stream.Write(data, 0, data.Length);
            try
            {
                var httpResponse = (HttpWebResponse)httpWebRequest.GetResponse();
                using (var streamReader = new StreamReader(httpResponse.GetResponseStream()))
                {
                    var result = streamReader.ReadToEnd();
                    _responseOrders = JsonConvert.DeserializeObject<OrdersReponse>(result);
                }
                return _responseOrders;
            }
            catch (WebException ex)
            {
                using (var httpResponse = ex.Response)
                {
                    var response = (HttpWebResponse)httpResponse;
                    if (response != null)
                    {
                        if (response.StatusCode == HttpStatusCode.Unauthorized)
                        {
                            _responseOrders = new OrdersReponse()
                            {
                                isUnauthorized = true
                            };
                        }
                        else
                        {
                            // On a non-401 HTTP error the posted JSON is logged at info level
                            // before the error body is read, so the rejected batch can be matched
                            // to the error.
                            AppLog.Info("Send Order Data: " + postData);

                            using (var streamReader = new StreamReader(response.GetResponseStream()))
                            {
                                var result = streamReader.ReadToEnd();
                                _responseOrders = JsonConvert.DeserializeObject<OrdersReponse>(result);
                            }
                        }

                    }
                }

                if (_responseOrders == null)
                {
                    _responseOrders = new OrdersReponse();
                }
                // An error is logged only when the final object is neither successful nor
                // unauthorized. A 401, or an error body that still reports status true, is not
                // logged here.
                if (!_responseOrders.status && !_responseOrders.isUnauthorized)
                {
                    AppLog.Error("TelreVoClass", "StartSendOrder", ex.ToString(), "");
                }

                return _responseOrders;
            }
        }


        //Send Customer
        public MethodResponse SendCustomer(int _limit, int _maxAttempt, int _attemptDurationInHours, string _accessToken, string _mainUrl, string _headerName, string _headerValuePrefix, bool _isFullSync = false)
        {
            // Same flow as SendOrder(_posId, ...) but for customers. CustomerDAO.GetCustomer
            // selects the batch without a POS id, one request is posted, and then
            // UpdateCustomerSyncStatus is called for each customer with the shared reply and
            // _maxAttempt.
            MethodResponse objMethodResponse = new MethodResponse();
            CustomersReponse _customerResponse = null;

            try
            {
                CustomerDAO objCustomerDAO = new CustomerDAO();
                CustomersListClass customers = objCustomerDAO.GetCustomer(_limit, _maxAttempt, _attemptDurationInHours);

                if (customers != null)
                {
                    if (customers.customerData.Count > 0)
                    {
                        _customerResponse = StartSendCustomer(customers, _accessToken, _mainUrl, _headerName, _headerValuePrefix);

                        if (_customerResponse == null)
                        {
                            objMethodResponse.Status = false;
                        }
                        else if (_customerResponse.isUnauthorized)
                        {
                            objMethodResponse.IsUnauthorized = true;
                        }
                        else if (_customerResponse != null)
                        {
                            // ToList runs every UpdateCustomerSyncStatus call before All is
                            // checked, so a false result for one customer does not skip the
                            // updates for the rest.
                            if (customers.customerData.Select(c => objCustomerDAO.UpdateCustomerSyncStatus(_customerResponse, c.customerId, _maxAttempt)).ToList().All(isUpdated => isUpdated))
                            {
                                if (_customerResponse.status)
                                    objMethodResponse.Status = true;
                                else
                                {
                                    AppLog.Error("TelreVoClass", "SendCustomer", "Error in send customer : \t" + "error code - " + _customerResponse.code + " || error - " + _customerResponse.message, "");
                                    objMethodResponse.Status = false;
                                    objMethodResponse.Code = _customerResponse.code;
                                    objMethodResponse.Message = _customerResponse.message;
                                }
                            }
                        }
                    }
                    else if (customers.customerData.Count == 0)
                    {
                        // An empty batch sets IsEmptyDataFound with Status false, which is
                        // distinct from a failed send.
                        objMethodResponse.Status = false;
                        objMethodResponse.IsEmptyDataFound = true;
                    }
                }
                return objMethodResponse;
            }
            catch (Exception ex)
            {
                // Also catches request-stream failures from StartSendCustomer, which are thrown
                // outside its own try block.
                AppLog.Error("TelreVoClass", "SendCustomer", ex.ToString(), "");
                objMethodResponse.Status = false;
                return objMethodResponse;
            }
        }

        public CustomersReponse StartSendCustomer(CustomersListClass customerForSync, string accessToken, string mainUrl, string headerName, string headerValuePrefix)
        {
            // Mirrors StartSendOrder for customers: the same date format, header, JSON body and
            // error mapping, sent to the customer sync endpoint.
            AllowSsl();
            CustomersReponse _responseCustomers = null;
            string url = "api/v2/customers/sync";
            var httpWebRequest = (HttpWebRequest)WebRequest.Create(mainUrl + url);

            httpWebRequest.Method = "POST";

            var postData = JsonConvert.SerializeObject(customerForSync, Formatting.None, new JsonConverter[] { new IsoDateTimeConverter { DateTimeFormat = "yyyy-MM-dd HH:mm:ss", Culture = CultureInfo.InvariantCulture } });
            var data = Encoding.UTF8.GetBytes(postData);


            httpWebRequest.ContentType = "application/json";
            httpWebRequest.ContentLength = data.Length;
            httpWebRequest.Headers.Add(headerName, headerValuePrefix + " " + accessToken.Trim());
            // Written outside the try, so a WebException here is not turned into a reply and
            // reaches SendCustomer's catch.
            using (var stream = httpWebRequest.GetRequestStream())
                stream.Write(data, 0, data.Length);

            try
            {
                var httpResponse = (HttpWebResponse)httpWebRequest.GetResponse();
                using (var streamReader = new StreamReader(httpResponse.GetResponseStream()))
                {
                    var result = streamReader.ReadToEnd();
                    _responseCustomers = JsonConvert.DeserializeObject<CustomersReponse>(result);
                }
                return _responseCustomers;
            }
            catch (WebException ex)
            {
                using (var httpResponse = ex.Response)
                {
                    var response = (HttpWebResponse)httpResponse;
                    if (response != null)
                    {
                        if (response.StatusCode == HttpStatusCode.Unauthorized)
                        {
                            _responseCustomers = new CustomersReponse()
                            {
                                isUnauthorized = true
                            };
                        }
                        else
                        {
                            // Logs the posted customer JSON at info level before the error body is
                            // read.
                            AppLog.Info("Send Customer Data: " + postData);

                            using (var streamReader = new StreamReader(response.GetResponseStream()))
                            {
                                var result = streamReader.ReadToEnd();
                                _responseCustomers = JsonConvert.DeserializeObject<CustomersReponse>(result);
                            }
                        }

                    }
                }

                if (_responseCustomers == null)
                {
                    _responseCustomers = new CustomersReponse();
                }
                // Logged only when the final object is neither successful nor unauthorized,
                // matching StartSendOrder.
                if (!_responseCustomers.status && !_responseCustomers.isUnauthorized)
                {
                    AppLog.Error("TelreVoClass", "StartSendCustomer", ex.ToString(), "");
                }

                return _responseCustomers;
            }
        }
    }
}
