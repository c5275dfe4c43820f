/*
 * Pulls tile folders, tile groups, tiles, products and product units from an HTTP JSON API, a page
 * at a time, and hands each page to a DAO for storage. Each private StartReceive* method sends one
 * authenticated GET with fromDate, offset and limit, deserializes the reply with Json.NET and
 * reports HTTP 401 through an isUnauthorized flag. The public Receive* methods loop over pages,
 * adding the limit to the offset until a short page arrives. They then store the server timestamp
 * from the first page as the DAO's sync date. When old tile data is removed, the tile-related
 * Receive* methods call each other as full syncs, so groups, folders, tiles and tile products are
 * reloaded together before the tile copy check decides whether the date is written.
 */
using System;
using System.Collections.Generic;
using System.Net;
using Newtonsoft.Json;
using TelreVo.DAO;
using TelreVo.Common;
using TelreVo.DTO;
using System.Globalization;

namespace TelreVo
{
    public partial class TelreVoClass
    {
        /// <summary>
        /// Fetches one page of product units with a single authenticated GET and deserializes the
        /// body into ProductUnitClass. A successful reply returns the deserialized body as is. A
        /// 401 returns an instance with isUnauthorized set. Any other HTTP error status has its
        /// body deserialized into the same type and the exception logged. A WebException without a
        /// response yields an empty instance. Exceptions other than WebException are not caught
        /// here and reach the caller.
        /// </summary>
        private ProductUnitClass StartReceiveProductUnitList(DateTime lastSyncDate, int offset, int limit, string accessToken, string mainUrl, string headerName, string headerValuePrefix)
        {
            AllowSsl();
            ProductUnitClass productUnitClass = null;
            // fromDate is formatted with the invariant culture, so digits and separators don't
            // change with the machine's locale. Offset and limit are plain integers: offset 200
            // and limit 100 give "&offset=200&limit=100". mainUrl is prepended with no separator,
            // so it must end with its own slash for the path to join correctly.
            string url = "api/v1/productunit/list?_format=json&fromDate=" + lastSyncDate.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture).Trim()
                + "&offset=" + offset.ToString().Trim() + "&limit=" + limit.ToString().Trim();
            var httpWebRequest = (HttpWebRequest)WebRequest.Create(mainUrl + url);
            httpWebRequest.Method = "GET";
            try
            {
                // The header value is the prefix, one space and the trimmed token, so prefix P and
                // token T give "P T". A null accessToken throws from Trim; that is not a
                // WebException, so it leaves this method uncaught.
                httpWebRequest.Headers.Add(headerName, headerValuePrefix + " " + accessToken.Trim());
                // GetResponse throws WebException for error statuses such as 4xx and 5xx, so only
                // successful replies are read in this block.
                using (HttpWebResponse response = (HttpWebResponse)httpWebRequest.GetResponse())
                {
                    using (var reader = new System.IO.StreamReader(response.GetResponseStream()))
                    {
                        var result = reader.ReadToEnd();
                        // If deserialization yields null, that null is returned unchanged, and the
                        // Receive* callers treat a null page as a failure.
                        productUnitClass = JsonConvert.DeserializeObject<ProductUnitClass>(result);
                    }
                }
                return productUnitClass;
            }
            catch (WebException webException)
            {
                // Response is null when the request failed before any HTTP reply arrived, such as
                // on a connection error. The using block disposes the error response when one
                // exists.
                using (var httpResponse = (HttpWebResponse)webException.Response)
                {
                    if (httpResponse != null)
                    {
                        // A 401 is reported by the flag alone, without reading the body, so
                        // callers can tell an authorization failure apart from other errors.
                        if (httpResponse.StatusCode == HttpStatusCode.Unauthorized)
                        {
                            productUnitClass = new ProductUnitClass() { isUnauthorized = true };
                        }
                        else
                        {
                            // The error body is deserialized into the same type, so the caller can
                            // read its status, code and message. A body that isn't valid JSON
                            // throws from here, and that exception is not caught by this handler.
                            using (var reader = new System.IO.StreamReader(httpResponse.GetResponseStream()))
                            {
                                var result = reader.ReadToEnd();
                                productUnitClass = JsonConvert.DeserializeObject<ProductUnitClass>(result);
                            }
                            // The full exception text is logged only for non-401 responses; 401s
                            // and requests with no response are not logged here.
                            AppLog.Error("TelreVoClass", "StartReceiveProductUnitList", webException.ToString(), "");
                        }
                    }
                }

                // Guarantees a non-null result after a WebException, covering both the
                // missing-response case and an error body that deserializes to null.
                if (productUnitClass == null)
                    productUnitClass = new ProductUnitClass();
            }
            return productUnitClass;
        }

