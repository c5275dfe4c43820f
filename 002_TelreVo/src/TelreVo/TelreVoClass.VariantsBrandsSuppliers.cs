/*
 * Pulls reference data from the server in pages and stores it locally, for variant groups, variant
 * group values, VAT rates, brands, suppliers, supplier contact persons and product units. Each
 * public Receive method picks a start date, which is the default date for a full sync or its DAO's
 * last sync date otherwise. It then loops, asking a private fetch method for one page at the
 * current offset and saving each non-empty page through the DAO. The server's pre-query time from
 * the first page is written back through UpdateSyncDateTime only when paging ends cleanly. Each
 * fetch method builds a GET URL, adds the authorization header and deserializes the JSON page. It
 * turns a 401 into an isUnauthorized flag and any other HTTP error into the deserialized error
 * body, and the Receive method reports all of this through MethodResponse.
 */
using Newtonsoft.Json;
using TelreVo.Common;
using TelreVo.DAO;
using TelreVo.DTO;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;

namespace TelreVo
{
    /// <summary>
    /// This class is used to call the respective api's of PT-Server. 
    /// </summary>
    public partial class TelreVoClass
    {
        #region "Variant Group related api calls"


        /// <summary>
        /// Fetches one page of variant groups changed since lastSyncDate, starting at offset and
        /// holding at most limit rows. On success it returns the deserialized page. On an HTTP
        /// error it returns an object flagged isUnauthorized for 401, the parsed error body for
        /// other statuses, or a fresh empty VariantGroupClass when no response came back at all.
        /// </summary>
        private VariantGroupClass StartReceiveVariantGroupsList(DateTime lastSyncDate, int offset, int limit, string accessToken, string mainUrl, string headerName, string headerValuePrefix)
        {
            // AllowSsl runs before the request is created, once for every page fetched rather than
            // once per sync.
            AllowSsl();
            // Stays null until some body is deserialized, so the fallback at the end of the catch
            // can tell whether anything was read.
            VariantGroupClass jsonRes = null;
            // The date is formatted with the invariant culture, so it is written as year-month-day
            // hour:minute:second in 24-hour form whatever the machine's locale. With offset 200
            // and limit 100 the tail reads &offset=200&limit=100. mainUrl is joined directly to
            // the path, so any separating slash has to be part of mainUrl.
            var apiCommand = "api/v1/variantgroup/list?_format=json&fromDate=" + lastSyncDate.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture).Trim() + "&offset=" + offset.ToString().Trim() + "&limit=" + limit.ToString().Trim();
            HttpWebRequest httpWebRequest = (HttpWebRequest)WebRequest.Create(mainUrl + apiCommand);
            httpWebRequest.Method = "GET";

            try
            {
                // The header value is the prefix, one space, then the trimmed token; prefix Bearer
                // and token abc give "Bearer abc". A null token throws NullReferenceException
                // here, which is not a WebException and so escapes to the caller's catch.
                httpWebRequest.Headers.Add(headerName, headerValuePrefix + " " + accessToken.Trim());

                // GetResponse throws WebException both for non-success statuses and for failures
                // with no response, which routes those cases into the catch below.
                HttpWebResponse dataResponse = (HttpWebResponse)httpWebRequest.GetResponse();
                using (StreamReader dataReader = new StreamReader(dataResponse.GetResponseStream()))
                {
                    var result = dataReader.ReadToEnd();
                    // A JSON error on a success body throws out of this method. A null
                    // deserialization result is returned as is, and the caller treats null as a
                    // failed call.
                    jsonRes = JsonConvert.DeserializeObject<VariantGroupClass>(result);
                }
                return jsonRes;
            }
            catch (WebException wex)
            {
                // wex.Response is null when the request failed before any HTTP response arrived,
                // as with timeouts or connection errors. The using block disposes the response
                // when there is one.
                using (WebResponse response = wex.Response)
                {
                    HttpWebResponse errorResponse = (HttpWebResponse)response;

                    if (errorResponse != null)
                    {
                        // A 401 becomes a flag instead of a parsed body, because the caller checks
                        // isUnauthorized before status and stops the whole sync on it.
                        if (errorResponse.StatusCode == System.Net.HttpStatusCode.Unauthorized)
                        {
                            jsonRes = new VariantGroupClass();
                            jsonRes.isUnauthorized = true;
                        }
                        else
                        {
                            // Other error statuses are read as a JSON body carrying status, code
                            // and message. A non-JSON body makes DeserializeObject throw from
                            // inside this catch, and that exception reaches the caller.
                            using (StreamReader reader = new StreamReader(errorResponse.GetResponseStream()))
                            {
                                var result = reader.ReadToEnd();
                                jsonRes = JsonConvert.DeserializeObject<VariantGroupClass>(result);
                            }

                            // Only non-401 errors are logged here; a 401 is reported through the
                            // flag alone.
                            AppLog.Error("TelreVoClass", "StartReceiveVariantGroupsList", wex.ToString(), "");
                        }
                    }
                }
                // Guarantees a non-null result from the catch path. A missing response, or an
                // error body that deserializes to null, reaches the caller as an object whose
                // fields were never filled from the server.
                if (jsonRes == null)
                {
                    jsonRes = new VariantGroupClass();
                }
                return jsonRes;
            }
        }

