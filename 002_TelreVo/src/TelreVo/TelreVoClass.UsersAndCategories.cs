/*
 * Pulls reference lists such as zip codes, permissions, users and categories from a web API and
 * stores them through per-list DAOs. Each public Receive method loops over offset and _limit,
 * asking a private Start helper for one page. The helper builds the GET URL on mainUrl, adds the
 * authorization header, and maps the JSON reply, a 401 or an error body to a typed result. The
 * loop saves each non-empty page and stops on a short or empty page or on a save error. On a clean
 * finish it stores the first page's dateTimeBeforeQryExec as the sync mark.
 */
using System;
using System.Globalization;
using System.IO;
using System.Net;
using System.Linq;
using System.Collections.Generic;
using Newtonsoft.Json;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;

using TelreVo.Common;
using TelreVo.DAO;
using TelreVo.DTO;

namespace TelreVo
{
    public partial class TelreVoClass
    {
        /* BEGIN => ZIPCODE SYNC */
        #region Receive Zip code list
        public MethodResponse ReceiveZipCodeList(int _limit
                                                    , string _accessToken
                                                    , string _mainUrl
                                                    , string _headerName
                                                    , string _headerValuePrefix
                                                    , bool _isFullSync = false)
        {
            // Early returns hand this back with only the fields they set; the normal path sets
            // Status at the end.
            MethodResponse methodResponse = new MethodResponse();
            int offset;
            bool isExceptionAppear = false;
            string errMsg = string.Empty;
            // isFirstTime limits the capture of dateTimeBeforeQryExec to the first page.
            bool isFirstTime = true;

            // Stays CoreHelper.DefaultDateTime until the first successful page supplies the
            // server's value.
            DateTime dateTimeBeforeQryExec = CoreHelper.DefaultDateTime;

            try
            {

                ZipCodeDAO daoZipCode = new ZipCodeDAO();
                #region Fetch rows from PT DB
                // Zip codes are fetched without a fromDate, so every run pages through the whole
                // list whatever _isFullSync says.
                offset = 0;

                // The loop ends only by break or return, and _limit must be above zero for offset
                // to advance. For example, with _limit 100 the requested offsets go 0, 100, 200.
                while (true)
                {

                    // The helper turns a WebException into a result object; any other exception
                    // leaves the loop and lands in the catch below.
                    ZipCodeClass dto = StartReceiveZipCodeList(offset, _limit, _accessToken, _mainUrl, _headerName, _headerValuePrefix);
                    // dto is null only when a successful reply deserializes to nothing; no log is
                    // written on this path.
                    if (dto == null)
                    {
                        methodResponse.Status = false;
                        return methodResponse;
                    }
                    else if (dto.isUnauthorized)
                    {
                        // Only IsUnauthorized is set here, so callers can tell an HTTP 401 apart
                        // from other failures.
                        methodResponse.IsUnauthorized = true;
                        return methodResponse;
                    }
                    else
                    {
                        // A false status from the server ends the sync; its code and message are
                        // logged and passed back to the caller.
                        if (!dto.status)
                        {
                            AppLog.Error("TelreVoClass"
                                    , "ReceiveZipCodeList"
                                    , "Error in getting Zip codes : " +
                                        "\terror code - " + dto.code + " || error - " + dto.message
                                    , "");

                            methodResponse.Status = false;
                            methodResponse.Code = dto.code;
                            methodResponse.Message = dto.message;
                            return methodResponse;
                        }
                        else
                        {

                            IList<ZipCodeDTO> lstZipCode = dto.zipcodes;



                            if (isFirstTime)
                            {
                                // The value is taken from the first page only, so the whole run
                                // stores one mark even if later pages report a later time.
                                dateTimeBeforeQryExec = dto.dateTimeBeforeQryExec;
                                isFirstTime = false;
                            }

                            if (lstZipCode != null && lstZipCode.Count > 0)
                            {
                                // The returned value is used as an error flag: true stops paging
                                // and ends the run with Status false.
                                isExceptionAppear = daoZipCode.SaveZipCode(lstZipCode);
                                // Offset moves by the page size requested, not by the number of
                                // rows received.
                                offset += _limit;

                                // A page shorter than _limit is the last one. For example, 250
                                // rows at limit 100 arrive as 100, 100 and 50, and the third page
                                // stops the loop.
                                if (lstZipCode.Count < _limit)
                                {
                                    // The mark moves only when this last page saved without error.
                                    if (!isExceptionAppear)
                                    {
                                        daoZipCode.UpdateSyncDateTime(dateTimeBeforeQryExec);
                                    }
                                    break;
                                }

                                else
                                {
                                    // A full page that failed to save stops paging; later pages
                                    // are not fetched and Status ends false.
                                    if (isExceptionAppear)
                                    {
                                        break;
                                    }
                                }

                            }
                            else
                            {
                                // An empty page means everything has been read. For example, 200
                                // rows at limit 100 give pages of 100, 100 and 0, and the mark is
                                // stored here without a save on this pass.
                                daoZipCode.UpdateSyncDateTime(dateTimeBeforeQryExec);

                                // total_count 0 on an empty page means the server reports no zip
                                // codes, which is returned as IsEmptyDataFound with Status false.
                                if (dto.total_count == 0)
                                {
                                    methodResponse.Status = false;
                                    methodResponse.IsEmptyDataFound = true;
                                    return methodResponse;
                                }
                                // An empty page with a non-zero total_count is a normal end and
                                // finishes with Status true.
                                break;
                            }

                        }
                    }
                }
                #endregion Fetch rows from PT DB
            }
            catch (Exception ex)
            {
                // Any exception in the loop, whether from the DAO, the request or JSON parsing, is
                // logged and ends with Status false.
                isExceptionAppear = true;
                AppLog.Error("TelreVoClass"
                    , "ReceiveZipCodeList"
                    , ex.ToString(), "");
            }

            // Status reflects only the error flag; the early returns above have already left.
            if (!isExceptionAppear)
                methodResponse.Status = true;
            else
                methodResponse.Status = false;

            return methodResponse;
        }
        #endregion Receive Zip code list
        #region StartReceiveZipCodeList