        /// <summary>
        /// Fetches one page of products, with the same URL shape, header and error handling as
        /// StartReceiveProductUnitList but for the product endpoint and ProductClass.
        /// ReceiveProductsList calls it once per page.
        /// </summary>
        private ProductClass StartReceiveProductsList(DateTime lastSyncDate, int offset, int limit, string accessToken, string mainUrl, string headerName, string headerValuePrefix)
        {
            AllowSsl();
            ProductClass productClass = null;
            // The date format matches the other list endpoints, so one stored sync date can be
            // sent to any of them in the same form.
            string url = "api/v1/product/list?_format=json&fromDate=" + lastSyncDate.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture).Trim()
                + "&offset=" + offset.ToString().Trim() + "&limit=" + limit.ToString().Trim();
            var httpWebRequest = (HttpWebRequest)WebRequest.Create(mainUrl + url);
            httpWebRequest.Method = "GET";
            try
            {
                // The header is added inside the try block, so only WebExceptions raised from here
                // on get the status-based handling below.
                httpWebRequest.Headers.Add(headerName, headerValuePrefix + " " + accessToken.Trim());
                using (HttpWebResponse response = (HttpWebResponse)httpWebRequest.GetResponse())
                {
                    using (var reader = new System.IO.StreamReader(response.GetResponseStream()))
                    {
                        var result = reader.ReadToEnd();
                        productClass = JsonConvert.DeserializeObject<ProductClass>(result);
                    }
                }
                // On success the deserialized page is returned directly, null included; the
                // fallback to an empty instance applies only on the error path.
                return productClass;
            }
            catch (WebException webException)
            {
                using (var httpResponse = (HttpWebResponse)webException.Response)
                {
                    if (httpResponse != null)
                    {
                        if (httpResponse.StatusCode == HttpStatusCode.Unauthorized)
                        {
                            productClass = new ProductClass() { isUnauthorized = true };
                        }
                        else
                        {
                            using (var reader = new System.IO.StreamReader(httpResponse.GetResponseStream()))
                            {
                                var result = reader.ReadToEnd();
                                // A non-401 error body becomes a normal ProductClass, so its
                                // status, code and message flow to ReceiveProductsList like any
                                // server reply.
                                productClass = JsonConvert.DeserializeObject<ProductClass>(result);
                            }
                            AppLog.Error("TelreVoClass", "StartReceiveProductsList", webException.ToString(), "");
                        }
                    }
                }

                // An empty ProductClass is returned when the failed request produced no usable
                // body.
                if (productClass == null)
                    productClass = new ProductClass();
            }
            return productClass;
        }

        /// <summary>
        /// Fetches one page of tile folders, using the same request and error handling as the
        /// product fetchers inside a loop that adds one repeat rule. On an incremental call
        /// (isFullSync false), if the reply reports total_count above zero, the same offset and
        /// limit are requested again. This time lastSyncDate is replaced by
        /// CoreHelper.DefaultDateTime, the date the callers use for a full sync, and that second
        /// reply is returned. Example: an incremental page reports 3 changed folders, so the page
        /// is fetched again from the default date and that reply is the one returned.
        /// </summary>
        private FolderClass StartReceiveFoldersList(DateTime lastSyncDate, int offset, int limit, string accessToken, string mainUrl, string headerName, string headerValuePrefix, bool isFullSync)
        {
            bool isAlreadyProceed = false;
            AllowSsl();
            // The loop runs at most twice, because isAlreadyProceed is set before the only
            // continue.
            while (true)
            {
                FolderClass folderClass = null;
                // The URL and request are rebuilt on every pass, so the second pass sends the
                // replaced lastSyncDate.
                string url = "api/v1/tilefolder/list?_format=json&fromDate=" + lastSyncDate.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture).Trim()
                    + "&offset=" + offset.ToString().Trim() + "&limit=" + limit.ToString().Trim();
                var httpWebRequest = (HttpWebRequest)WebRequest.Create(mainUrl + url);
                httpWebRequest.Method = "GET";
                try
                {
                    httpWebRequest.Headers.Add(headerName, headerValuePrefix + " " + accessToken.Trim());
                    using (HttpWebResponse response = (HttpWebResponse)httpWebRequest.GetResponse())
                    {
                        using (var reader = new System.IO.StreamReader(response.GetResponseStream()))
                        {
                            var result = reader.ReadToEnd();
                            folderClass = JsonConvert.DeserializeObject<FolderClass>(result);
                            // A full sync, a zero total_count or an already repeated pass all fall
                            // through and return this reply. Only the first incremental reply that
                            // finds changes is discarded.
                            if (folderClass.total_count > 0 && !isFullSync && !isAlreadyProceed)
                            {
                                lastSyncDate = CoreHelper.DefaultDateTime;
                                isAlreadyProceed = true;
                                // continue leaves both using blocks, which disposes the reader and
                                // the response before the next pass begins.
                                continue;
                            }
                        }
                    }
                    // Reached on a full sync, on an incremental reply with total_count 0, or on
                    // the repeated pass.
                    return folderClass;
                }
                catch (WebException webException)
                {
                    // Error handling matches the product fetchers. Any error ends the loop, with
                    // no repeat from the default date.
                    using (var httpResponse = (HttpWebResponse)webException.Response)
                    {
                        if (httpResponse != null)
                        {
                            if (httpResponse.StatusCode == HttpStatusCode.Unauthorized)
                            {
                                folderClass = new FolderClass() { isUnauthorized = true };
                            }
                            else
                            {
                                using (var reader = new System.IO.StreamReader(httpResponse.GetResponseStream()))
                                {
                                    var result = reader.ReadToEnd();
                                    folderClass = JsonConvert.DeserializeObject<FolderClass>(result);
                                }
                                AppLog.Error("TelreVoClass", "StartReceiveFoldersList", webException.ToString(), "");
                            }
                        }
                    }

                    // Gives a non-null result when no response or no usable body was received.
                    if (folderClass == null)
                        folderClass = new FolderClass();
                    return folderClass;
                }
            }
        }

        /// <summary>
        /// Fetches one page of tile groups. It works the same way as StartReceiveFoldersList,
        /// including the single repeat from CoreHelper.DefaultDateTime when an incremental reply
        /// reports any matching rows, but uses the tilegroup endpoint and TileGroupClass.
        /// </summary>
        private TileGroupClass StartReceiveTileGroupList(DateTime lastSyncDate, int offset, int limit, string accessToken, string mainUrl, string headerName, string headerValuePrefix, bool isFullSync)
        {
            // Limits the date reset to one repeat per call. The flag is local, so every page
            // request from ReceiveTileGroupList can repeat once.
            bool isAlreadyProceed = false;
            AllowSsl();
            while (true)
            {
                TileGroupClass tileGroupClass = null;
                // Offset and limit stay the same across the repeat; only fromDate changes.
                string url = "api/v1/tilegroup/list?_format=json&fromDate=" + lastSyncDate.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture).Trim()
                    + "&offset=" + offset.ToString().Trim() + "&limit=" + limit.ToString().Trim();
                var httpWebRequest = (HttpWebRequest)WebRequest.Create(mainUrl + url);
                httpWebRequest.Method = "GET";
                try
                {
                    httpWebRequest.Headers.Add(headerName, headerValuePrefix + " " + accessToken.Trim());
                    using (HttpWebResponse response = (HttpWebResponse)httpWebRequest.GetResponse())
                    {
                        using (var reader = new System.IO.StreamReader(response.GetResponseStream()))
                        {
                            var result = reader.ReadToEnd();
                            tileGroupClass = JsonConvert.DeserializeObject<TileGroupClass>(result);
                            // total_count comes from the incremental reply; any value above zero
                            // discards that reply in favour of a request from the default date.
                            if (tileGroupClass.total_count > 0 && !isFullSync && !isAlreadyProceed)
                            {
                                lastSyncDate = CoreHelper.DefaultDateTime;
                                isAlreadyProceed = true;
                                continue;
                            }
                        }
                    }
                    return tileGroupClass;
                }
                catch (WebException webException)
                {
                    using (var httpResponse = (HttpWebResponse)webException.Response)
                    {
                        if (httpResponse != null)
                        {
                            if (httpResponse.StatusCode == HttpStatusCode.Unauthorized)
                            {
                                // A 401 yields a TileGroupClass that carries only the flag;
                                // ReceiveTileGroupList then returns IsUnauthorized without saving
                                // anything.
                                tileGroupClass = new TileGroupClass() { isUnauthorized = true };
                            }
                            else
                            {
                                using (var reader = new System.IO.StreamReader(httpResponse.GetResponseStream()))
                                {
                                    var result = reader.ReadToEnd();
                                    tileGroupClass = JsonConvert.DeserializeObject<TileGroupClass>(result);
                                }
                                AppLog.Error("TelreVoClass", "StartReceiveTileGroupList", webException.ToString(), "");
                            }
                        }
                    }

                    // Gives a non-null result when no response or no usable body was received; the
                    // method returns here on every error.
                    if (tileGroupClass == null)
                        tileGroupClass = new TileGroupClass();
                    return tileGroupClass;
                }
            }
        }

        /// <summary>
        /// Fetches one page of tiles. It works like StartReceiveFoldersList and
        /// StartReceiveTileGroupList, including the one repeat from CoreHelper.DefaultDateTime on
        /// an incremental reply that reports changes, but uses the tile endpoint and TileClass.
        /// </summary>
        private TileClass StartReceiveTilesList(DateTime lastSyncDate, int offset, int limit, string accessToken, string mainUrl, string headerName, string headerValuePrefix, bool isFullSync)
        {
            bool isAlreadyProceed = false;
            AllowSsl();
            while (true)
            {
                TileClass tileClass = null;
                string url = "api/v1/tile/list?_format=json&fromDate=" + lastSyncDate.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture).Trim()
                    + "&offset=" + offset.ToString().Trim() + "&limit=" + limit.ToString().Trim();
                var httpWebRequest = (HttpWebRequest)WebRequest.Create(mainUrl + url);
                httpWebRequest.Method = "GET";
                try
                {
                    httpWebRequest.Headers.Add(headerName, headerValuePrefix + " " + accessToken.Trim());
                    using (HttpWebResponse response = (HttpWebResponse)httpWebRequest.GetResponse())
                    {
                        using (var reader = new System.IO.StreamReader(response.GetResponseStream()))
                        {
                            var result = reader.ReadToEnd();
                            tileClass = JsonConvert.DeserializeObject<TileClass>(result);
                            // Same repeat rule: changes found since lastSyncDate make the page be
                            // fetched again with the default date, at most once per call.
                            if (tileClass.total_count > 0 && !isFullSync && !isAlreadyProceed)
                            {
                                lastSyncDate = CoreHelper.DefaultDateTime;
                                isAlreadyProceed = true;
                                continue;
                            }
                        }
                    }
                    // The returned page is either the only reply or the repeated one, never both.
                    return tileClass;
                }
                catch (WebException webException)
                {
                    using (var httpResponse = (HttpWebResponse)webException.Response)
                    {
                        if (httpResponse != null)
                        {
                            if (httpResponse.StatusCode == HttpStatusCode.Unauthorized)
                            {
                                tileClass = new TileClass() { isUnauthorized = true };
                            }
                            else
                            {
                                using (var reader = new System.IO.StreamReader(httpResponse.GetResponseStream()))
                                {
                                    var result = reader.ReadToEnd();
                                    // A non-401 error body is returned as a normal TileClass; its
                                    // status, code and message then decide the caller's response.
                                    tileClass = JsonConvert.DeserializeObject<TileClass>(result);
                                }
                                AppLog.Error("TelreVoClass", "StartReceiveTilesList", webException.ToString(), "");
                            }
                        }
                    }

                    if (tileClass == null)
                        tileClass = new TileClass();
                    // Returns the error-derived or empty TileClass; errors never trigger the
                    // date-reset repeat.
                    return tileClass;
                }
            }
        }

        /// <summary>
        /// Synchronizes products page by page and returns a MethodResponse describing the run.
        /// Status becomes true only when paging ends with no save failure and no exception. Early
        /// returns cover four cases: a null page (Status false), a 401 (IsUnauthorized set, Status
        /// not assigned), a server failure (Status false with the server's code and message), and
        /// no products at all (Status false with IsEmptyDataFound). _posId is passed through to
        /// SaveProducts.
        /// </summary>
        public MethodResponse ReceiveProductsList(int _limit, string _accessToken, string _mainUrl, string _headerName, string _headerValuePrefix, int _posId, bool _isFullSync = false)
        {
            MethodResponse methodResponse = new MethodResponse();

            ProductDAO productDAO;
            int offset;

            bool isAnyError = false;
            bool isFirstTime = true;
            DateTime lastSyncDate;
            // Taken from the first page only, so every page of one run is stamped with the same
            // value when the sync date is stored.
            DateTime dateTimeBeforeQryExec = CoreHelper.DefaultDateTime;

            try
            {
                productDAO = new ProductDAO();

                offset = 0;

                // A full sync starts from CoreHelper.DefaultDateTime; an incremental one starts
                // from the date stored in the DAO.
                if (_isFullSync)
                    lastSyncDate = CoreHelper.DefaultDateTime;
                else
                    lastSyncDate = productDAO.GetProductLastSyncDate();

                // Paging loop: offset grows by _limit after each saved page, and the first page
                // shorter than _limit ends it. Example with _limit 100 and 250 products: offsets
                // 0, 100 and 200 return 100, 100 and 50 rows, and the 50-row page ends the loop
                // and, if its save succeeded, records the sync date. With exactly 200 products,
                // the third request returns nothing and the empty-page branch records the date
                // instead.
                while (true)
                {
                    ProductClass productClass = StartReceiveProductsList(lastSyncDate, offset, _limit, _accessToken, _mainUrl, _headerName, _headerValuePrefix);
                    // The fetcher returns null only when a successful reply deserializes to null.
                    if (productClass == null)
                    {
                        methodResponse.Status = false;
                        return methodResponse;
                    }
                    else if (productClass.isUnauthorized)
                    {
                        // Returns without setting Status, so callers check IsUnauthorized first.
                        methodResponse.IsUnauthorized = true;
                        return methodResponse;
                    }
                    else if (!productClass.status)
                    {
                        // status false in a parsed reply covers both a rejected request and the
                        // body of a non-401 HTTP error, as read by the fetcher.
                        AppLog.Error("TelreVoClass", "ReceiveProductsList", "Error in getting products : \terror code - " + productClass.code + " || error - " + productClass.message, "");
                        methodResponse.Status = false;
                        methodResponse.Code = productClass.code;
                        methodResponse.Message = productClass.message;
                        return methodResponse;
                    }

                    // products may be null; the check below sends a null list to the empty-page
                    // branch.
                    IList<ProductDTO> products = productClass.products;

                    // Every page carries a timestamp, but isFirstTime keeps only the first one.
                    if (isFirstTime)
                    {
                        dateTimeBeforeQryExec = productClass.dateTimeBeforeQryExec;
                        isFirstTime = false;
                    }

                    if (products != null && products.Count > 0)
                    {
                        // A true result from SaveProducts is treated as an error: it stops paging,
                        // blocks the sync date update and makes the final Status false.
                        isAnyError = productDAO.SaveProducts(products, _accessToken, _mainUrl, _headerName, _headerValuePrefix, _posId);
                        offset = offset + _limit;
                        // A page with fewer rows than _limit is the last one. A failed save on it
                        // leaves the sync date unchanged, so the next incremental run starts from
                        // the old date again.
                        if (products.Count < _limit)
                        {
                            if (!isAnyError)
                            {
                                productDAO.UpdateSyncDateTime(dateTimeBeforeQryExec);
                            }
                            break;
                        }
                        else
                        {
                            // A failed save on a full page stops paging at once, so later pages
                            // are never fetched.
                            if (isAnyError)
                            {
                                break;
                            }
                        }
                    }
                    else
                    {
                        // Reached with a null or empty list, either on the first page or on a
                        // later page after an exact multiple of _limit rows. The date is recorded
                        // before total_count is checked, so an incremental run that finds nothing
                        // new still advances it.
                        productDAO.UpdateSyncDateTime(dateTimeBeforeQryExec);
                        // total_count 0 means the server has no matching products at all.
                        // IsEmptyDataFound lets callers tell this apart from a real failure, as
                        // the tile methods here do.
                        if (productClass.total_count == 0)
                        {
                            methodResponse.Status = false;
                            methodResponse.IsEmptyDataFound = true;
                            return methodResponse;
                        }
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception, such as a JsonException from a malformed body or a DAO error, is
                // logged and ends the run with Status false.
                isAnyError = true;
                AppLog.Error("TelreVoClass", "ReceiveProductsList", ex.ToString(), "");
            }

            // Reached after a normal break or a caught exception. isAnyError holds the last page's
            // save result or the exception flag.
            if (!isAnyError)
                methodResponse.Status = true;
            else
                methodResponse.Status = false;

            return methodResponse;
        }

        /// <summary>
        /// Synchronizes tile folders with the same paging and response rules as
        /// ReceiveProductsList, plus an optional rebuild of all tile data. When _isRemoveAllOldData
        /// is set on an incremental run, the first non-empty page calls RemoveOldFolderAndTileData.
        /// After a successful removal, tile groups are reloaded in full and the folder pages are
        /// saved; after the last page, tiles and tile products are reloaded in full, and the date
        /// is written only if IsCopyTilesDataSuccessful is true. ReceiveTileGroupList and
        /// ReceiveTilesList are called with _isFullSync true and _isRemoveAllOldData false, which
        /// skips their removal branches.
        /// </summary>
        public MethodResponse ReceiveFoldersList(int _limit, string _accessToken, string _mainUrl, string _headerName, string _headerValuePrefix, bool _isFullSync = false
            , bool _isRemoveAllOldData = false)
        {
            MethodResponse methodResponse = new MethodResponse();

            // Set once removal has succeeded and tile groups have been reloaded, so later pages
            // skip both steps.
            bool isAlreadyProceed = false;

            FolderDAO folderDAO;
            int offset;

            bool isAnyError = false;
            bool isFirstTime = true;
            // Result of the removal. It decides whether the last page runs the full tile reload
            // and copy check.
            bool isOldDataRemoved = false;
            DateTime lastSyncDate;
            DateTime dateTimeBeforeQryExec = CoreHelper.DefaultDateTime;

            try
            {
                folderDAO = new FolderDAO();
                // Used only for the final IsCopyTilesDataSuccessful check; removal goes through a
                // separate instance created on each page.
                TileGroupDAO tileGroupDAO = new TileGroupDAO();
                offset = 0;

                if (_isFullSync)
                    lastSyncDate = CoreHelper.DefaultDateTime;
                else
                    lastSyncDate = folderDAO.GetFolderLastSyncDate();

                while (true)
                {
                    // Passing _isFullSync lets the fetcher repeat an incremental page from
                    // CoreHelper.DefaultDateTime when that page reports changes.
                    FolderClass folderClass = StartReceiveFoldersList(lastSyncDate, offset, _limit, _accessToken, _mainUrl, _headerName, _headerValuePrefix, _isFullSync);
                    if (folderClass == null)
                    {
                        methodResponse.Status = false;
                        return methodResponse;
                    }
                    else if (folderClass.isUnauthorized)
                    {
                        methodResponse.IsUnauthorized = true;
                        return methodResponse;
                    }
                    else if (!folderClass.status)
                    {
                        AppLog.Error("TelreVoClass", "ReceiveFoldersList", "Error in getting folders : \terror code - " + folderClass.code + " || error - " + folderClass.message, "");
                        methodResponse.Status = false;
                        methodResponse.Code = folderClass.code;
                        methodResponse.Message = folderClass.message;
                        return methodResponse;
                    }

                    IList<FolderDTO> folders = folderClass.tile_folder;

                    if (isFirstTime)
                    {
                        dateTimeBeforeQryExec = folderClass.dateTimeBeforeQryExec;
                        isFirstTime = false;
                    }

                    // Unlike the product loop, an empty page at offset above zero enters this
                    // branch. There it counts as a short last page (0 < _limit) and runs the
                    // completion steps. Only a null list or an empty first page goes to the else
                    // branch.
                    if (folders != null && (folders.Count > 0 || offset > 0))
                    {
                        TileGroupDAO _tileGroupDAO = new TileGroupDAO();
                        // Removal applies only to incremental runs. A full folder sync, including
                        // the one started by ReceiveTileGroupList, never removes data.
                        if (!_isFullSync && _isRemoveAllOldData)
                        {
                            // If removal reports false, isAlreadyProceed stays false and removal
                            // is tried again on the next page.
                            if (!isAlreadyProceed)
                                isOldDataRemoved = _tileGroupDAO.RemoveOldFolderAndTileData();

                            if (isOldDataRemoved && !isAlreadyProceed)
                            {
                                isAlreadyProceed = true;

                                // Groups are reloaded in full before any folder is saved. A result
                                // that is neither Status true nor IsEmptyDataFound aborts the run
                                // with Status false and leaves the folder sync date unchanged.
                                MethodResponse meth = ReceiveTileGroupList(_limit, _accessToken, _mainUrl, _headerName, _headerValuePrefix, true);
                                if (!(meth.Status || meth.IsEmptyDataFound))
                                {
                                    methodResponse.Status = false;
                                    return methodResponse;
                                }
                            }
                        }

                        // A true result from SaveFolders counts as a save error, exactly as in the
                        // product loop.
                        isAnyError = folderDAO.SaveFolders(folders);
                        offset = offset + _limit;
                        // The last page runs the completion steps only when its own save
                        // succeeded.
                        if (folders.Count < _limit)
                        {
                            if (!isAnyError)
                            {
                                // With removal requested, the date is written only after tiles and
                                // tile products reload and the copy check passes. If removal had
                                // reported false, no date is written in this run.
                                if (!_isFullSync && _isRemoveAllOldData)
                                {
                                    if (isOldDataRemoved)
                                    {

                                        // Each nested step accepts Status true or
                                        // IsEmptyDataFound, so an empty server list doesn't stop
                                        // the chain; any other result returns Status false at
                                        // once.
                                        MethodResponse meth = ReceiveTilesList(_limit, _accessToken, _mainUrl, _headerName, _headerValuePrefix, true);
                                        if (meth.Status || meth.IsEmptyDataFound)
                                        {
                                            meth = ReceiveTileProductsList(_limit, _accessToken, _mainUrl, _headerName, _headerValuePrefix, true);
                                            if (meth.Status || meth.IsEmptyDataFound)
                                            {
                                                // A false copy check fails the run and leaves the
                                                // stored folder sync date as it was.
                                                if (tileGroupDAO.IsCopyTilesDataSuccessful())
                                                    folderDAO.UpdateSyncDateTime(dateTimeBeforeQryExec);
                                                else
                                                {
                                                    methodResponse.Status = false;
                                                    return methodResponse;
                                                }
                                            }
                                            else if (!meth.Status)
                                            {
                                                methodResponse.Status = false;
                                                return methodResponse;
                                            }

                                        }
                                        else if (!meth.Status)
                                        {
                                            methodResponse.Status = false;
                                            return methodResponse;
                                        }

                                    }
                                }
                                else
                                {
                                    // Without a removal request, the short last page records the
                                    // first page's timestamp.
                                    folderDAO.UpdateSyncDateTime(dateTimeBeforeQryExec);
                                }
                            }
                            break;
                        }
                        else
                        {
                            if (isAnyError)
                            {
                                break;
                            }
                        }
                    }
                    else
                    {
                        // Reached only with a null list or an empty first page; the date is
                        // recorded even when IsEmptyDataFound is returned next.
                        folderDAO.UpdateSyncDateTime(dateTimeBeforeQryExec);
                        if (folderClass.total_count == 0)
                        {
                            methodResponse.Status = false;
                            methodResponse.IsEmptyDataFound = true;
                            return methodResponse;
                        }
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                // Exceptions from nested Receive* calls are caught inside those calls. Only this
                // method's own fetch, parse or DAO exceptions arrive here.
                isAnyError = true;
                AppLog.Error("TelreVoClass", "ReceiveFoldersList", ex.ToString(), "");
            }

            if (!isAnyError)
                methodResponse.Status = true;
            else
                methodResponse.Status = false;

            return methodResponse;
        }
        
        /// <summary>
        /// Synchronizes tile groups page by page, like the other Receive* methods. When
        /// _isRemoveAllOldData is set, for full and incremental runs alike, the first non-empty
        /// page calls RemoveOldFolderAndTileData. After the last page, a successful removal
        /// triggers full reloads of folders, tiles and tile products, then the tile copy check,
        /// before the sync date is written. ReceiveFoldersList and ReceiveTilesList call this
        /// method with _isFullSync true and _isRemoveAllOldData false, which skips the removal and
        /// the reload chain.
        /// </summary>
        public MethodResponse ReceiveTileGroupList(int _limit, string _accessToken, string _mainUrl, string _headerName, string _headerValuePrefix, bool _isFullSync = false
            , bool _isRemoveAllOldData = false)
        {
            MethodResponse methodResponse = new MethodResponse();

            // Set once removal succeeds, so no later page of this run calls
            // RemoveOldFolderAndTileData again.
            bool isAlreadyProceed = false;

            TileGroupDAO tileGroupDAO;
            int offset;

            bool isAnyError = false;
            bool isFirstTime = true;
            bool isOldDataRemoved = false;
            DateTime lastSyncDate;
            DateTime dateTimeBeforeQryExec = CoreHelper.DefaultDateTime;

            try
            {
                tileGroupDAO = new TileGroupDAO();
                offset = 0;

                // A full sync starts from CoreHelper.DefaultDateTime; otherwise the tile group
                // DAO's stored date is used.
                if (_isFullSync)
                    lastSyncDate = CoreHelper.DefaultDateTime;
                else
                    lastSyncDate = tileGroupDAO.GetTileGroupLastSyncDate();

                while (true)
                {
                    // With _isFullSync false, each page may be fetched twice by the date-reset
                    // rule in StartReceiveTileGroupList.
                    TileGroupClass tileGroupClass = StartReceiveTileGroupList(lastSyncDate, offset, _limit, _accessToken, _mainUrl, _headerName, _headerValuePrefix, _isFullSync);
                    if (tileGroupClass == null)
                    {
                        methodResponse.Status = false;
                        return methodResponse;
                    }
                    else if (tileGroupClass.isUnauthorized)
                    {
                        methodResponse.IsUnauthorized = true;
                        return methodResponse;
                    }
                    else if (!tileGroupClass.status)
                    {
                        AppLog.Error("TelreVoClass", "ReceiveTileGroupList", "Error in getting TileGroup : \terror code - " + tileGroupClass.code + " || error - " + tileGroupClass.message, "");
                        methodResponse.Status = false;
                        methodResponse.Code = tileGroupClass.code;
                        methodResponse.Message = tileGroupClass.message;
                        return methodResponse;
                    }

                    IList<TileGroupDTO> tileGroups = tileGroupClass.tile_group;

                    if (isFirstTime)
                    {
                        dateTimeBeforeQryExec = tileGroupClass.dateTimeBeforeQryExec;
                        isFirstTime = false;
                    }

                    // As in ReceiveFoldersList, a later empty page is handled as the short last
                    // page, and only a null list or an empty first page takes the else branch.
                    if (tileGroups != null && (tileGroups.Count > 0 || offset > 0))
                    {
                        // Both branches make the same call, so removal runs whenever
                        // _isRemoveAllOldData is set, whatever _isFullSync is. It is retried on
                        // each page until it reports success.
                        if (_isFullSync && _isRemoveAllOldData)
                        {
                            if (!isAlreadyProceed)
                                isOldDataRemoved = tileGroupDAO.RemoveOldFolderAndTileData();
                        }
                        else if (!_isFullSync && _isRemoveAllOldData)
                        {
                            if (!isAlreadyProceed)
                                isOldDataRemoved = tileGroupDAO.RemoveOldFolderAndTileData();
                        }
                        // Once removal succeeds, isAlreadyProceed blocks a second removal on later
                        // pages.
                        if (isOldDataRemoved)
                            isAlreadyProceed = true;

                        // Groups are saved after the removal step, so the first page's groups
                        // follow the removal on the page where removal runs.
                        isAnyError = tileGroupDAO.SaveTileGroup(tileGroups);
                        offset = offset + _limit;
                        if (tileGroups.Count < _limit)
                        {
                            if (!isAnyError)
                            {
                                // This condition is equivalent to _isRemoveAllOldData alone.
                                if ((_isFullSync && _isRemoveAllOldData) || (!_isFullSync && _isRemoveAllOldData))
                                {
                                    if (isOldDataRemoved)
                                    {
                                        // Folders, tiles and tile products are reloaded in that
                                        // order as full syncs. Each must return Status true or
                                        // IsEmptyDataFound before the next one runs; any other
                                        // result returns Status false with the group sync date
                                        // unchanged.
                                        MethodResponse meth = ReceiveFoldersList(_limit, _accessToken, _mainUrl, _headerName, _headerValuePrefix, true);
                                        if (meth.Status || meth.IsEmptyDataFound)
                                        {
                                            meth = ReceiveTilesList(_limit, _accessToken, _mainUrl, _headerName, _headerValuePrefix, true);
                                            if (meth.Status || meth.IsEmptyDataFound)
                                            {
                                                meth = ReceiveTileProductsList(_limit, _accessToken, _mainUrl, _headerName, _headerValuePrefix, true);
                                                if (meth.Status || meth.IsEmptyDataFound)
                                                {
                                                    // The group sync date is written only after the copy
                                                    // check passes; a false result fails the run.
                                                    if (tileGroupDAO.IsCopyTilesDataSuccessful())
                                                        tileGroupDAO.UpdateSyncDateTime(dateTimeBeforeQryExec);
                                                    else
                                                    {
                                                        methodResponse.Status = false;
                                                        return methodResponse;
                                                    }

                                                }
                                                else if (!meth.Status)
                                                {
                                                    methodResponse.Status = false;
                                                    return methodResponse;
                                                }
                                            }
                                            else if (!meth.Status)
                                            {
                                                methodResponse.Status = false;
                                                return methodResponse;
                                            }
                                        }
                                        else if (!meth.Status)
                                        {
                                            methodResponse.Status = false;
                                            return methodResponse;
                                        }

                                    }
                                }
                                else
                                {
                                    // Without a removal request, the short last page stores the
                                    // first page's timestamp.
                                    tileGroupDAO.UpdateSyncDateTime(dateTimeBeforeQryExec);
                                }
                            }
                            break;
                        }
                        else
                        {
                            if (isAnyError)
                            {
                                break;
                            }
                        }
                    }
                    else
                    {
                        // The date is recorded before total_count is checked, so an empty
                        // incremental run still advances it.
                        tileGroupDAO.UpdateSyncDateTime(dateTimeBeforeQryExec);
                        if (tileGroupClass.total_count == 0)
                        {
                            methodResponse.Status = false;
                            methodResponse.IsEmptyDataFound = true;
                            return methodResponse;
                        }
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                // Logged exceptions end the run with Status false. Any nested reloads that already
                // finished keep what they saved.
                isAnyError = true;
                AppLog.Error("TelreVoClass", "ReceiveTileGroupList", ex.ToString(), "");
            }

            if (!isAnyError)
                methodResponse.Status = true;
            else
                methodResponse.Status = false;

            return methodResponse;
        }
        /// <summary>
        /// Synchronizes tiles page by page. When _isRemoveAllOldData is set on an incremental run,
        /// a successful removal on the first non-empty page is followed by full reloads of tile
        /// groups and then folders, before that page's tiles are saved. After the last tile page
        /// come a full reload of tile products and the tile copy check; only then is the tile sync
        /// date written.
        /// </summary>
        public MethodResponse ReceiveTilesList(int _limit, string _accessToken, string _mainUrl, string _headerName, string _headerValuePrefix, bool _isFullSync = false
            , bool _isRemoveAllOldData = false)
        {
            MethodResponse methodResponse = new MethodResponse();

            // Set once removal succeeds, so the removal and the group and folder reloads happen at
            // most once per run.
            bool isAlreadyProceed = false;

            TileDAO tileDAO;
            int offset;

            bool isAnyError = false;
            bool isFirstTime = true;
            bool isOldDataRemoved = false;
            DateTime lastSyncDate;
            DateTime dateTimeBeforeQryExec = CoreHelper.DefaultDateTime;

            try
            {
                tileDAO = new TileDAO();
                // Used both for removal and for the final copy check.
                TileGroupDAO tileGroupDAO = new TileGroupDAO();
                offset = 0;

                if (_isFullSync)
                    lastSyncDate = CoreHelper.DefaultDateTime;
                else
                    lastSyncDate = tileDAO.GetTileLastSyncDate();

                while (true)
                {
                    // Passing _isFullSync lets the fetcher repeat an incremental page from
                    // CoreHelper.DefaultDateTime when changes are reported.
                    TileClass tileClass = StartReceiveTilesList(lastSyncDate, offset, _limit, _accessToken, _mainUrl, _headerName, _headerValuePrefix, _isFullSync);
                    if (tileClass == null)
                    {
                        methodResponse.Status = false;
                        return methodResponse;
                    }
                    else if (tileClass.isUnauthorized)
                    {
                        methodResponse.IsUnauthorized = true;
                        return methodResponse;
                    }
                    else if (!tileClass.status)
                    {
                        AppLog.Error("TelreVoClass", "ReceiveTilesList", "Error in getting Tiles : \terror code - " + tileClass.code + " || error - " + tileClass.message, "");
                        methodResponse.Status = false;
                        methodResponse.Code = tileClass.code;
                        methodResponse.Message = tileClass.message;
                        return methodResponse;
                    }

                    IList<TileDTO> tiles = tileClass.tiles;


                    if (isFirstTime)
                    {
                        dateTimeBeforeQryExec = tileClass.dateTimeBeforeQryExec;
                        isFirstTime = false;
                    }

                    // A later empty page enters this branch as the short last page; only a null
                    // list or an empty first page goes to the else branch.
                    if (tiles != null && (tiles.Count > 0 || offset > 0))
                    {
                        // A full tile sync, such as the one started by ReceiveFoldersList or
                        // ReceiveTileGroupList, skips removal.
                        if (!_isFullSync && _isRemoveAllOldData)
                        {
                            // A false result leaves isAlreadyProceed unset, so removal is tried
                            // again on the next page.
                            if (!isAlreadyProceed)
                                isOldDataRemoved = tileGroupDAO.RemoveOldFolderAndTileData();

                            if (isOldDataRemoved && !isAlreadyProceed)
                            {
                                isAlreadyProceed = true;

                                // Groups are reloaded before folders. If either returns neither
                                // Status true nor IsEmptyDataFound, the run fails before this
                                // page's tiles are saved.
                                MethodResponse meth = ReceiveTileGroupList(_limit, _accessToken, _mainUrl, _headerName, _headerValuePrefix, true);
                                if (meth.Status || meth.IsEmptyDataFound)
                                {
                                    meth = ReceiveFoldersList(_limit, _accessToken, _mainUrl, _headerName, _headerValuePrefix, true);
                                    if (!(meth.Status || meth.IsEmptyDataFound))
                                    {
                                        methodResponse.Status = false;
                                        return methodResponse;
                                    }
                                }
                                else if (!meth.Status)
                                {
                                    methodResponse.Status = false;
                                    return methodResponse;
                                }
                            }
                        }

                        // A true result from SaveTiles counts as a save error and stops paging.
                        isAnyError = tileDAO.SaveTiles(tiles);
                        offset = offset + _limit;
                        // fewer rows than _limit marks the last page; with _limit 50, a page of 12
                        // ends the loop.
                        if (tiles.Count < _limit)
                        {
                            if (!isAnyError)
                            {
                                if (!_isFullSync && _isRemoveAllOldData)
                                {
                                    if (isOldDataRemoved)
                                    {

                                        // Tile products are reloaded last, after every tile page
                                        // has been saved. A result that is neither successful nor
                                        // empty fails the run.
                                        MethodResponse meth = ReceiveTileProductsList(_limit, _accessToken, _mainUrl, _headerName, _headerValuePrefix, true);
                                        if (meth.Status || meth.IsEmptyDataFound)
                                        {
                                            // The tile sync date is written only when the copy
                                            // check passes.
                                            if (tileGroupDAO.IsCopyTilesDataSuccessful())
                                                tileDAO.UpdateSyncDateTime(dateTimeBeforeQryExec);
                                            else
                                            {
                                                methodResponse.Status = false;
                                                return methodResponse;
                                            }
                                        }
                                        else if (!meth.Status)
                                        {
                                            methodResponse.Status = false;
                                            return methodResponse;
                                        }

                                    }
                                }
                                else
                                {
                                    // Without a removal request, the short last page records the
                                    // first page's timestamp.
                                    tileDAO.UpdateSyncDateTime(dateTimeBeforeQryExec);
                                }
                            }
                            break;
                        }
                        else
                        {
                            if (isAnyError)
                            {
                                break;
                            }
                        }
                    }
                    else
                    {
                        // Reached with a null list or an empty first page; the date is stored
                        // before the emptiness check.
                        tileDAO.UpdateSyncDateTime(dateTimeBeforeQryExec);
                        if (tileClass.total_count == 0)
                        {
                            methodResponse.Status = false;
                            methodResponse.IsEmptyDataFound = true;
                            return methodResponse;
                        }
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                // Logged and turned into Status false; nested Receive* calls handle their own
                // exceptions.
                isAnyError = true;
                AppLog.Error("TelreVoClass", "ReceiveTilesList", ex.ToString(), "");
            }

            // Status reflects only the last save result or a caught exception; early returns never
            // get here.
            if (!isAnyError)
                methodResponse.Status = true;
            else
                methodResponse.Status = false;

            return methodResponse;
        }        
    }
}