        /// <summary>
        /// Receives the variant group values from PTServer and saves it in DB. Based on the data received, again it calls for the next set of data 
        /// </summary>
        /// <param name="_isFullSync">Tells whether the sync is a full sync </param>
        public MethodResponse ReceiveVariantGroupValuesList(int _limit, string _accessToken, string _mainUrl, string _headerName, string _headerValuePrefix, bool _isFullSync = false)
        {
            // The loop returns this object early for null, unauthorized, server-error and
            // empty-data pages. Only a normal break or an exception reaches the Status assignment
            // at the end.
            MethodResponse responseObj = new MethodResponse();
            int offset;
            // Set by a failed save or by an exception, and read only after the loop to decide the
            // final Status.
            bool isErrorOccured = false;
            string errorMessage = string.Empty;
            // Makes sure the sync timestamp comes from the first page only, so later pages never
            // overwrite it.
            bool isFirstRecord = true;
            DateTime syncDateTime;
            // Holds the default value until the first page arrives. If the loop ends before any
            // page is accepted, this value is never written through the DAO.
            DateTime dateTimeBeforeQryExec = CoreHelper.DefaultDateTime;

            try
            {
                // One DAO instance serves the whole sync: it supplies the starting date, saves
                // each page and finally records the new sync time.
                VariantGroupValuesDAO variantGroupValueDAOObj = new VariantGroupValuesDAO();
                // Paging starts at zero and advances by _limit per saved page, so offsets run 0,
                // _limit, 2*_limit and so on.
                offset = 0;

                if (_isFullSync)
                {
                    // set a static value (i.e. Date) which will reinitialize the table.
                    syncDateTime = CoreHelper.DefaultDateTime;
                }
                else
                {
                    // get the last sync date
                    syncDateTime = variantGroupValueDAOObj.GetVariantLastSyncDate();
                }

                // Each pass handles one page. It ends on a short page, an empty page, a failed
                // save, or an early return for a null, unauthorized or error response. With _limit
                // 100 and 250 changed rows, offsets 0, 100 and 200 return 100, 100 and 50 rows;
                // the third page is short, so after saving it the sync time is stored and the loop
                // breaks.
                while (true)
                {
                    // Every page request reuses the same syncDateTime, so only the offset changes
                    // between calls.
                    VariantGroupValuesClass jsonRes = StartReceiveVariantGroupValuesList(syncDateTime, offset, _limit, _accessToken, _mainUrl, _headerName, _headerValuePrefix);

                    // A null here can only come from a success body that deserialized to null,
                    // because the catch path of the fetch never returns null. Nothing is saved or
                    // stamped for this page.
                    if (jsonRes == null)
                    {
                        // Some were error in the api call
                        responseObj.Status = false;
                        return responseObj;
                    }
                    else if (jsonRes.isUnauthorized)
                    {
                        // Stops at once without setting Status or the stored sync time, so the
                        // caller has to check IsUnauthorized separately from Status.
                        responseObj.IsUnauthorized = true;
                        // Some were error in the api call
                        return responseObj;
                    }
                    else if (!jsonRes.status)
                    {
                        // A server-side error on any page aborts the sync. Pages saved earlier in
                        // this run stay saved, but UpdateSyncDateTime is not called on this path.
                        AppLog.Error("TelreVoClass", "ReceiveVariantGroupValuesList", "Error in getting Variant group values : " + "\t" + "error code - " + jsonRes.code + " || error - " + jsonRes.message, "");

                        responseObj.Status = false;
                        // The server's code and message are copied unchanged so the caller can
                        // pass them on.
                        responseObj.Code = jsonRes.code;
                        responseObj.Message = jsonRes.message;
                        return responseObj;
                    }
                    else
                    {
                        // Read from the variant_group_values property of the page. A null list
                        // here is handled the same way as an empty one.
                        IList<VariantGroupValueDTO> variantGroupValueList = jsonRes.variant_group_values;

                        if (isFirstRecord)
                        {
                            // Keeps the server's pre-query time from the first page, so the value
                            // stamped at the end belongs to the start of this run rather than to
                            // any later page.
                            dateTimeBeforeQryExec = jsonRes.dateTimeBeforeQryExec;
                            isFirstRecord = false;
                        }

                        if (variantGroupValueList != null && variantGroupValueList.Count > 0)
                        {
                            // A true return from the save is treated as a failure, as the comments
                            // below state.
                            var result = variantGroupValueDAOObj.SaveVariantGroupValues(variantGroupValueList);
                            // The offset advances by the requested page size, not by the rows
                            // received; on a short page this has no effect because the loop then
                            // ends.
                            offset += _limit;

                            // Means that we have not received a complete set of values from PT-Server
                            if (variantGroupValueList.Count < _limit)
                            {
                                // This is the last page because fewer rows arrived than were asked
                                // for. The sync time is stored only if this final save succeeded.
                                if (result)
                                {
                                    // this means there were some error while saving
                                    isErrorOccured = true;
                                }
                                else
                                {
                                    // Stamping only after the last page is saved means a run that
                                    // fails part way never records a new sync time.
                                    variantGroupValueDAOObj.UpdateSyncDateTime(dateTimeBeforeQryExec);
                                }
                                // A short page ends the loop whether or not its save failed;
                                // isErrorOccured carries the outcome.
                                break;
                            }
                            else
                            {
                                // A full page that fails to save stops the loop without stamping,
                                // so no further pages are requested.
                                if (result)
                                {
                                    // this means there were some error while saving
                                    isErrorOccured = true;
                                    break;
                                }
                            }
                        }
                        else
                        {
                            // An empty or missing list ends the paging. This also covers a result
                            // that is an exact multiple of _limit: with _limit 100 and 200 rows,
                            // the third request at offset 200 comes back empty and lands here, and
                            // the time is stamped because both full pages saved.
                            variantGroupValueDAOObj.UpdateSyncDateTime(dateTimeBeforeQryExec);
                            // total_count 0 means the server reported nothing for this date range.
                            // That is returned as IsEmptyDataFound with Status false, after the
                            // sync time has already been written.
                            if (jsonRes.total_count == 0)
                            {
                                responseObj.Status = false;
                                responseObj.IsEmptyDataFound = true;
                                return responseObj;
                            }
                            // An empty page with a non-zero total means earlier pages held
                            // everything, so the loop ends and Status becomes true below.
                            break;
                        }
                    }
                } // while loop ends
            }
            catch (Exception x)
            {
                // An exception from the fetch, the JSON parsing or the DAO ends the sync with
                // Status false and logs its full text.
                isErrorOccured = true;
                AppLog.Error("TelreVoClass", "ReceiveVariantGroupValuesList", x.ToString(), "");
            }

            // Reached only after a normal break or an exception; Status is true when no save
            // failed and nothing threw.
            if (!isErrorOccured)
                responseObj.Status = true;
            else
                responseObj.Status = false;

            return responseObj;
        }


        /// <summary>
        /// Call api/v1/variantgroupvalues/list method.
        /// </summary>
        /// <param name="limit">No. of records to be requested in a single shot from PT-Server</param>
        private VariantGroupValuesClass StartReceiveVariantGroupValuesList(DateTime lastSyncDate, int offset, int limit, string accessToken, string mainUrl, string headerName, string headerValuePrefix)
        {
            // Same request pattern as the variant group fetch above, against the variant group
            // values endpoint.
            AllowSsl();
            VariantGroupValuesClass jsonRes = null;
            // fromDate is the start date chosen by the caller: the default date for a full sync,
            // otherwise the DAO's last sync date.
            var apiCommand = "api/v1/variantgroupvalues/list?_format=json&fromDate=" + lastSyncDate.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture).Trim() + "&offset=" + offset.ToString().Trim() + "&limit=" + limit.ToString().Trim();
            HttpWebRequest httpWebRequest = (HttpWebRequest)WebRequest.Create(mainUrl + apiCommand);
            httpWebRequest.Method = "GET";