        /// <summary>
        /// Requests one page of zip codes and returns it as ZipCodeClass, or as an object
        /// describing the failure.
        /// </summary>
        private ZipCodeClass StartReceiveZipCodeList(int offset, int limit
                                                , string accessToken
                                                , string mainUrl
                                                , string headerName
                                                , string headerValuePrefix)
        {
            AllowSsl();

            ZipCodeClass dto = null;

            // No fromDate is sent. The relative path is appended to mainUrl directly, so mainUrl
            // must end with a slash; for example, offset 200 and limit 100 give
            // &offset=200&limit=100.
            string url = "api/v1/zipcode/list?_format=json&offset=" + offset.ToString().Trim()
                        + "&limit=" + limit.ToString().Trim();

            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(mainUrl + url);
            request.Method = "GET";

            HttpWebResponse response;
            StreamReader reader;
            string result;
            try
            {
                // The header value is the prefix, one space and the trimmed token; for example,
                // prefix Bearer gives "Bearer <token>". A null accessToken throws a
                // NullReferenceException that the caller's catch receives.
                request.Headers.Add(headerName, headerValuePrefix + " " + accessToken.Trim());

                // GetResponse throws a WebException both for error statuses such as 401 or 500 and
                // for failures with no response; the catch below sorts these cases out.
                response = (HttpWebResponse)request.GetResponse();
                using (reader = new StreamReader(response.GetResponseStream()))
                {
                    result = reader.ReadToEnd();
                    // A body that is not valid JSON throws here and is not caught in this method.
                    dto = JsonConvert.DeserializeObject<ZipCodeClass>(result);
                }

                return dto;
            }
            catch (WebException webEx)
            {
                // The using disposes the error response. webEx.Response is null when no HTTP reply
                // arrived, for example on a timeout or a refused connection.
                using (WebResponse errResponse = webEx.Response)
                {
                    response = (HttpWebResponse)errResponse;
                    if (response != null)
                    {
                        // A 401 gets a flag-only object, so the caller can report IsUnauthorized
                        // without reading a body.
                        if (response.StatusCode == HttpStatusCode.Unauthorized)
                        {
                            dto = new ZipCodeClass();
                            dto.isUnauthorized = true;
                        }
                        else
                        {
                            // Other error statuses are parsed as the same JSON shape, whose
                            // status, code and message the caller then reports.
                            using (reader = new StreamReader(response.GetResponseStream()))
                            {
                                result = reader.ReadToEnd();
                                dto = JsonConvert.DeserializeObject<ZipCodeClass>(result);
                            }
                            AppLog.Error("TelreVoClass"
                                    , "StartReceiveZipCodeList"
                                    , webEx.ToString(), "");

                        }
                    }
                }
                // Without any response, a new empty object is returned so the caller never
                // receives null from this path.
                if (dto == null)
                    dto = new ZipCodeClass();

                return dto;
            }
        }

        #endregion StartReceiveZipCodeList
        /* END => ZIPCODE SYNC */

        /* BEGIN => PERMISSIONS SYNC */
        #region Receive Permissions list
        public MethodResponse ReceivePermissionsList(int _limit
                                                    , string _accessToken
                                                    , string _mainUrl
                                                    , string _headerName
                                                    , string _headerValuePrefix
                                                    , bool _isFullSync = false)
        {
            MethodResponse methodResponse = new MethodResponse();
            int offset;
            bool isExceptionAppear = false;
            string errMsg = string.Empty;
            bool isFirstTime = true;

            // lastSyncDate is the fromDate sent on every page of this run; dateTimeBeforeQryExec
            // is the mark stored for the next run.
            DateTime lastSyncDate, dateTimeBeforeQryExec = CoreHelper.DefaultDateTime;

            try
            {

                // One DAO handles the mark lookup, every page save and the mark update.
                PermissionsDAO daoPermission = new PermissionsDAO();
                #region Fetch rows from PT DB
                offset = 0;
                // A full sync sends CoreHelper.DefaultDateTime as fromDate instead of the stored
                // Permissions mark.
                if (_isFullSync)
                    lastSyncDate = CoreHelper.DefaultDateTime;
                else
                    lastSyncDate = daoPermission.GetPermissionsLastSyncDate();

                while (true)
                {

                    // offset changes with each page while lastSyncDate stays fixed, so every page
                    // is requested with the same filter.
                    PermissionClass dto = StartReceivePermissionsList(lastSyncDate, offset, _limit, _accessToken, _mainUrl, _headerName, _headerValuePrefix);
                    // A null reply ends the run with Status false, and nothing is logged here.
                    if (dto == null)
                    {
                        methodResponse.Status = false;
                        return methodResponse;
                    }
                    else if (dto.isUnauthorized)
                    {
                        // A 401 ends the run at once; pages saved earlier stay saved, but the mark
                        // does not move.
                        methodResponse.IsUnauthorized = true;
                        return methodResponse;
                    }
                    else
                    {
                        // On a server-side failure the code and message are logged, then copied
                        // into the response for the caller.
                        if (!dto.status)
                        {
                            AppLog.Error("TelreVoClass"
                                    , "ReceivePermissionsList"
                                    , "Error in getting Permissions : " +
                                        "\terror code - " + dto.code + " || error - " + dto.message
                                    , "");

                            methodResponse.Status = false;
                            methodResponse.Code = dto.code;
                            methodResponse.Message = dto.message;
                            return methodResponse;
                        }
                        else
                        {

                            IList<PermissionsDTO> lstPermission = dto.pos_permissions;

                            // get date_time_before_qry_exec only for first request. Skip from next request
                            if (isFirstTime)
                            {
                                // The mark for the next run comes from the first page, not from
                                // the last.
                                dateTimeBeforeQryExec = dto.dateTimeBeforeQryExec;
                                isFirstTime = false;
                            }

                            if (lstPermission != null && lstPermission.Count > 0)
                            {
                                // A true result is treated as an error: a full page then stops the
                                // loop, and the mark stays where it was.
                                isExceptionAppear = daoPermission.SavePermissions(lstPermission);
                                offset += _limit;

                                // A short page ends the run. For example, limit 50 with 120
                                // changed rows ends on the third page of 20, where the mark is
                                // saved if that page saved cleanly.
                                if (lstPermission.Count < _limit)
                                {
                                    if (!isExceptionAppear)
                                    {
                                        daoPermission.UpdateSyncDateTime(dateTimeBeforeQryExec);
                                    }
                                    break;
                                }

                                else
                                {
                                    // Leaving after a failed full page keeps the old mark, so the
                                    // next incremental run requests the same rows again.
                                    if (isExceptionAppear)
                                    {
                                        break;
                                    }
                                }

                            }
                            else
                            {
                                // An empty page stores the mark even though no row arrived on this
                                // pass, moving the window forward for the next run.
                                daoPermission.UpdateSyncDateTime(dateTimeBeforeQryExec);

                                // A zero total_count reports IsEmptyDataFound with Status false,
                                // even though the mark was just stored above.
                                if (dto.total_count == 0)
                                {
                                    methodResponse.Status = false;
                                    methodResponse.IsEmptyDataFound = true;
                                    return methodResponse;
                                }
                                // An empty page after full ones is the normal end; for example,
                                // exactly 100 rows at limit 50 give 50, 50 and then 0.
                                break;
                            }

                        }
                    }
                }
                #endregion Fetch rows from PT DB
            }
            catch (Exception ex)
            {
                // Exceptions from the mark lookup, the requests, JSON parsing or the saves all end
                // here with Status false.
                isExceptionAppear = true;
                AppLog.Error("TelreVoClass"
                    , "ReceivePermissionsList"
                    , ex.ToString(), "");
            }

            if (!isExceptionAppear)
                methodResponse.Status = true;
            else
                methodResponse.Status = false;

            return methodResponse;
        }
        #endregion Receive Permissions list
        #region StartReceivePermissionsList

        /// <summary>
        /// Builds one page request filtered by fromDate, sends it with the token header, and maps
        /// the reply, including error replies, to PermissionClass.
        /// </summary>
        private PermissionClass StartReceivePermissionsList(DateTime lastSyncDate, int offset, int limit
                                                , string accessToken
                                                , string mainUrl
                                                , string headerName
                                                , string headerValuePrefix)
        {
            AllowSsl();

            PermissionClass dto = null;

            // fromDate uses invariant culture and 24-hour time in yyyy-MM-dd HH:mm:ss form, so the
            // text is the same on any machine.
            string url = "api/v1/pospermission/list?_format=json&fromDate=" + lastSyncDate.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture).Trim()
                        + "&offset=" + offset.ToString().Trim()
                        + "&limit=" + limit.ToString().Trim();

            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(mainUrl + url);
            request.Method = "GET";

            HttpWebResponse response;
            StreamReader reader;
            string result;
            try
            {
                // The header name and prefix come from the caller, so the scheme is not fixed
                // here.
                request.Headers.Add(headerName, headerValuePrefix + " " + accessToken.Trim());

                // Only a successful reply reaches the lines below; error statuses arrive as a
                // WebException.
                response = (HttpWebResponse)request.GetResponse();
                using (reader = new StreamReader(response.GetResponseStream()))
                {
                    result = reader.ReadToEnd();
                    // Null is returned when the body deserializes to nothing, which the caller
                    // reports as a failure.
                    dto = JsonConvert.DeserializeObject<PermissionClass>(result);
                }

                return dto;
            }
            catch (WebException webEx)
            {
                // Disposing errResponse releases the error reply even when its body is not read,
                // as in the 401 case.
                using (WebResponse errResponse = webEx.Response)
                {
                    response = (HttpWebResponse)errResponse;
                    if (response != null)
                    {
                        // Only 401 is handled separately; 403 and all other statuses go through
                        // the body-reading branch.
                        if (response.StatusCode == HttpStatusCode.Unauthorized)
                        {
                            dto = new PermissionClass();
                            dto.isUnauthorized = true;
                        }
                        else
                        {
                            using (reader = new StreamReader(response.GetResponseStream()))
                            {
                                result = reader.ReadToEnd();
                                // An error body that is not JSON makes DeserializeObject throw,
                                // and that exception escapes to the caller's catch.
                                dto = JsonConvert.DeserializeObject<PermissionClass>(result);
                            }
                            AppLog.Error("TelreVoClass"
                                    , "StartReceivePermissionsList"
                                    , webEx.ToString(), "");

                        }
                    }
                }
                // A missing response produces an empty PermissionClass, so the caller's null check
                // applies only to successful replies.
                if (dto == null)
                    dto = new PermissionClass();

                return dto;
            }
        }

        #endregion StartReceivePermissionsList
        /* END => PERMISSIONS SYNC */