            try
            {
                // The header is added inside the try, but a failure while adding it is not a
                // WebException and passes straight to the caller.
                httpWebRequest.Headers.Add(headerName, headerValuePrefix + " " + accessToken.Trim());

                // A 2xx response is read whole into a string before parsing, so each page is held
                // once as text and once as objects.
                HttpWebResponse dataResponse = (HttpWebResponse)httpWebRequest.GetResponse();
                using (StreamReader dataReader = new StreamReader(dataResponse.GetResponseStream()))
                {
                    var result = dataReader.ReadToEnd();
                    // The caller reads status, code, message, total_count, dateTimeBeforeQryExec
                    // and variant_group_values from this object.
                    jsonRes = JsonConvert.DeserializeObject<VariantGroupValuesClass>(result);
                }
                return jsonRes;
            }
            catch (WebException wex)
            {
                // When the server answered with an error status, wex.Response holds that response;
                // otherwise it is null and only the fallback below applies.
                using (WebResponse response = wex.Response)
                {
                    HttpWebResponse errorResponse = (HttpWebResponse)response;

                    if (errorResponse != null)
                    {
                        // 401 is the only status mapped to a flag; every other error status goes
                        // through the body-parsing branch.
                        if (errorResponse.StatusCode == System.Net.HttpStatusCode.Unauthorized)
                        {
                            jsonRes = new VariantGroupValuesClass();
                            jsonRes.isUnauthorized = true;
                        }
                        else
                        {
                            using (StreamReader reader = new StreamReader(errorResponse.GetResponseStream()))
                            {
                                var result = reader.ReadToEnd();
                                // The error body is parsed with the same type as a success page,
                                // so the caller reads its status, code and message the same way.
                                jsonRes = JsonConvert.DeserializeObject<VariantGroupValuesClass>(result);
                            }

                            AppLog.Error("TelreVoClass", "StartReceiveVariantGroupValuesList", wex.ToString(), "");
                        }
                    }
                }
                // A null here means either no response at all or an error body that deserialized
                // to null; an empty object is returned in its place.
                if (jsonRes == null)
                {
                    jsonRes = new VariantGroupValuesClass();
                }
                return jsonRes;
            }
        }
        #endregion

        #region "Vat rate related api calls"
        /// <summary>
        /// Receives the Vat rates from PTServer and saves it in DB. Based on the data received, again it calls for the next set of data 
        /// </summary>
        /// <param name="_isFullSync">Tells whether the sync is a full sync </param>
        public MethodResponse ReceiveVatRateList(int _limit, string _accessToken, string _mainUrl, string _headerName, string _headerValuePrefix, bool _isFullSync = false)
        {
            // Runs the same page, save and stamp cycle as the variant group values sync, using
            // VatRateDAO and the vat_rates list.
            MethodResponse responseObj = new MethodResponse();
            int offset;
            // On a normal exit this flag alone decides Status; the early returns set their own
            // fields.
            bool isErrorOccured = false;
            string errorMessage = string.Empty;
            // Guards the one-time capture of the server's pre-query time below.
            bool isFirstRecord = true;
            DateTime syncDateTime;
            DateTime dateTimeBeforeQryExec = CoreHelper.DefaultDateTime;

            try
            {
                // Created inside the try, so a failure while constructing it or reading the last
                // sync date is logged and reported as Status false.
                VatRateDAO vatRateDAOObj = new VatRateDAO();
                offset = 0;

                // The start date decides which changes are requested: the default date for a full
                // sync, otherwise the date the DAO returns as the last VAT rate sync.
                if (_isFullSync)
                {
                    // set a static value (i.e. Date) which will reinitialize the table.
                    syncDateTime = CoreHelper.DefaultDateTime;
                }
                else
                {
                    // get the last sync date
                    syncDateTime = vatRateDAOObj.GetVatRateLastSyncDate();
                }

                // With _limit 50 and 120 rates, requests at offsets 0, 50 and 100 return 50, 50
                // and 20 rows. The first two saves keep the loop going; the third page is short,
                // so its save is checked and the time stamped before the break.
                while (true)
                {
                    // Each call is a separate HTTP request with a fresh authorization header built
                    // from the same token.
                    VatRateClass jsonRes = StartReceiveVatRateList(syncDateTime, offset, _limit, _accessToken, _mainUrl, _headerName, _headerValuePrefix);

                    // The catch path of the fetch always returns an object, so null here means a
                    // success body deserialized to null.
                    if (jsonRes == null)
                    {
                        // Some were error in the api call
                        responseObj.Status = false;
                        return responseObj;
                    }
                    else if (jsonRes.isUnauthorized)
                    {
                        // Returns before anything on this page is saved or stamped; earlier pages
                        // of this run remain saved.
                        responseObj.IsUnauthorized = true;
                        // Some were error in the api call
                        return responseObj;
                    }
                    else if (!jsonRes.status)
                    {
                        // The log line puts a tab after the description, then the server's code
                        // and message.
                        AppLog.Error("TelreVoClass", "ReceiveVatRateList", "Error in getting Vat rate : " + "\t" + "error code - " + jsonRes.code + " || error - " + jsonRes.message, "");

                        responseObj.Status = false;
                        responseObj.Code = jsonRes.code;
                        responseObj.Message = jsonRes.message;
                        return responseObj;
                    }
                    else
                    {
                        // The list property of the VAT page; null is treated as an empty page.
                        IList<VatRateDTO> vatRateList = jsonRes.vat_rates;

                        if (isFirstRecord)
                        {
                            // Taken from the first successful page even when that page turns out
                            // to be empty.
                            dateTimeBeforeQryExec = jsonRes.dateTimeBeforeQryExec;
                            isFirstRecord = false;
                        }

                        if (vatRateList != null && vatRateList.Count > 0)
                        {
                            // Each page is written as soon as it arrives, so earlier pages stay
                            // stored even if a later page fails.
                            var result = vatRateDAOObj.SaveVatRate(vatRateList);
                            // Moving by _limit relies on the server returning exactly _limit rows
                            // per page until the last one.
                            offset += _limit;

                            // Means that we have not received a complete set of vat rates from PT-Server
                            if (vatRateList.Count < _limit)
                            {
                                // On the final short page, a failed save blocks the sync time
                                // update and a successful one allows it.
                                if (result)
                                {
                                    // this means there were some error while saving
                                    isErrorOccured = true;
                                }
                                else
                                {
                                    // The stamp is the first page's dateTimeBeforeQryExec, not the
                                    // local clock at this moment.
                                    vatRateDAOObj.UpdateSyncDateTime(dateTimeBeforeQryExec);
                                }
                                break;
                            }
                            else
                            {
                                // A failed save on a full page ends paging early, and Status
                                // becomes false.
                                if (result)
                                {
                                    // this means there were some error while saving
                                    isErrorOccured = true;
                                    break;
                                }
                            }
                        }
                        else
                        {
                            // Runs for an empty page whether it is the first or a later one; the
                            // stamp is written before total_count is checked.
                            vatRateDAOObj.UpdateSyncDateTime(dateTimeBeforeQryExec);
                            // A total_count of 0 with an empty list is flagged IsEmptyDataFound so
                            // the caller can tell it apart from a failure, though Status is false
                            // in both cases.
                            if (jsonRes.total_count == 0)
                            {
                                responseObj.Status = false;
                                responseObj.IsEmptyDataFound = true;
                                return responseObj;
                            }
                            break;
                        }
                    }
                } // while loop ends
            }
            catch (Exception x)
            {
                // An exception from the fetch, from parsing or from VatRateDAO lands here and is
                // logged under ReceiveVatRateList.
                isErrorOccured = true;
                AppLog.Error("TelreVoClass", "ReceiveVatRateList", x.ToString(), "");
            }

            // Status is true only if the loop ended by a break with no failed save.
            if (!isErrorOccured)
                responseObj.Status = true;
            else
                responseObj.Status = false;

            return responseObj;
        }


        /// <summary>
        /// Call api/v1/vatrate/list method.
        /// </summary>
        /// <param name="limit">No. of records to be requested in a single shot from PT-Server</param>
        private VatRateClass StartReceiveVatRateList(DateTime lastSyncDate, int offset, int limit, string accessToken, string mainUrl, string headerName, string headerValuePrefix)
        {
            // AllowSsl runs again for every VAT page request.
            AllowSsl();
            VatRateClass jsonRes = null;
            // Same query shape as the other list calls: fromDate in invariant year-month-day
            // hour:minute:second form, then offset and limit.
            var apiCommand = "api/v1/vatrate/list?_format=json&fromDate=" + lastSyncDate.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture).Trim() + "&offset=" + offset.ToString().Trim() + "&limit=" + limit.ToString().Trim();
            HttpWebRequest httpWebRequest = (HttpWebRequest)WebRequest.Create(mainUrl + apiCommand);
            httpWebRequest.Method = "GET";

            try
            {
                // The header name comes from the caller, so the token goes under whatever header
                // name is passed in.
                httpWebRequest.Headers.Add(headerName, headerValuePrefix + " " + accessToken.Trim());

                // Non-2xx statuses arrive as a WebException rather than as a response object,
                // which is why the status code is read in the catch.
                HttpWebResponse dataResponse = (HttpWebResponse)httpWebRequest.GetResponse();
                using (StreamReader dataReader = new StreamReader(dataResponse.GetResponseStream()))
                {
                    var result = dataReader.ReadToEnd();
                    jsonRes = JsonConvert.DeserializeObject<VatRateClass>(result);
                }
                return jsonRes;
            }
            catch (WebException wex)
            {
                // Disposing the error response at the end of the using block closes its stream
                // after the body has been read.
                using (WebResponse response = wex.Response)
                {
                    HttpWebResponse errorResponse = (HttpWebResponse)response;

                    if (errorResponse != null)
                    {
                        // An unauthorized result carries no server body; only the flag is set.
                        if (errorResponse.StatusCode == System.Net.HttpStatusCode.Unauthorized)
                        {
                            jsonRes = new VatRateClass();
                            jsonRes.isUnauthorized = true;
                        }
                        else
                        {
                            using (StreamReader reader = new StreamReader(errorResponse.GetResponseStream()))
                            {
                                var result = reader.ReadToEnd();
                                // If the error body is valid JSON for VatRateClass, its status,
                                // code and message reach the caller's error branch and are logged
                                // there as well.
                                jsonRes = JsonConvert.DeserializeObject<VatRateClass>(result);
                            }

                            // Runs after the body is read, so a body that fails to parse throws
                            // before this log line.
                            AppLog.Error("TelreVoClass", "StartReceiveVatRateList", wex.ToString(), "");
                        }
                    }
                }
                // Falls back to a new VatRateClass so the caller never gets null from an error
                // response.
                if (jsonRes == null)
                {
                    jsonRes = new VatRateClass();
                }
                return jsonRes;
            }
        }
        #endregion

        #region "Brand related api calls"

        /// <summary>
        /// Receives the Brands from PTServer and saves it in DB. Based on the data received, again it calls for the next set of data 
        /// </summary>
        /// <param name="_isFullSync">Tells whether the sync is a full sync </param>
        public MethodResponse ReceiveBrandsList(int _limit, string _accessToken, string _mainUrl, string _headerName, string _headerValuePrefix, bool _isFullSync = false)
        {
            // Same cycle for brands, with BrandDAO and the brands list; the locals below have the
            // same roles as in the VAT rate sync.
            MethodResponse responseObj = new MethodResponse();
            int offset;
            bool isErrorOccured = false;
            string errorMessage = string.Empty;
            bool isFirstRecord = true;
            DateTime syncDateTime;
            DateTime dateTimeBeforeQryExec = CoreHelper.DefaultDateTime;

            try
            {
                // BrandDAO supplies the last brand sync date, saves each page and stores the new
                // sync time.
                BrandDAO brandDAOObj = new BrandDAO();
                offset = 0;

                // A full sync passes the default date, so the request asks for changes from that
                // date instead of the stored one.
                if (_isFullSync)
                {
                    // set a static value (i.e. Date) which will reinitialize the table.
                    syncDateTime = CoreHelper.DefaultDateTime;
                }
                else
                {
                    // get the last sync date
                    syncDateTime = brandDAOObj.GetBrandLastSyncDate();
                }

                // With _limit 100 and exactly 100 brands, the first request returns 100 and is
                // saved. The second, at offset 100, returns none, so the empty-page branch stamps
                // the time and, since total_count is non-zero, breaks with Status true.
                while (true)
                {
                    BrandClass jsonRes = StartReceiveBrandsList(syncDateTime, offset, _limit, _accessToken, _mainUrl, _headerName, _headerValuePrefix);

                    // When the page could not be deserialized, no brands are saved and Status
                    // false is returned.
                    if (jsonRes == null)
                    {
                        // Some were error in the api call
                        responseObj.Status = false;
                        return responseObj;
                    }
                    else if (jsonRes.isUnauthorized)
                    {
                        responseObj.IsUnauthorized = true;
                        // Some were error in the api call
                        return responseObj;
                    }
                    else if (!jsonRes.status)
                    {
                        // Server errors are logged with their code and message before being copied
                        // into the response.
                        AppLog.Error("TelreVoClass", "ReceiveBrandsList", "Error in getting Brands : " + "\t" + "error code - " + jsonRes.code + " || error - " + jsonRes.message, "");

                        responseObj.Status = false;
                        responseObj.Code = jsonRes.code;
                        responseObj.Message = jsonRes.message;
                        return responseObj;
                    }
                    else
                    {
                        IList<BrandDTO> brandList = jsonRes.brands;

                        if (isFirstRecord)
                        {
                            // Only the first page's timestamp is kept, however many brand pages
                            // follow.
                            dateTimeBeforeQryExec = jsonRes.dateTimeBeforeQryExec;
                            isFirstRecord = false;
                        }

                        if (brandList != null && brandList.Count > 0)
                        {
                            // Saved before the short-page test, so the last partial page is stored
                            // before the loop ends.
                            var result = brandDAOObj.SaveBrands(brandList);
                            offset += _limit;

                            // Means that we have not received a complete set of Brands from PT-Server
                            if (brandList.Count < _limit)
                            {
                                if (result)
                                {
                                    // this means there were some error while saving
                                    isErrorOccured = true;
                                }
                                else
                                {
                                    // Reached only when the last page saved; a failed final save
                                    // leaves the brand sync date unchanged.
                                    brandDAOObj.UpdateSyncDateTime(dateTimeBeforeQryExec);
                                }
                                break;
                            }
                            else
                            {
                                // A full page failed to save, so no further pages are requested.
                                if (result)
                                {
                                    // this means there were some error while saving
                                    isErrorOccured = true;
                                    break;
                                }
                            }
                        }
                        else
                        {
                            // Stamped before total_count is read, so even an empty result updates
                            // the stored brand sync time.
                            brandDAOObj.UpdateSyncDateTime(dateTimeBeforeQryExec);
                            if (jsonRes.total_count == 0)
                            {
                                // Status false together with IsEmptyDataFound is how an empty
                                // brand list is reported.
                                responseObj.Status = false;
                                responseObj.IsEmptyDataFound = true;
                                return responseObj;
                            }
                            break;
                        }
                    }
                } // while loop ends
            }
            catch (Exception x)
            {
                // Any exception during the brand sync sets the error flag and is logged under
                // ReceiveBrandsList.
                isErrorOccured = true;
                AppLog.Error("TelreVoClass", "ReceiveBrandsList", x.ToString(), "");
            }

            if (!isErrorOccured)
                responseObj.Status = true;
            else
                responseObj.Status = false;

            return responseObj;
        }


        /// <summary>
        /// Call api/v1/brand/list method.
        /// </summary>
        /// <param name="limit">No. of records to be requested in a single shot from PT-Server</param>
        private BrandClass StartReceiveBrandsList(DateTime lastSyncDate, int offset, int limit, string accessToken, string mainUrl, string headerName, string headerValuePrefix)
        {
            // The brand page fetch is built and handled the same way as the VAT rate fetch.
            AllowSsl();
            BrandClass jsonRes = null;
            // Only the path differs here: api/v1/brand/list, with the same fromDate, offset and
            // limit parameters.
            var apiCommand = "api/v1/brand/list?_format=json&fromDate=" + lastSyncDate.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture).Trim() + "&offset=" + offset.ToString().Trim() + "&limit=" + limit.ToString().Trim();
            HttpWebRequest httpWebRequest = (HttpWebRequest)WebRequest.Create(mainUrl + apiCommand);
            httpWebRequest.Method = "GET";

            try
            {
                httpWebRequest.Headers.Add(headerName, headerValuePrefix + " " + accessToken.Trim());

                HttpWebResponse dataResponse = (HttpWebResponse)httpWebRequest.GetResponse();
                using (StreamReader dataReader = new StreamReader(dataResponse.GetResponseStream()))
                {
                    var result = dataReader.ReadToEnd();
                    // Parsed into BrandClass; the caller reads its brands list, status, code,
                    // message, total_count and dateTimeBeforeQryExec.
                    jsonRes = JsonConvert.DeserializeObject<BrandClass>(result);
                }
                return jsonRes;
            }
            catch (WebException wex)
            {
                using (WebResponse response = wex.Response)
                {
                    // The cast holds because requests created for an http or https URL produce
                    // HttpWebResponse objects.
                    HttpWebResponse errorResponse = (HttpWebResponse)response;

                    if (errorResponse != null)
                    {
                        // A 401 from the brand endpoint ends the caller's loop through the
                        // isUnauthorized flag.
                        if (errorResponse.StatusCode == System.Net.HttpStatusCode.Unauthorized)
                        {
                            jsonRes = new BrandClass();
                            jsonRes.isUnauthorized = true;
                        }
                        else
                        {
                            using (StreamReader reader = new StreamReader(errorResponse.GetResponseStream()))
                            {
                                var result = reader.ReadToEnd();
                                // Parsing the error body can throw, and that exception passes to
                                // ReceiveBrandsList's catch.
                                jsonRes = JsonConvert.DeserializeObject<BrandClass>(result);
                            }

                            AppLog.Error("TelreVoClass", "StartReceiveBrandsList", wex.ToString(), "");
                        }
                    }
                }
                // No response, or a body that parsed to null, still yields a BrandClass object.
                if (jsonRes == null)
                {
                    jsonRes = new BrandClass();
                }
                return jsonRes;
            }
        }
        #endregion

        #region "Supplier related api calls"

        /// <summary>
        /// Receives the Suppliers from PTServer and saves it in DB. Based on the data received, again it calls for the next set of data 
        /// </summary>
        /// <param name="_isFullSync">Tells whether the sync is a full sync </param>
        public MethodResponse ReceiveSuppliersList(int _limit, string _accessToken, string _mainUrl, string _headerName, string _headerValuePrefix, bool _isFullSync = false)
        {
            // Supplier sync: the same paging, saving and stamping rules, with SupplierDAO and the
            // suppliers list.
            MethodResponse responseObj = new MethodResponse();
            int offset;
            bool isErrorOccured = false;
            string errorMessage = string.Empty;
            bool isFirstRecord = true;
            DateTime syncDateTime;
            DateTime dateTimeBeforeQryExec = CoreHelper.DefaultDateTime;

            try
            {
                // SupplierDAO provides the last supplier sync date and receives each saved page
                // and the final stamp.
                SupplierDAO supplierDAOObj = new SupplierDAO();
                offset = 0;

                if (_isFullSync)
                {
                    // set a static value (i.e. Date) which will reinitialize the table.
                    syncDateTime = CoreHelper.DefaultDateTime;
                }
                else
                {
                    // get the last sync date
                    syncDateTime = supplierDAOObj.GetSupplierLastSyncDate();
                }

                // With _limit 25 and 60 suppliers, offsets 0, 25 and 50 return 25, 25 and 10 rows.
                // A failed save on the second page would break out before the third page is
                // fetched and before any time is stamped.
                while (true)
                {
                    SupplierClass jsonRes = StartReceiveSuppliersList(syncDateTime, offset, _limit, _accessToken, _mainUrl, _headerName, _headerValuePrefix);

                    if (jsonRes == null)
                    {
                        // Some were error in the api call
                        responseObj.Status = false;
                        return responseObj;
                    }
                    else if (jsonRes.isUnauthorized)
                    {
                        // Unauthorized supplier pages return at once with IsUnauthorized set.
                        responseObj.IsUnauthorized = true;
                        // Some were error in the api call
                        return responseObj;
                    }
                    else if (!jsonRes.status)
                    {
                        // The supplier error is logged with the server's code and message, and the
                        // sync stops.
                        AppLog.Error("TelreVoClass", "ReceiveSuppliersList", "Error in getting Suppliers : " + "\t" + "error code - " + jsonRes.code + " || error - " + jsonRes.message, "");

                        responseObj.Status = false;
                        responseObj.Code = jsonRes.code;
                        responseObj.Message = jsonRes.message;
                        return responseObj;
                    }
                    else
                    {
                        IList<SupplierDTO> supplierList = jsonRes.suppliers;

                        if (isFirstRecord)
                        {
                            // The first supplier page's pre-query time becomes the value stamped
                            // at the end.
                            dateTimeBeforeQryExec = jsonRes.dateTimeBeforeQryExec;
                            isFirstRecord = false;
                        }

                        if (supplierList != null && supplierList.Count > 0)
                        {
                            // This method does nothing to undo earlier saved pages when a later
                            // one fails.
                            var result = supplierDAOObj.SaveSuppliers(supplierList);
                            offset += _limit;

                            // Means that we have not received a complete set of Suppliers from PT-Server
                            if (supplierList.Count < _limit)
                            {
                                // Short final page: stamp only if this last save succeeded.
                                if (result)
                                {
                                    // this means there were some error while saving
                                    isErrorOccured = true;
                                }
                                else
                                {
                                    supplierDAOObj.UpdateSyncDateTime(dateTimeBeforeQryExec);
                                }
                                break;
                            }
                            else
                            {
                                // A failed save on a full supplier page stops paging without
                                // stamping.
                                if (result)
                                {
                                    // this means there were some error while saving
                                    isErrorOccured = true;
                                    break;
                                }
                            }
                        }
                        else
                        {
                            // An empty supplier page still writes the stamp before the empty-total
                            // check.
                            supplierDAOObj.UpdateSyncDateTime(dateTimeBeforeQryExec);
                            if (jsonRes.total_count == 0)
                            {
                                // No suppliers at all: reported as IsEmptyDataFound with Status
                                // false.
                                responseObj.Status = false;
                                responseObj.IsEmptyDataFound = true;
                                return responseObj;
                            }
                            break;
                        }
                    }
                } // while loop ends
            }
            catch (Exception x)
            {
                // Exceptions are logged under ReceiveSuppliersList and turn Status false.
                isErrorOccured = true;
                AppLog.Error("TelreVoClass", "ReceiveSuppliersList", x.ToString(), "");
            }

            if (!isErrorOccured)
                responseObj.Status = true;
            else
                responseObj.Status = false;

            return responseObj;
        }


        /// <summary>
        /// Call api/v1/suppliers/list method.
        /// </summary>
        /// <param name="limit">No. of records to be requested in a single shot from PT-Server</param>
        private SupplierClass StartReceiveSuppliersList(DateTime lastSyncDate, int offset, int limit, string accessToken, string mainUrl, string headerName, string headerValuePrefix)
        {
            AllowSsl();
            SupplierClass jsonRes = null;
            // Path api/v1/suppliers/list; the query parameters match the other list calls.
            var apiCommand = "api/v1/suppliers/list?_format=json&fromDate=" + lastSyncDate.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture).Trim() + "&offset=" + offset.ToString().Trim() + "&limit=" + limit.ToString().Trim();
            HttpWebRequest httpWebRequest = (HttpWebRequest)WebRequest.Create(mainUrl + apiCommand);
            httpWebRequest.Method = "GET";

            try
            {
                // Same header construction as the other fetches: prefix, space, trimmed token.
                httpWebRequest.Headers.Add(headerName, headerValuePrefix + " " + accessToken.Trim());

                HttpWebResponse dataResponse = (HttpWebResponse)httpWebRequest.GetResponse();
                using (StreamReader dataReader = new StreamReader(dataResponse.GetResponseStream()))
                {
                    var result = dataReader.ReadToEnd();
                    // A success body that is not valid JSON for SupplierClass throws out to the
                    // caller.
                    jsonRes = JsonConvert.DeserializeObject<SupplierClass>(result);
                }
                return jsonRes;
            }
            catch (WebException wex)
            {
                using (WebResponse response = wex.Response)
                {
                    HttpWebResponse errorResponse = (HttpWebResponse)response;

                    if (errorResponse != null)
                    {
                        // 401 on the supplier endpoint becomes the isUnauthorized flag.
                        if (errorResponse.StatusCode == System.Net.HttpStatusCode.Unauthorized)
                        {
                            jsonRes = new SupplierClass();
                            jsonRes.isUnauthorized = true;
                        }
                        else
                        {
                            using (StreamReader reader = new StreamReader(errorResponse.GetResponseStream()))
                            {
                                var result = reader.ReadToEnd();
                                // Other error statuses are parsed for the server's status, code
                                // and message.
                                jsonRes = JsonConvert.DeserializeObject<SupplierClass>(result);
                            }

                            AppLog.Error("TelreVoClass", "StartReceiveSuppliersList", wex.ToString(), "");
                        }
                    }
                }
                // Guarantees the caller a SupplierClass object from every error path.
                if (jsonRes == null)
                {
                    jsonRes = new SupplierClass();
                }
                return jsonRes;
            }
        }
        #endregion

        #region "Supplier contact persons related api calls"

        /// <summary>
        /// Receives the Supplier Contact persons from PTServer and saves it in DB. Based on the data received, again it calls for the next set of data 
        /// </summary>
        /// <param name="_isFullSync">Tells whether the sync is a full sync </param>
        public MethodResponse ReceiveSupplierContactPersonsList(int _limit, string _accessToken, string _mainUrl, string _headerName, string _headerValuePrefix, bool _isFullSync = false)
        {
            // Supplier contact persons sync: the same loop, with SupplierContactPersonDAO and the
            // supplier_contact_persons list.
            MethodResponse responseObj = new MethodResponse();
            int offset;
            bool isErrorOccured = false;
            string errorMessage = string.Empty;
            bool isFirstRecord = true;
            DateTime syncDateTime;
            DateTime dateTimeBeforeQryExec = CoreHelper.DefaultDateTime;

            try
            {
                // This DAO reads the contact person sync date, saves pages and stores the stamp.
                SupplierContactPersonDAO supplierContactPersonDAOObj = new SupplierContactPersonDAO();
                offset = 0;

                if (_isFullSync)
                {
                    // set a static value (i.e. Date) which will reinitialize the table.
                    syncDateTime = CoreHelper.DefaultDateTime;
                }
                else
                {
                    // get the last sync date
                    syncDateTime = supplierContactPersonDAOObj.GetSupplierContactPersonLastSyncDate();
                }

                // Each pass fetches the next page of contact persons, with offset moving by _limit
                // after each saved page.
                while (true)
                {
                    SupplierContactPersonClass jsonRes = StartReceiveSupplierContactPersonsList(syncDateTime, offset, _limit, _accessToken, _mainUrl, _headerName, _headerValuePrefix);

                    if (jsonRes == null)
                    {
                        // Some were error in the api call
                        responseObj.Status = false;
                        return responseObj;
                    }
                    else if (jsonRes.isUnauthorized)
                    {
                        // Stops the contact person sync on 401 without stamping.
                        responseObj.IsUnauthorized = true;
                        // Some were error in the api call
                        return responseObj;
                    }
                    else if (!jsonRes.status)
                    {
                        // A server error on any contact person page ends the run and is logged
                        // with its code and message.
                        AppLog.Error("TelreVoClass", "ReceiveSupplierContactPersonsList", "Error in getting Supplier contact persons : " + "\t" + "error code - " + jsonRes.code + " || error - " + jsonRes.message, "");

                        responseObj.Status = false;
                        responseObj.Code = jsonRes.code;
                        responseObj.Message = jsonRes.message;
                        return responseObj;
                    }
                    else
                    {
                        // The list field read from each contact person page.
                        IList<SupplierContactPersonDTO> supplierContactPersonList = jsonRes.supplier_contact_persons;

                        if (isFirstRecord)
                        {
                            // The first page's pre-query time is what gets stamped at the end.
                            dateTimeBeforeQryExec = jsonRes.dateTimeBeforeQryExec;
                            isFirstRecord = false;
                        }

                        if (supplierContactPersonList != null && supplierContactPersonList.Count > 0)
                        {
                            // Saved before the short-page test, so a partial last page is stored.
                            var result = supplierContactPersonDAOObj.SaveSupplierContactPersons(supplierContactPersonList);
                            offset += _limit;

                            // Means that we have not received a complete set of Supplier contact persons from PT-Server
                            if (supplierContactPersonList.Count < _limit)
                            {
                                if (result)
                                {
                                    // this means there were some error while saving
                                    isErrorOccured = true;
                                }
                                else
                                {
                                    // Stamped only when the final short page saved without error.
                                    supplierContactPersonDAOObj.UpdateSyncDateTime(dateTimeBeforeQryExec);
                                }
                                break;
                            }
                            else
                            {
                                if (result)
                                {
                                    // this means there were some error while saving
                                    isErrorOccured = true;
                                    // A failed full-page save ends paging with the error flag set.
                                    break;
                                }
                            }
                        }
                        else
                        {
                            // An empty page writes the stamp, then checks whether the total was
                            // zero.
                            supplierContactPersonDAOObj.UpdateSyncDateTime(dateTimeBeforeQryExec);
                            if (jsonRes.total_count == 0)
                            {
                                // An empty total is reported as IsEmptyDataFound with Status
                                // false.
                                responseObj.Status = false;
                                responseObj.IsEmptyDataFound = true;
                                return responseObj;
                            }
                            break;
                        }
                    }
                } // while loop ends
            }
            catch (Exception x)
            {
                // Exceptions from fetching, parsing or saving contact persons are logged and give
                // Status false.
                isErrorOccured = true;
                AppLog.Error("TelreVoClass", "ReceiveSupplierContactPersonsList", x.ToString(), "");
            }

            if (!isErrorOccured)
                responseObj.Status = true;
            else
                responseObj.Status = false;

            return responseObj;
        }


        /// <summary>
        /// Call api/v1/suppliercontactperson/list method.
        /// </summary>
        /// <param name="limit">No. of records to be requested in a single shot from PT-Server</param>
        private SupplierContactPersonClass StartReceiveSupplierContactPersonsList(DateTime lastSyncDate, int offset, int limit, string accessToken, string mainUrl, string headerName, string headerValuePrefix)
        {
            // AllowSsl runs before each contact person page request.
            AllowSsl();
            SupplierContactPersonClass jsonRes = null;

            // offset and limit
            var apiCommand = "api/v1/suppliercontactperson/list?_format=json&offset=" + offset.ToString().Trim() + "&limit=" + limit.ToString().Trim();
            // The request URL is mainUrl followed directly by the contact person path and its
            // query.
            HttpWebRequest httpWebRequest = (HttpWebRequest)WebRequest.Create(mainUrl + apiCommand);
            httpWebRequest.Method = "GET";

            try
            {
                // The token header is built as prefix, space, then the trimmed token.
                httpWebRequest.Headers.Add(headerName, headerValuePrefix + " " + accessToken.Trim());

                HttpWebResponse dataResponse = (HttpWebResponse)httpWebRequest.GetResponse();
                using (StreamReader dataReader = new StreamReader(dataResponse.GetResponseStream()))
                {
                    var result = dataReader.ReadToEnd();
                    // The caller reads status, code, message, total_count, dateTimeBeforeQryExec
                    // and supplier_contact_persons from this object.
                    jsonRes = JsonConvert.DeserializeObject<SupplierContactPersonClass>(result);
                }
                return jsonRes;
            }
            catch (WebException wex)
            {
                using (WebResponse response = wex.Response)
                {
                    HttpWebResponse errorResponse = (HttpWebResponse)response;

                    if (errorResponse != null)
                    {
                        // 401 becomes the isUnauthorized flag with no body read.
                        if (errorResponse.StatusCode == System.Net.HttpStatusCode.Unauthorized)
                        {
                            jsonRes = new SupplierContactPersonClass();
                            jsonRes.isUnauthorized = true;
                        }
                        else
                        {
                            using (StreamReader reader = new StreamReader(errorResponse.GetResponseStream()))
                            {
                                var result = reader.ReadToEnd();
                                // A non-JSON error body throws here and reaches the caller's
                                // catch.
                                jsonRes = JsonConvert.DeserializeObject<SupplierContactPersonClass>(result);
                            }

                            AppLog.Error("TelreVoClass", "StartReceiveSupplierContactPersonsList", wex.ToString(), "");
                        }
                    }
                }
                // Returns an empty object when there was no response or the body parsed to null.
                if (jsonRes == null)
                {
                    jsonRes = new SupplierContactPersonClass();
                }
                return jsonRes;
            }
        }
        #endregion

        #region "Product unit related api calls"
        /// <summary>
        /// Receives the Product Units from PTServer and saves it in DB. Based on the data received, again it calls for the next set of data 
        /// </summary>
        /// <param name="_isFullSync">Tells whether the sync is a full sync </param>
        public MethodResponse ReceiveProductUnitList(int _limit, string _accessToken, string _mainUrl, string _headerName, string _headerValuePrefix, bool _isFullSync = false)
        {
            // Product unit sync: the same cycle, with ProductUnitDAO and the product_units list.
            MethodResponse responseObj = new MethodResponse();
            int offset;
            bool isErrorOccured = false;
            string errorMessage = string.Empty;
            bool isFirstRecord = true;
            DateTime syncDateTime;
            DateTime dateTimeBeforeQryExec = CoreHelper.DefaultDateTime;

            try
            {
                // ProductUnitDAO supplies the start date, saves pages and stores the final stamp.
                ProductUnitDAO productUnitDAOObj = new ProductUnitDAO();
                offset = 0;

                // A full sync requests from the default date instead of the stored product unit
                // date.
                if (_isFullSync)
                {
                    // set a static value (i.e. Date) which will reinitialize the table.
                    syncDateTime = CoreHelper.DefaultDateTime;
                }
                else
                {
                    // get the last sync date
                    syncDateTime = productUnitDAOObj.GetProductUnitLastSyncDate();
                }

                // With _limit 10 and 10 product units, the first page is full and saved. The
                // second, at offset 10, is empty and reaches the stamp-and-break branch, and
                // Status ends true.
                while (true)
                {
                    // The page object's status, isUnauthorized, code, message, total_count,
                    // dateTimeBeforeQryExec and product_units are read below.
                    ProductUnitClass jsonRes = StartReceiveProductUnitList(syncDateTime, offset, _limit, _accessToken, _mainUrl, _headerName, _headerValuePrefix);

                    // A null page ends the sync with Status false and nothing saved.
                    if (jsonRes == null)
                    {
                        // Some were error in the api call
                        responseObj.Status = false;
                        return responseObj;
                    }
                    else if (jsonRes.isUnauthorized)
                    {
                        // Unauthorized: returns with the flag set and no stamp written.
                        responseObj.IsUnauthorized = true;
                        // Some were error in the api call
                        return responseObj;
                    }
                    else if (!jsonRes.status)
                    {
                        // Server-reported errors for product units are logged with code and
                        // message and passed back.
                        AppLog.Error("TelreVoClass", "ReceiveProductUnitList", "Error in getting Product unit : " + "\t" + "error code - " + jsonRes.code + " || error - " + jsonRes.message, "");

                        responseObj.Status = false;
                        responseObj.Code = jsonRes.code;
                        responseObj.Message = jsonRes.message;
                        return responseObj;
                    }
                    else
                    {
                        IList<ProductUnitDTO> productUnitList = jsonRes.product_units;

                        if (isFirstRecord)
                        {
                            // Only the first page sets the time to be stamped.
                            dateTimeBeforeQryExec = jsonRes.dateTimeBeforeQryExec;
                            isFirstRecord = false;
                        }

                        if (productUnitList != null && productUnitList.Count > 0)
                        {
                            // Each product unit page is saved as it arrives.
                            var result = productUnitDAOObj.SaveProductUnit(productUnitList);
                            offset += _limit;

                            // Means that we have not received a complete set of Product Units from PT-Server
                            if (productUnitList.Count < _limit)
                            {
                                // On the short final page, a failed save leaves the product unit
                                // sync time as it was.
                                if (result)
                                {
                                    // this means there were some error while saving
                                    isErrorOccured = true;
                                }
                                else
                                {
                                    // The stamp is written only after the last product unit page
                                    // saved.
                                    productUnitDAOObj.UpdateSyncDateTime(dateTimeBeforeQryExec);
                                }
                                break;
                            }
                            else
                            {
                                // A failed save on a full page stops paging with the error flag
                                // set.
                                if (result)
                                {
                                    // this means there were some error while saving
                                    isErrorOccured = true;
                                    break;
                                }
                            }
                        }
                        else
                        {
                            // An empty page stamps first, then checks whether the total was zero.
                            productUnitDAOObj.UpdateSyncDateTime(dateTimeBeforeQryExec);
                            if (jsonRes.total_count == 0)
                            {
                                // A zero total is reported as IsEmptyDataFound with Status false.
                                responseObj.Status = false;
                                responseObj.IsEmptyDataFound = true;
                                return responseObj;
                            }
                            break;
                        }
                    }
                } // while loop ends
            }
            catch (Exception x)
            {
                // Exceptions during the product unit sync are logged under ReceiveProductUnitList.
                isErrorOccured = true;
                AppLog.Error("TelreVoClass", "ReceiveProductUnitList", x.ToString(), "");
            }

            // Status is true only after a normal break with no failed save.
            if (!isErrorOccured)
                responseObj.Status = true;
            else
                responseObj.Status = false;

            return responseObj;
        }
        #endregion
    }
}