        /* BEGIN => USER GROUP SYNC */
        #region Receive User Groups list
        public MethodResponse ReceiveUserGroupsList(int _limit
                                                    , string _accessToken
                                                    , string _mainUrl
                                                    , string _headerName
                                                    , string _headerValuePrefix
                                                    , bool _isFullSync = false)
        {
            MethodResponse methodResponse = new MethodResponse();
            int offset;
            bool isExceptionAppear = false;
            string errMsg = string.Empty;
            bool isFirstTime = true;

            // Both dates start at DefaultDateTime; lastSyncDate is replaced before the first
            // request.
            DateTime lastSyncDate, dateTimeBeforeQryExec = CoreHelper.DefaultDateTime;

            try
            {

                UserGroupDAO daoUserGroup = new UserGroupDAO();
                #region Fetch rows from PT DB
                offset = 0;
                // A full sync ignores the stored user-group mark and starts from
                // CoreHelper.DefaultDateTime.
                if (_isFullSync)
                    lastSyncDate = CoreHelper.DefaultDateTime;
                else
                    lastSyncDate = daoUserGroup.GetUserGroupLastSyncDate();

                // Each pass asks for _limit user groups starting at offset; for example, at limit
                // 100 the offsets are 0, then 100, then 200.
                while (true)
                {

                    // The helper returns null only when a successful reply deserializes to
                    // nothing.
                    UserGroupClass dto = StartReceiveUserGroupsList(lastSyncDate, offset, _limit, _accessToken, _mainUrl, _headerName, _headerValuePrefix);
                    if (dto == null)
                    {
                        methodResponse.Status = false;
                        return methodResponse;
                    }
                    else if (dto.isUnauthorized)
                    {
                        // Returning here skips the final Status assignment, leaving Status as
                        // MethodResponse sets it.
                        methodResponse.IsUnauthorized = true;
                        return methodResponse;
                    }
                    else
                    {
                        // Server errors are logged once here with their code and message, then
                        // returned.
                        if (!dto.status)
                        {
                            AppLog.Error("TelreVoClass"
                                    , "ReceiveUserGroupsList"
                                    , "Error in getting User groups : " +
                                        "\terror code - " + dto.code + " || error - " + dto.message
                                    , "");

                            methodResponse.Status = false;
                            methodResponse.Code = dto.code;
                            methodResponse.Message = dto.message;
                            return methodResponse;
                        }
                        else
                        {

                            // pos_user_groups may be null or empty; below, both are handled as the
                            // end of the data.
                            IList<UserGroupDTO> lstUserGroupDTO = dto.pos_user_groups;

                            // get date_time_before_qry_exec only for first request. Skip from next request
                            if (isFirstTime)
                            {
                                // The dateTimeBeforeQryExec values of later pages are ignored.
                                dateTimeBeforeQryExec = dto.dateTimeBeforeQryExec;
                                isFirstTime = false;
                            }

                            if (lstUserGroupDTO != null && lstUserGroupDTO.Count > 0)
                            {
                                daoUserGroup.SaveUserGroups(lstUserGroupDTO);
                                offset += _limit;

                                // Fewer rows than _limit ends paging; for example, 30 rows at
                                // limit 100 finish after one request and store the mark.
                                if (lstUserGroupDTO.Count < _limit)
                                {
                                    if (!isExceptionAppear)
                                    {
                                        daoUserGroup.UpdateSyncDateTime(dateTimeBeforeQryExec);
                                    }
                                    break;
                                }

                                else
                                {
                                    if (isExceptionAppear)
                                    {
                                        break;
                                    }
                                }

                            }
                            else
                            {
                                // Reached when a page comes back empty, including the very first
                                // one; the mark is stored before the total is checked.
                                daoUserGroup.UpdateSyncDateTime(dateTimeBeforeQryExec);

                                // An empty first page whose total_count the server reports as zero
                                // is returned as empty data.
                                if (dto.total_count == 0)
                                {
                                    methodResponse.Status = false;
                                    methodResponse.IsEmptyDataFound = true;
                                    return methodResponse;
                                }
                                break;
                            }

                        }
                    }
                }
                #endregion Fetch rows from PT DB
            }
            catch (Exception ex)
            {
                // Sets the flag so the final block reports Status false.
                isExceptionAppear = true;
                AppLog.Error("TelreVoClass"
                    , "ReceiveUserGroupsList"
                    , ex.ToString(), "");
            }

            if (!isExceptionAppear)
                methodResponse.Status = true;
            else
                methodResponse.Status = false;

            return methodResponse;
        }
        #endregion Receive User Groups list
        #region StartReceiveUserGroupsList

        /// <summary>
        /// Uses the same request building and error mapping as the permission helper, against the
        /// user-group list endpoint.
        /// </summary>
        private UserGroupClass StartReceiveUserGroupsList(DateTime lastSyncDate, int offset, int limit
                                                , string accessToken
                                                , string mainUrl
                                                , string headerName
                                                , string headerValuePrefix)
        {
            AllowSsl();

            UserGroupClass dto = null;

            // The query carries fromDate, offset and limit after _format=json; only the path and
            // the result type differ from the other list helpers.
            string url = "api/v1/posusergroup/list?_format=json&fromDate=" + lastSyncDate.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture).Trim()
                        + "&offset=" + offset.ToString().Trim()
                        + "&limit=" + limit.ToString().Trim();

            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(mainUrl + url);
            request.Method = "GET";

            HttpWebResponse response;
            StreamReader reader;
            string result;
            try
            {
                // This call is inside the try, so a null headerName or accessToken throws an
                // exception that is not a WebException and propagates to ReceiveUserGroupsList.
                request.Headers.Add(headerName, headerValuePrefix + " " + accessToken.Trim());

                // The success response is read through its stream, which the using around the
                // reader closes.
                response = (HttpWebResponse)request.GetResponse();
                using (reader = new StreamReader(response.GetResponseStream()))
                {
                    result = reader.ReadToEnd();
                    dto = JsonConvert.DeserializeObject<UserGroupClass>(result);
                }

                return dto;
            }
            catch (WebException webEx)
            {
                // webEx.Response is read once and disposed by this using, whichever branch runs.
                using (WebResponse errResponse = webEx.Response)
                {
                    response = (HttpWebResponse)errResponse;
                    if (response != null)
                    {
                        // StatusCode is compared with Unauthorized, the HTTP 401 status.
                        if (response.StatusCode == HttpStatusCode.Unauthorized)
                        {
                            dto = new UserGroupClass();
                            dto.isUnauthorized = true;
                        }
                        else
                        {
                            // For other statuses the body is parsed and the WebException is
                            // logged; the caller logs again if the parsed status is false.
                            using (reader = new StreamReader(response.GetResponseStream()))
                            {
                                result = reader.ReadToEnd();
                                dto = JsonConvert.DeserializeObject<UserGroupClass>(result);
                            }
                            AppLog.Error("TelreVoClass"
                                    , "StartReceiveUserGroupsList"
                                    , webEx.ToString(), "");

                        }
                    }
                }
                // dto is null here either when no response arrived or when the body deserialized
                // to nothing.
                if (dto == null)
                    dto = new UserGroupClass();

                return dto;
            }
        }

        #endregion StartReceiveUserGroupsList
        /* END => USER GROUP SYNC */

        /* BEGIN => USER GROUP PERMISSION SYNC */
        #region Receive User Group Permissions list
        public MethodResponse ReceiveUserGroupPermissionsList(int _limit
                                                    , string _accessToken
                                                    , string _mainUrl
                                                    , string _headerName
                                                    , string _headerValuePrefix
                                                    , bool _isFullSync = false)
        {
            MethodResponse methodResponse = new MethodResponse();
            int offset;
            bool isExceptionAppear = false;
            string errMsg = string.Empty;
            bool isFirstTime = true;

            DateTime lastSyncDate, dateTimeBeforeQryExec = CoreHelper.DefaultDateTime;

            try
            {

                // Pages user-group permissions the same way as the other incremental syncs, with
                // its own DAO and mark.
                UserGroupPermissionDAO daoUserGroupPermission = new UserGroupPermissionDAO();
                #region Fetch rows from PT DB
                offset = 0;
                // When _isFullSync is true, CoreHelper.DefaultDateTime replaces the stored mark as
                // fromDate.
                if (_isFullSync)
                    lastSyncDate = CoreHelper.DefaultDateTime;
                else
                    lastSyncDate = daoUserGroupPermission.GetUserGroupPermissionLastSyncDate();

                while (true)
                {

                    // Each request carries the same lastSyncDate; only offset changes between
                    // passes.
                    UserGroupPermissionClass dto = StartReceiveUserGroupPermissionsList(lastSyncDate, offset, _limit, _accessToken, _mainUrl, _headerName, _headerValuePrefix);
                    if (dto == null)
                    {
                        methodResponse.Status = false;
                        return methodResponse;
                    }
                    else if (dto.isUnauthorized)
                    {
                        // On a 401, the rows saved from earlier pages remain and the mark stays
                        // put.
                        methodResponse.IsUnauthorized = true;
                        return methodResponse;
                    }
                    else
                    {
                        // A false status returns the server's code and message unchanged.
                        if (!dto.status)
                        {
                            AppLog.Error("TelreVoClass"
                                    , "ReceiveUserGroupPermissionsList"
                                    , "Error in getting User groups : " +
                                        "\terror code - " + dto.code + " || error - " + dto.message
                                    , "");

                            methodResponse.Status = false;
                            methodResponse.Code = dto.code;
                            methodResponse.Message = dto.message;
                            return methodResponse;
                        }
                        else
                        {

                            IList<UserGroupPermissionDTO> lstUserGrpPermission = dto.pos_user_group_permission;

                            // get date_time_before_qry_exec only for first request. Skip from next request
                            if (isFirstTime)
                            {
                                // The mark saved at the end of this run comes from this first
                                // reply.
                                dateTimeBeforeQryExec = dto.dateTimeBeforeQryExec;
                                isFirstTime = false;
                            }

                            if (lstUserGrpPermission != null && lstUserGrpPermission.Count > 0)
                            {
                                // The return value of SaveUserGroupPermissions feeds the error
                                // flag that stops paging and decides Status.
                                isExceptionAppear = daoUserGroupPermission.SaveUserGroupPermissions(lstUserGrpPermission);
                                offset += _limit;

                                // For example, 60 rows at limit 25 arrive as 25, 25 and 10, and
                                // the page of 10 ends the loop.
                                if (lstUserGrpPermission.Count < _limit)
                                {
                                    if (!isExceptionAppear)
                                    {
                                        daoUserGroupPermission.UpdateSyncDateTime(dateTimeBeforeQryExec);
                                    }
                                    break;
                                }

                                else
                                {
                                    // A save error on a full page stops here without storing the
                                    // mark.
                                    if (isExceptionAppear)
                                    {
                                        break;
                                    }
                                }

                            }
                            else
                            {
                                // For example, 75 rows at limit 25 give three full pages and then
                                // an empty fourth page, which ends here after the mark is stored.
                                daoUserGroupPermission.UpdateSyncDateTime(dateTimeBeforeQryExec);

                                // The run is reported as empty data only when the server's total
                                // is zero.
                                if (dto.total_count == 0)
                                {
                                    methodResponse.Status = false;
                                    methodResponse.IsEmptyDataFound = true;
                                    return methodResponse;
                                }
                                break;
                            }

                        }
                    }
                }
                #endregion Fetch rows from PT DB
            }
            catch (Exception ex)
            {
                // Any exception that escapes is logged here and turns the result into Status
                // false.
                isExceptionAppear = true;
                AppLog.Error("TelreVoClass"
                    , "ReceiveUserGroupPermissionsList"
                    , ex.ToString(), "");
            }

            if (!isExceptionAppear)
                methodResponse.Status = true;
            else
                methodResponse.Status = false;

            return methodResponse;
        }
        #endregion Receive User Group Permissions list
        #region StartReceiveUserGroupPermissionsList

        /// <summary>
        /// Fetches one page from the user-group-permission list endpoint and maps success, a 401 or
        /// an error body to UserGroupPermissionClass.
        /// </summary>
        private UserGroupPermissionClass StartReceiveUserGroupPermissionsList(DateTime lastSyncDate, int offset, int limit
                                                , string accessToken
                                                , string mainUrl
                                                , string headerName
                                                , string headerValuePrefix)
        {
            AllowSsl();

            UserGroupPermissionClass dto = null;

            // For example, offset 50 and limit 25 add &offset=50&limit=25 after the formatted
            // fromDate.
            string url = "api/v1/posusergrouppermission/list?_format=json&fromDate=" + lastSyncDate.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture).Trim()
                        + "&offset=" + offset.ToString().Trim()
                        + "&limit=" + limit.ToString().Trim();

            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(mainUrl + url);
            request.Method = "GET";

            HttpWebResponse response;
            StreamReader reader;
            string result;
            try
            {
                // Only the token is trimmed before it is joined to the prefix with one space.
                request.Headers.Add(headerName, headerValuePrefix + " " + accessToken.Trim());

                // Blocks until the reply arrives or the request's timeout passes; a timeout
                // surfaces as a WebException with no Response.
                response = (HttpWebResponse)request.GetResponse();
                using (reader = new StreamReader(response.GetResponseStream()))
                {
                    result = reader.ReadToEnd();
                    // A success reply with a non-JSON body throws from DeserializeObject and is
                    // not handled here.
                    dto = JsonConvert.DeserializeObject<UserGroupPermissionClass>(result);
                }

                return dto;
            }
            catch (WebException webEx)
            {
                using (WebResponse errResponse = webEx.Response)
                {
                    response = (HttpWebResponse)errResponse;
                    if (response != null)
                    {
                        // A 401 is mapped to isUnauthorized without reading the body.
                        if (response.StatusCode == HttpStatusCode.Unauthorized)
                        {
                            dto = new UserGroupPermissionClass();
                            dto.isUnauthorized = true;
                        }
                        else
                        {
                            // Any error reply other than 401 is parsed as JSON of the same shape,
                            // and its status, code and message reach the caller.
                            using (reader = new StreamReader(response.GetResponseStream()))
                            {
                                result = reader.ReadToEnd();
                                dto = JsonConvert.DeserializeObject<UserGroupPermissionClass>(result);
                            }
                            AppLog.Error("TelreVoClass"
                                    , "StartReceiveUserGroupPermissionsList"
                                    , webEx.ToString(), "");

                        }
                    }
                }
                // Ensures a non-null return on every WebException path.
                if (dto == null)
                    dto = new UserGroupPermissionClass();

                return dto;
            }
        }

        #endregion StartReceiveUserGroupPermissionsList
        /* END => USER GROUP PERMISSION SYNC */

        /* BEGIN => USER SYNC */
        #region Receive Users list
        public MethodResponse ReceiveUsersList(int _limit
                                                    , string _accessToken
                                                    , string _mainUrl
                                                    , string _headerName
                                                    , string _headerValuePrefix
                                                    , bool _isFullSync = false)
        {
            MethodResponse methodResponse = new MethodResponse();
            int offset;
            bool isExceptionAppear = false;
            string errMsg = string.Empty;
            bool isFirstTime = true;

            DateTime lastSyncDate, dateTimeBeforeQryExec = CoreHelper.DefaultDateTime;

            try
            {

                // User rows are pulled incrementally through UserDAO, which also reads and writes
                // the Users mark.
                UserDAO daoUser = new UserDAO();
                #region Fetch rows from PT DB
                offset = 0;
                // A full sync uses CoreHelper.DefaultDateTime as the request's fromDate instead of
                // the stored user mark.
                if (_isFullSync)
                    lastSyncDate = CoreHelper.DefaultDateTime;
                else
                    lastSyncDate = daoUser.GetUserLastSyncDate();

                // The loop stops on a short page, an empty page, or a full page whose save failed;
                // errors return at once.
                while (true)
                {

                    UserClass dto = StartReceiveUsersList(lastSyncDate, offset, _limit, _accessToken, _mainUrl, _headerName, _headerValuePrefix);
                    // A null dto comes from a successful reply with an empty JSON body; the
                    // response then carries only Status false.
                    if (dto == null)
                    {
                        methodResponse.Status = false;
                        return methodResponse;
                    }
                    else if (dto.isUnauthorized)
                    {
                        // Status is not set on this return; the flag alone signals the 401.
                        methodResponse.IsUnauthorized = true;
                        return methodResponse;
                    }
                    else
                    {
                        // The server-failure path copies the code and message and skips the final
                        // Status logic.
                        if (!dto.status)
                        {
                            AppLog.Error("TelreVoClass"
                                    , "ReceiveUsersList"
                                    , "Error in getting Users : " +
                                        "\terror code - " + dto.code + " || error - " + dto.message
                                    , "");

                            methodResponse.Status = false;
                            methodResponse.Code = dto.code;
                            methodResponse.Message = dto.message;
                            return methodResponse;
                        }
                        else
                        {

                            IList<UserDTO> lstUser = dto.pos_users;

                            // get date_time_before_qry_exec only for first request. Skip from next request
                            if (isFirstTime)
                            {
                                // dateTimeBeforeQryExec from the first page becomes the stored
                                // mark once the run completes without a save error.
                                dateTimeBeforeQryExec = dto.dateTimeBeforeQryExec;
                                isFirstTime = false;
                            }

                            if (lstUser != null && lstUser.Count > 0)
                            {
                                // SaveUsers returning true marks the page as failed.
                                isExceptionAppear = daoUser.SaveUsers(lstUser);
                                offset += _limit;

                                // For example, with limit 100 and exactly 100 changed users, the
                                // first page is full, so a second request comes back empty and the
                                // run ends in the empty-page branch.
                                if (lstUser.Count < _limit)
                                {
                                    if (!isExceptionAppear)
                                    {
                                        // The mark moves only after the last page saved without
                                        // error.
                                        daoUser.UpdateSyncDateTime(dateTimeBeforeQryExec);
                                    }
                                    break;
                                }

                                else
                                {
                                    // Stopping on a failed full page leaves the user mark
                                    // unchanged and Status false.
                                    if (isExceptionAppear)
                                    {
                                        break;
                                    }
                                }

                            }
                            else
                            {
                                // The mark is stored even though this pass saved nothing, because
                                // every earlier page must have saved cleanly to reach here.
                                daoUser.UpdateSyncDateTime(dateTimeBeforeQryExec);

                                // With a total_count of 0, the run is reported as empty data
                                // rather than success.
                                if (dto.total_count == 0)
                                {
                                    methodResponse.Status = false;
                                    methodResponse.IsEmptyDataFound = true;
                                    return methodResponse;
                                }
                                break;
                            }

                        }
                    }
                }
                #endregion Fetch rows from PT DB
            }
            catch (Exception ex)
            {
                // Exceptions, including JSON errors thrown from the helper, end with Status false
                // after logging.
                isExceptionAppear = true;
                AppLog.Error("TelreVoClass"
                    , "ReceiveUsersList"
                    , ex.ToString(), "");
            }

            if (!isExceptionAppear)
                methodResponse.Status = true;
            else
                methodResponse.Status = false;

            return methodResponse;
        }
        #endregion Receive Users list
        #region StartReceiveUsersList

        /// <summary>
        /// Requests one page of users changed since lastSyncDate and returns the parsed UserClass,
        /// or an object describing the failure.
        /// </summary>
        private UserClass StartReceiveUsersList(DateTime lastSyncDate, int offset, int limit
                                                , string accessToken
                                                , string mainUrl
                                                , string headerName
                                                , string headerValuePrefix)
        {
            AllowSsl();

            UserClass dto = null;

            // fromDate is written in invariant culture, so its digits and separators do not depend
            // on the machine's locale.
            string url = "api/v1/posuser/list?_format=json&fromDate=" + lastSyncDate.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture).Trim()
                        + "&offset=" + offset.ToString().Trim()
                        + "&limit=" + limit.ToString().Trim();

            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(mainUrl + url);
            request.Method = "GET";

            HttpWebResponse response;
            StreamReader reader;
            string result;
            try
            {
                // A null or empty headerName makes Headers.Add throw; that is not a WebException,
                // so it reaches the caller's catch.
                request.Headers.Add(headerName, headerValuePrefix + " " + accessToken.Trim());

                // Success statuses continue below; error statuses raise a WebException with the
                // reply attached.
                response = (HttpWebResponse)request.GetResponse();
                using (reader = new StreamReader(response.GetResponseStream()))
                {
                    result = reader.ReadToEnd();
                    dto = JsonConvert.DeserializeObject<UserClass>(result);
                }

                return dto;
            }
            catch (WebException webEx)
            {
                using (WebResponse errResponse = webEx.Response)
                {
                    // The response is null when the failure produced no HTTP reply, such as on a
                    // DNS or connection error.
                    response = (HttpWebResponse)errResponse;
                    if (response != null)
                    {
                        // A 401 skips body parsing.
                        if (response.StatusCode == HttpStatusCode.Unauthorized)
                        {
                            dto = new UserClass();
                            dto.isUnauthorized = true;
                        }
                        else
                        {
                            // The error body is parsed before logging, so the caller can report
                            // the server's own code and message.
                            using (reader = new StreamReader(response.GetResponseStream()))
                            {
                                result = reader.ReadToEnd();
                                dto = JsonConvert.DeserializeObject<UserClass>(result);
                            }
                            AppLog.Error("TelreVoClass"
                                    , "StartReceiveUsersList"
                                    , webEx.ToString(), "");

                        }
                    }
                }
                // Returns an empty UserClass so that network failures do not send the caller into
                // its null branch.
                if (dto == null)
                    dto = new UserClass();

                return dto;
            }
        }

        #endregion StartReceiveUsersList
        /* END => USER SYNC */

        /* BEGIN => CATEGORIES SYNC */
        #region Receive Categories list
        public MethodResponse ReceiveCategoriesList(int _limit
                                                    , string _accessToken
                                                    , string _mainUrl
                                                    , string _headerName
                                                    , string _headerValuePrefix
                                                    , bool _isFullSync = false)
        {
            MethodResponse methodResponse = new MethodResponse();
            int offset;
            bool isExceptionAppear = false;
            string errMsg = string.Empty;
            bool isFirstTime = true;

            DateTime lastSyncDate, dateTimeBeforeQryExec = CoreHelper.DefaultDateTime;

            try
            {

                // Categories follow the same incremental page loop, with results stored through
                // CategoryDAO.
                CategoryDAO daoCategory = new CategoryDAO();
                #region Fetch rows from PT DB
                offset = 0;
                // When _isFullSync is false the stored category mark is read; when true,
                // CoreHelper.DefaultDateTime is sent.
                if (_isFullSync)
                    lastSyncDate = CoreHelper.DefaultDateTime;
                else
                    lastSyncDate = daoCategory.GetCategoryLastSyncDate();

                // There is no page cap: the loop runs until a short or empty page, a failed save
                // or an unusable reply, and _limit must be above zero for offset to advance.
                while (true)
                {

                    // A new HTTP request is made for each page, while the category DAO context
                    // spans all of them.
                    CategoryClass dto = StartReceiveCategoriesList(lastSyncDate, offset, _limit, _accessToken, _mainUrl, _headerName, _headerValuePrefix);
                    if (dto == null)
                    {
                        methodResponse.Status = false;
                        return methodResponse;
                    }
                    else if (dto.isUnauthorized)
                    {
                        // Returned on a 401, with earlier saved pages kept and the category mark
                        // unchanged.
                        methodResponse.IsUnauthorized = true;
                        return methodResponse;
                    }
                    else
                    {
                        // A false status is logged with the server's code and message, which are
                        // then returned to the caller.
                        if (!dto.status)
                        {
                            AppLog.Error("TelreVoClass"
                                    , "ReceiveCategoriesList"
                                    , "Error in getting Categories : " +
                                        "\terror code - " + dto.code + " || error - " + dto.message
                                    , "");

                            methodResponse.Status = false;
                            methodResponse.Code = dto.code;
                            methodResponse.Message = dto.message;
                            return methodResponse;
                        }
                        else
                        {

                            IList<CategoryDTO> lstCategory = dto.categories;

                            // get date_time_before_qry_exec only for first request. Skip from next request
                            if (isFirstTime)
                            {
                                // Only the first page's value is kept; UpdateSyncDateTime stores
                                // it later.
                                dateTimeBeforeQryExec = dto.dateTimeBeforeQryExec;
                                isFirstTime = false;
                            }

                            if (lstCategory != null && lstCategory.Count > 0)
                            {
                                // A true return from SaveCategories always stops paging: on a
                                // short page it skips the mark update, and on a full page it
                                // breaks at once.
                                isExceptionAppear = daoCategory.SaveCategories(lstCategory);
                                // For example, after pages at offsets 0 and 100 with limit 100,
                                // the next request asks for offset 200.
                                offset += _limit;

                                if (lstCategory.Count < _limit)
                                {
                                    if (!isExceptionAppear)
                                    {
                                        daoCategory.UpdateSyncDateTime(dateTimeBeforeQryExec);
                                    }
                                    break;
                                }

                                else
                                {
                                    if (isExceptionAppear)
                                    {
                                        break;
                                    }
                                }

                            }
                            else
                            {
                                // On an empty page the mark is stored first, then total_count
                                // decides between empty data and a normal finish.
                                daoCategory.UpdateSyncDateTime(dateTimeBeforeQryExec);

                                if (dto.total_count == 0)
                                {
                                    methodResponse.Status = false;
                                    methodResponse.IsEmptyDataFound = true;
                                    return methodResponse;
                                }
                                // An empty page with total_count above zero means paging reached
                                // the end, and Status is true.
                                break;
                            }

                        }
                    }
                }
                #endregion Fetch rows from PT DB
            }
            catch (Exception ex)
            {
                // Any exception sets the flag, and Status false follows below.
                isExceptionAppear = true;
                AppLog.Error("TelreVoClass"
                    , "ReceiveCategoriesList"
                    , ex.ToString(), "");
            }

            // Reached only after a break or an exception; Status mirrors the error flag.
            if (!isExceptionAppear)
                methodResponse.Status = true;
            else
                methodResponse.Status = false;

            return methodResponse;
        }
        #endregion Receive Categories list
        #region StartReceiveCategoriesList

        /// <summary>
        /// Builds the category list URL from fromDate, offset and limit, sends it with the header,
        /// and maps the reply or error to CategoryClass.
        /// </summary>
        private CategoryClass StartReceiveCategoriesList(DateTime lastSyncDate, int offset, int limit
                                                , string accessToken
                                                , string mainUrl
                                                , string headerName
                                                , string headerValuePrefix)
        {
            AllowSsl();

            CategoryClass dto = null;

            // On a full sync, CoreHelper.DefaultDateTime is formatted the same way a stored mark
            // would be.
            string url = "api/v1/category/list?_format=json&fromDate=" + lastSyncDate.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture).Trim()
                        + "&offset=" + offset.ToString().Trim()
                        + "&limit=" + limit.ToString().Trim();

            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(mainUrl + url);
            request.Method = "GET";

            HttpWebResponse response;
            StreamReader reader;
            string result;
            try
            {
                // The header value is headerValuePrefix, a space, then the trimmed token.
                request.Headers.Add(headerName, headerValuePrefix + " " + accessToken.Trim());

                response = (HttpWebResponse)request.GetResponse();
                using (reader = new StreamReader(response.GetResponseStream()))
                {
                    result = reader.ReadToEnd();
                    // DeserializeObject returns null for an empty body or the JSON literal null.
                    dto = JsonConvert.DeserializeObject<CategoryClass>(result);
                }

                return dto;
            }
            catch (WebException webEx)
            {
                // Both the 401 branch and the error-body branch run inside this using, so the
                // response is closed afterwards.
                using (WebResponse errResponse = webEx.Response)
                {
                    response = (HttpWebResponse)errResponse;
                    if (response != null)
                    {
                        if (response.StatusCode == HttpStatusCode.Unauthorized)
                        {
                            dto = new CategoryClass();
                            dto.isUnauthorized = true;
                        }
                        else
                        {
                            // For example, a 500 reply with a JSON body yields its status, code
                            // and message, while a non-JSON body throws instead.
                            using (reader = new StreamReader(response.GetResponseStream()))
                            {
                                result = reader.ReadToEnd();
                                dto = JsonConvert.DeserializeObject<CategoryClass>(result);
                            }
                            // Logged here, and logged again by ReceiveCategoriesList when the
                            // parsed status is false.
                            AppLog.Error("TelreVoClass"
                                    , "StartReceiveCategoriesList"
                                    , webEx.ToString(), "");

                        }
                    }
                }
                // When no HTTP reply arrives at all, an empty CategoryClass is returned.
                if (dto == null)
                    dto = new CategoryClass();

                return dto;
            }
        }

        #endregion StartReceiveCategoriesList
        /* END => CATEGORIES SYNC */

        /* BEGIN => VARIANT GROUP SYNC */
        #region Receive Variant Groups list
        public MethodResponse ReceiveVariantGroupsList(int _limit
                                                    , string _accessToken
                                                    , string _mainUrl
                                                    , string _headerName
                                                    , string _headerValuePrefix
                                                    , bool _isFullSync = false)
        {
            MethodResponse methodResponse = new MethodResponse();
            int offset;
            bool isExceptionAppear = false;
            string errMsg = string.Empty;
            bool isFirstTime = true;

            DateTime lastSyncDate, dateTimeBeforeQryExec = CoreHelper.DefaultDateTime;

            try
            {

                // Variant groups use the same incremental paging, through VariantGroupDAO and
                // their own mark.
                VariantGroupDAO daoVariantGroup = new VariantGroupDAO();
                #region Fetch rows from PT DB
                offset = 0;
                // A full sync bypasses the stored variant-group mark.
                if (_isFullSync)
                    lastSyncDate = CoreHelper.DefaultDateTime;
                else
                    lastSyncDate = daoVariantGroup.GetVariantGroupLastSyncDate();

                while (true)
                {

                    // Each pass requests the next page of variant groups changed since
                    // lastSyncDate.
                    VariantGroupClass dto = StartReceiveVariantGroupsList(lastSyncDate, offset, _limit, _accessToken, _mainUrl, _headerName, _headerValuePrefix);
                    // A null reply stops the run with Status false, and nothing is logged.
                    if (dto == null)
                    {
                        methodResponse.Status = false;
                        return methodResponse;
                    }
                    else if (dto.isUnauthorized)
                    {
                        // On a 401, IsUnauthorized is returned and the mark is left untouched.
                        methodResponse.IsUnauthorized = true;
                        return methodResponse;
                    }
                    else
                    {
                        // A false status is logged, and its code and message are returned.
                        if (!dto.status)
                        {
                            AppLog.Error("TelreVoClass"
                                    , "ReceiveVariantGroupsList"
                                    , "Error in getting Variant groups : " +
                                        "\terror code - " + dto.code + " || error - " + dto.message
                                    , "");

                            methodResponse.Status = false;
                            methodResponse.Code = dto.code;
                            methodResponse.Message = dto.message;
                            return methodResponse;
                        }
                        else
                        {

                            IList<VariantGroupDTO> lstVariantGroup = dto.variant_groups;

                            // get date_time_before_qry_exec only for first request. Skip from next request
                            if (isFirstTime)
                            {
                                // The mark is fixed by the first reply.
                                dateTimeBeforeQryExec = dto.dateTimeBeforeQryExec;
                                isFirstTime = false;
                            }

                            if (lstVariantGroup != null && lstVariantGroup.Count > 0)
                            {
                                // The error flag from SaveVariantGroups decides whether paging
                                // continues.
                                isExceptionAppear = daoVariantGroup.SaveVariantGroups(lstVariantGroup);
                                offset += _limit;

                                // For example, 130 groups at limit 50 end on the third page, which
                                // holds 30.
                                if (lstVariantGroup.Count < _limit)
                                {
                                    if (!isExceptionAppear)
                                    {
                                        daoVariantGroup.UpdateSyncDateTime(dateTimeBeforeQryExec);
                                    }
                                    break;
                                }

                                else
                                {
                                    // A failed full page stops paging; Status ends false and the
                                    // mark stays.
                                    if (isExceptionAppear)
                                    {
                                        break;
                                    }
                                }

                            }
                            else
                            {
                                // On an empty page the mark is stored, then total_count is
                                // checked.
                                daoVariantGroup.UpdateSyncDateTime(dateTimeBeforeQryExec);

                                // A zero total gives IsEmptyDataFound with Status false.
                                if (dto.total_count == 0)
                                {
                                    methodResponse.Status = false;
                                    methodResponse.IsEmptyDataFound = true;
                                    return methodResponse;
                                }
                                break;
                            }

                        }
                    }
                }
                #endregion Fetch rows from PT DB
            }
            catch (Exception ex)
            {
                // Exceptions are logged and give Status false.
                isExceptionAppear = true;
                AppLog.Error("TelreVoClass"
                    , "ReceiveVariantGroupsList"
                    , ex.ToString(), "");
            }

            // Status is true only if no save error and no exception occurred.
            if (!isExceptionAppear)
                methodResponse.Status = true;
            else
                methodResponse.Status = false;

            return methodResponse;
        }
        #endregion Receive Variant Groups list
    }
}
