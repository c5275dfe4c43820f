/*
 * Synchronizes a point-of-sale client with a remote HTTP API. It pushes POS settings and cash
 * settlements, looks up product stock, gift cards, credit notes, orders and customers, and pulls
 * POS modules page by page. Each operation is a pair of methods. A public wrapper gets data from a
 * DAO, calls its Start counterpart, logs failures, and either maps the outcome onto a
 * MethodResponse or hands back the result object. The Start method builds one HttpWebRequest with
 * a caller-supplied header and parses the JSON reply. Every Start method turns an HTTP 401 into an
 * object flagged isUnauthorized and parses the error body for other statuses, so callers read
 * status, code and message the same way after success and failure.
 */
namespace TelreVo
{
    using Common;
    using DAO;
    using DTO;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Converters;
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Net;
    using System.Text;

    public partial class TelreVoClass
    {
        #region PosSettings
        /// <summary>
        /// Pushes the settings record for one POS and reports the outcome. The DAO is given the POS
        /// id with _maxAttempt and _attemptDurationInHours to pick the record, and a null result
        /// means nothing is due, which counts as success. Any reply other than a 401 is passed to
        /// UpdatePosSettingsSyncStatus before Status is decided, so the DAO receives the server's
        /// status, code and message whether the push succeeded or not.
        /// </summary>
        public MethodResponse SendPosSettings(int _posId, int _maxAttempt, int _attemptDurationInHours, string _accessToken, string _mainUrl, string _headerName, string _headerValuePrefix, Boolean _isFullSync = false)
        {
            MethodResponse _response = new MethodResponse();
            ApiResponse _syncAPIResponse = null;
            try
            {
                PosSettingsDAO _posSettingsDAO = new PosSettingsDAO();
                PosSettingsDTO posSettings = _posSettingsDAO.GetPosSettingsByPosId(_posId, _maxAttempt, _attemptDurationInHours);
                if (posSettings != null)
                {
                    _syncAPIResponse = StartSendPosSettings(posSettings, _posId, _accessToken, _mainUrl, _headerName, _headerValuePrefix);
                    // A null reply can only come from a successful response whose body
                    // deserializes to nothing, such as an empty body; the error path of
                    // StartSendPosSettings always substitutes an empty ApiResponse.
                    if (_syncAPIResponse == null)
                    {
                        _response.Status = false;
                    }
                    else if (_syncAPIResponse.isUnauthorized)
                    {
                        // A 401 sets only IsUnauthorized and skips the sync-status update, leaving
                        // the token problem to the caller.
                        _response.IsUnauthorized = true;
                    }
                    else
                    {
                        if (_syncAPIResponse != null)
                        {
                            // The update is also given _maxAttempt. Status is taken from the
                            // server reply only when the update reports true; otherwise none of
                            // the response fields are set here.
                            if (_posSettingsDAO.UpdatePosSettingsSyncStatus(_syncAPIResponse, _posId, _maxAttempt))
                            {

                                if (_syncAPIResponse.status)
                                {
                                    _response.Status = true;
                                }
                                else
                                {
                                    // The server rejected the settings: its code and message are
                                    // logged and copied onto the response so the caller sees them.
                                    AppLog.Error("TelreVoClass", "SendPosSettings", "Error in send pos settings : " + "\terror code - " + _syncAPIResponse.code + " || error - " + _syncAPIResponse.message, "");

                                    _response.Status = false;
                                    _response.Code = _syncAPIResponse.code;
                                    _response.Message = _syncAPIResponse.message;
                                }
                            }
                        }
                    }
                }
                else
                {
                    _response.Status = true;
                }
                return _response;
            }
            catch (Exception Ex)
            {
                // Connection errors raised while opening the request stream, bad URLs and JSON
                // that cannot be parsed all end up here. The result is Status false, with no code
                // or message set.
                AppLog.Error("TelreVoClass", "SendPosSettings", Ex.ToString(), "");
                _response.Status = false;
                return _response;
            }
        }

        /// <summary>
        /// Sends one POST with the settings wrapped in PosSettingsClass.posSettingsData and returns
        /// the parsed ApiResponse. Only WebException from GetResponse is handled. A failure while
        /// creating the request, opening or writing the stream, or parsing JSON propagates to the
        /// caller.
        /// </summary>
        public ApiResponse StartSendPosSettings(PosSettingsDTO posSettingsForSync, int posId, string accessToken, string mainUrl, string headerName, string headerValuePrefix)
        {
            AllowSsl();
            ApiResponse _responseSettings = null;
            // The endpoint is appended to mainUrl by plain concatenation, so mainUrl must already
            // end with the path separator.
            string _endpointSettings = "api/v2/possettings/sync";
            HttpWebRequest _requestSettings = (HttpWebRequest)WebRequest.Create(mainUrl + _endpointSettings);
            _requestSettings.Method = "POST";
            PosSettingsClass _obj = new PosSettingsClass();
            _obj.posSettingsData = posSettingsForSync;
            // Dates are written as yyyy-MM-dd HH:mm:ss with the invariant culture, so the text is
            // the same on every machine. Fractional seconds and any time-zone offset are left out.
            var _dataSettings = JsonConvert.SerializeObject(_obj, Formatting.None, new IsoDateTimeConverter { DateTimeFormat = "yyyy-MM-dd HH:mm:ss", Culture = CultureInfo.InvariantCulture });
            var _bytesSettings = Encoding.UTF8.GetBytes(_dataSettings);
            _requestSettings.ContentType = "application/json";
            // ContentLength must be the UTF-8 byte count, not the string length. A value
            // containing é counts as one character but two bytes.
            _requestSettings.ContentLength = _bytesSettings.Length;
            // The header value is the prefix, one space and the trimmed token: with prefix
            // "Bearer" and token " abc " the header carries "Bearer abc". A null token throws
            // here.
            _requestSettings.Headers.Add(headerName, headerValuePrefix + " " + accessToken.Trim());
            // Opening and writing the request stream happen before the try. A connection failure
            // here escapes as an exception instead of becoming an ApiResponse.
            var _requestStreamSettings = _requestSettings.GetRequestStream();
            _requestStreamSettings.Write(_bytesSettings, 0, _bytesSettings.Length);
            try
            {
                // HttpWebRequest throws WebException for error status codes, so only successful
                // replies reach the parsing below.
                var response = (HttpWebResponse)_requestSettings.GetResponse();

                using (var streamReader = new StreamReader(response.GetResponseStream()))
                {
                    var result = streamReader.ReadToEnd();
                    _responseSettings = JsonConvert.DeserializeObject<ApiResponse>(result);
                }
                return _responseSettings;
            }
            catch (WebException EX)
            {
                // EX.Response is null when no HTTP reply arrived, for example on a timeout or a
                // name-resolution failure. The code then falls through to an empty ApiResponse.
                var response = EX.Response;
                try
                {
                    var respEX = (HttpWebResponse)response;
                    if (respEX != null)
                    {
                        // A 401 is reported by the flag alone, without reading the body, so
                        // callers can tell a token problem from a rejected payload.
                        if (respEX.StatusCode == HttpStatusCode.Unauthorized)
                        {
                            _responseSettings = new ApiResponse();
                            _responseSettings.isUnauthorized = true;
                        }
                        else
                        {
                            // For any other error status, the sent payload is logged and then the
                            // server's error body is parsed into the same ApiResponse shape the
                            // success path uses.
                            AppLog.Info("Send POS Settings Data: " + _dataSettings);
                            using (var streamReader = new StreamReader(respEX.GetResponseStream()))
                            {
                                var result = streamReader.ReadToEnd();
                                _responseSettings = JsonConvert.DeserializeObject<ApiResponse>(result);
                            }
                        }
                    }
                }
                finally
                {
                    // The error response is disposed in every case, including when reading or
                    // parsing its body throws.
                    if (response != null)
                    {
                        response.Dispose();
                    }
                }

                // Whether there was no reply object or the body parsed to null, a non-null
                // ApiResponse is still returned.
                if (_responseSettings == null)
                {
                    _responseSettings = new ApiResponse();
                }

                // The exception is logged only for real failures: not for a 401, and not when the
                // parsed error body itself reports success.
                if (_responseSettings.status == false && _responseSettings.isUnauthorized == false)
                {
                    AppLog.Error("TelreVoClass", "StartSendPosSettings", EX.ToString(), "");
                }
                return _responseSettings;

            }
            
        }
        #endregion

        #region ProductStock
        /// <summary>
        /// Looks up the stock of one product. It returns null when StartReceiveProductStockInfo
        /// throws anything other than WebException, or when a successful body parses to nothing.
        /// Otherwise it returns the server's object: isUnauthorized is set on a 401, and the code
        /// and message are logged when status is false.
        /// </summary>
        public ProductStockClass ReceiveProductStockInfo(int _productID, string _accessToken, string _mainUrl, string _headerName, string _headerValuePrefix)
        {
            ProductStockClass _responseData = null;
            try
            {
                _responseData = StartReceiveProductStockInfo(_productID, _accessToken, _mainUrl, _headerName, _headerValuePrefix);
                if (_responseData == null)
                {
                    return _responseData;
                }
                if (_responseData.isUnauthorized)
                {
                    return _responseData;
                }
                // A false status is only logged. The object is returned unchanged, and the caller
                // reads status, code and message itself.
                if (!_responseData.status)
                {
                    AppLog.Error("TelreVoClass", "ReceiveProductStockInfo", "Error in getting product stock : " + "\terror code - " + _responseData.code + " || error - " + _responseData.message, "");
                }
            }
            catch (Exception Ex)
            {
                // An exception such as a malformed URL or an unparsable body leaves _responseData
                // null, and that null is what the caller receives.
                AppLog.Error("TelreVoClass", "ReceiveProductStockInfo", Ex.ToString(), "");
            }
            return _responseData;
        }

        /// <summary>
        /// Issues one GET for a product's stock and parses the reply into ProductStockClass. Unlike
        /// the POST senders, it sends no body and logs no request data. It logs the exception on
        /// every non-401 error reply, whatever the parsed body says.
        /// </summary>
        public ProductStockClass StartReceiveProductStockInfo(int productId, string _accessToken, string mainUrl, string headerName, string headerValuePrefix)
        {
            AllowSsl();
            ProductStockClass _responseData = null;
            // The id goes into the query string after _format=json; every lookup in this file
            // sends that same format parameter.
            string _endpoint = "api/v1/productstock/info?_format=json&productId=" + productId.ToString().Trim();
            HttpWebRequest _request = (HttpWebRequest)WebRequest.Create(mainUrl + _endpoint);
            _request.Method = "GET";
            HttpWebResponse response;
            try
            {
                _request.Headers.Add(headerName, headerValuePrefix + " " + _accessToken.Trim());
                response = (HttpWebResponse)_request.GetResponse();

                using (var streamReader = new StreamReader(response.GetResponseStream()))
                {
                    var result = streamReader.ReadToEnd();
                    _responseData = JsonConvert.DeserializeObject<ProductStockClass>(result);
                }
                return _responseData;
            }
            catch (WebException EX)
            {
                // With no reply at all, nothing is logged here and an empty ProductStockClass is
                // returned. ReceiveProductStockInfo then logs it if its status reads false.
                var webResponse = EX.Response;
                try
                {
                    response = (HttpWebResponse)webResponse;
                    if (response != null)
                    {
                        if (response.StatusCode == HttpStatusCode.Unauthorized)
                        {
                            _responseData = new ProductStockClass();
                            _responseData.isUnauthorized = true;
                        }
                        else
                        {
                            using (var streamReader = new StreamReader(response.GetResponseStream()))
                            {
                                var result = streamReader.ReadToEnd();
                                _responseData = JsonConvert.DeserializeObject<ProductStockClass>(result);
                            }
                            // The exception is logged only after the body is parsed. A body that
                            // fails to parse throws before reaching this line and surfaces in
                            // ReceiveProductStockInfo's catch instead.
                            AppLog.Error("TelreVoClass", "StartReceiveProductStockInfo", EX.ToString(), "");
                        }
                    }
                }
                finally
                {
                    // Disposing in finally releases the error response even when reading its body
                    // throws.
                    if (webResponse != null)
                    {
                        webResponse.Dispose();
                    }
                }
                // The empty object keeps this method from returning null on the error path; null
                // comes only from a successful body that parses to nothing.
                if (_responseData == null)
                {
                    _responseData = new ProductStockClass();
                }
                return _responseData;
            }
            
        }
        #endregion

        #region Cash Settlement
        /// <summary>
        /// Pushes up to _limit cash settlements for one POS in a single request. The DAO is given
        /// the POS id, limit, _maxAttempt and _attemptDurationInHours to pick the batch. An empty
        /// batch gives Status false with IsEmptyDataFound. A null list returns the response exactly
        /// as constructed.
        /// </summary>
        public MethodResponse SendCashSettlement(int _posId, int _limit, int _maxAttempt, int _attemptDurationInHours, string _accessToken, string _mainUrl, string _headerName, string _headerValuePrefix, Boolean _isFullSync = false)
        {
            MethodResponse _response = new MethodResponse();
            CashSettlementReponse _syncAPIResponse = null;
            try
            {
                CashSettlementDAO _cashSettlementDAO = new CashSettlementDAO();
                CashSettlementListClass cashSettlementList = _cashSettlementDAO.GetCashSettlementByPosId(_posId, _limit, _maxAttempt, _attemptDurationInHours);
                if (cashSettlementList != null)
                {
                    // cashSettlementData must not be null. A null list throws here and is reported
                    // through the catch as Status false.
                    if (cashSettlementList.cashSettlementData.Count > 0)
                    {
                        _syncAPIResponse = StartSendCashSettlement(cashSettlementList, _accessToken, _mainUrl, _headerName, _headerValuePrefix);
                        // As with POS settings, null means a successful body parsed to nothing;
                        // the error path of StartSendCashSettlement never returns null.
                        if (_syncAPIResponse == null)
                        {
                            _response.Status = false;
                        }
                        else if (_syncAPIResponse.isUnauthorized)
                        {
                            // A 401 skips every per-settlement update and only flags the response.
                            _response.IsUnauthorized = true;
                        }
                        else
                        {
                            if (_syncAPIResponse != null)
                            {
                                // The same server reply is recorded against every settlement in
                                // the batch. ToList forces each update to run before All checks
                                // the results; without it, All would stop at the first false and
                                // the remaining settlements would not be updated. If any update
                                // reports false, Status is not set here.
                                if (cashSettlementList.cashSettlementData.Select(c => _cashSettlementDAO.UpdateCashSettlementSyncStatus(_syncAPIResponse, c.cashSettlementId, _maxAttempt)).ToList().All(isUpdated => isUpdated))
                                {

                                    if (_syncAPIResponse.status)
                                    {
                                        _response.Status = true;
                                    }
                                    else
                                    {
                                        // The server rejected the batch: its code and message are
                                        // logged and copied onto the response.
                                        AppLog.Error("TelreVoClass", "SendCashSettlement", "Error in send cash settlement : " + "\terror code - " + _syncAPIResponse.code + " || error - " + _syncAPIResponse.message, "");

                                        _response.Status = false;
                                        _response.Code = _syncAPIResponse.code;
                                        _response.Message = _syncAPIResponse.message;
                                    }
                                }
                            }
                        }
                    }
                    else if (cashSettlementList.cashSettlementData.Count == 0)
                    {
                        // The DAO returned an empty batch. Status false comes with
                        // IsEmptyDataFound, which marks it as an empty batch rather than a
                        // rejected send.
                        _response.Status = false;
                        _response.IsEmptyDataFound = true;
                    }
                }
                return _response;
            }
            catch (Exception Ex)
            {
                // Failures thrown by the DAO, while opening the request stream or while parsing
                // JSON all end as Status false with no code or message set.
                AppLog.Error("TelreVoClass", "SendCashSettlement", Ex.ToString(), "");
                _response.Status = false;
                return _response;
            }
        }

        /// <summary>
        /// Posts the whole CashSettlementListClass as the body, without the wrapper object the POS
        /// settings sender uses, and returns the parsed CashSettlementReponse. Error handling
        /// matches StartSendPosSettings: a 401 becomes isUnauthorized, other error statuses log the
        /// payload and parse the body, and an absent or null reply becomes an empty object.
        /// </summary>
        public CashSettlementReponse StartSendCashSettlement(CashSettlementListClass cashSettlementForSync, string accessToken, string mainUrl, string headerName, string headerValuePrefix)
        {
            AllowSsl();
            CashSettlementReponse _responseCashSettlement = null;
            string _endpointCashSettlement = "api/v2/cashsettlement/sync";
            HttpWebRequest _requestCashSettlement = (HttpWebRequest)WebRequest.Create(mainUrl + _endpointCashSettlement);
            _requestCashSettlement.Method = "POST";
            // Uses the same date format as the POS settings payload: yyyy-MM-dd HH:mm:ss,
            // invariant culture, no fractions or offset.
            var _dataCashSettlement = JsonConvert.SerializeObject(cashSettlementForSync, Formatting.None, new IsoDateTimeConverter { DateTimeFormat = "yyyy-MM-dd HH:mm:ss", Culture = CultureInfo.InvariantCulture });
            // ContentLength below is taken from this byte array, so the length and the bytes
            // written always come from the same trimmed text.
            var _bytesCashSettlement = Encoding.UTF8.GetBytes(_dataCashSettlement.Trim());
            _requestCashSettlement.ContentType = "application/json";
            _requestCashSettlement.ContentLength = _bytesCashSettlement.Length;
            _requestCashSettlement.Headers.Add(headerName, headerValuePrefix + " " + accessToken.Trim());
            // Stream errors here are outside the try and reach SendCashSettlement's catch.
            var _requestStreamCashSettlement = _requestCashSettlement.GetRequestStream();
            _requestStreamCashSettlement.Write(_bytesCashSettlement, 0, _bytesCashSettlement.Length);
            try
            {
                var response = (HttpWebResponse)_requestCashSettlement.GetResponse();

                using (var streamReader = new StreamReader(response.GetResponseStream()))
                {
                    var result = streamReader.ReadToEnd();
                    _responseCashSettlement = JsonConvert.DeserializeObject<CashSettlementReponse>(result);
                }
                return _responseCashSettlement;
            }
            catch (WebException EX)
            {
                // A null EX.Response means no HTTP reply arrived. The code skips to the
                // empty-object fallback and then logs the exception.
                var response = EX.Response;
                try
                {

                    var respEX = (HttpWebResponse)response;
                    if (respEX != null)
                    {
                        if (respEX.StatusCode == HttpStatusCode.Unauthorized)
                        {
                            _responseCashSettlement = new CashSettlementReponse();
                            _responseCashSettlement.isUnauthorized = true;
                        }
                        else
                        {

                            // On a non-401 error, the full settlement batch is logged at Info
                            // level alongside the error body parsed below.
                            AppLog.Info("Send Cash Settlement Data: " + _dataCashSettlement);

                            using (var streamReader = new StreamReader(respEX.GetResponseStream()))
                            {
                                var result = streamReader.ReadToEnd();
                                _responseCashSettlement = JsonConvert.DeserializeObject<CashSettlementReponse>(result);
                            }
                        }
                    }
                }
                finally
                {
                    if (response != null)
                    {
                        response.Dispose();
                    }
                }

                if (_responseCashSettlement == null)
                {
                    _responseCashSettlement = new CashSettlementReponse();
                }
                // As in the POS settings path, the exception is logged only when the reply, parsed
                // or empty, is neither a success nor a 401.
                if (_responseCashSettlement.status == false && _responseCashSettlement.isUnauthorized == false)
                {
                    AppLog.Error("TelreVoClass", "StartSendCashSettlement", EX.ToString(), "");
                }
                return _responseCashSettlement;
            }
        }
        #endregion

        #region GiftCard
        /// <summary>
        /// Looks up one gift card by number and returns the server's GiftCardClass. It returns null
        /// only if StartReceiveGiftCardInfo throws a non-WebException or a successful body parses
        /// to nothing. A false status is logged with the server's code and message and otherwise
        /// passed through.
        /// </summary>
        public GiftCardClass ReceiveGiftCardInfo(string _giftCardNumber, string _accessToken, string _mainUrl, string _headerName, string _headerValuePrefix)
        {
            GiftCardClass _responseData = null;
            try
            {
                _responseData = StartReceiveGiftCardInfo(_giftCardNumber, _accessToken, _mainUrl, _headerName, _headerValuePrefix);
                if (_responseData == null)
                {
                    return _responseData;
                }
                if (_responseData.isUnauthorized)
                {
                    return _responseData;
                }
                if (!_responseData.status)
                {
                    AppLog.Error("TelreVoClass", "ReceiveGiftCardInfo", "Error in getting gift card info : " + "\terror code - " + _responseData.code + " || error - " + _responseData.message, "");
                }
            }
            catch (Exception Ex)
            {
                AppLog.Error("TelreVoClass", "ReceiveGiftCardInfo", Ex.ToString(), "");
            }
            return _responseData;
        }

        /// <summary>
        /// Follows the same GET pattern as StartReceiveProductStockInfo, for a gift card number. A
        /// null number throws on Trim before any request is sent, and ReceiveGiftCardInfo turns
        /// that into a null result.
        /// </summary>
        public GiftCardClass StartReceiveGiftCardInfo(string giftCardNumber, string accessToken, string mainUrl, string headerName, string headerValuePrefix)
        {
            AllowSsl();
            GiftCardClass _responseData = null;
            // The trimmed number is appended to the query string as it is, with no further
            // encoding in this method.
            string _endpoint = "api/v1/giftcard/info?_format=json&giftCardNumber=" + giftCardNumber.Trim();
            HttpWebRequest _request = (HttpWebRequest)WebRequest.Create(mainUrl + _endpoint);
            _request.Method = "GET";
            HttpWebResponse response;
            try
            {
                _request.Headers.Add(headerName, headerValuePrefix + " " + accessToken.Trim());
                response = (HttpWebResponse)_request.GetResponse();

                using (var streamReader = new StreamReader(response.GetResponseStream()))
                {
                    var result = streamReader.ReadToEnd();
                    _responseData = JsonConvert.DeserializeObject<GiftCardClass>(result);
                }
                return _responseData;
            }
            catch (WebException EX)
            {
                // With no reply object, the method returns an empty GiftCardClass without logging;
                // the wrapper decides whether to log from its status.
                var webResponse = EX.Response;
                try
                {
                    response = (HttpWebResponse)webResponse;
                    if (response != null)
                    {
                        if (response.StatusCode == HttpStatusCode.Unauthorized)
                        {
                            _responseData = new GiftCardClass();
                            _responseData.isUnauthorized = true;
                        }
                        else
                        {
                            using (var streamReader = new StreamReader(response.GetResponseStream()))
                            {
                                var result = streamReader.ReadToEnd();
                                _responseData = JsonConvert.DeserializeObject<GiftCardClass>(result);
                            }
                            // This logging runs only after the error body parsed; a parse failure
                            // throws first and reaches the wrapper's catch.
                            AppLog.Error("TelreVoClass", "StartReceiveGiftCardInfo", EX.ToString(), "");
                        }
                    }
                }
                finally
                {
                    if (webResponse != null)
                    {
                        webResponse.Dispose();
                    }
                }
                if (_responseData == null)
                {
                    _responseData = new GiftCardClass();
                }
                return _responseData;
            }
            
        }
        #endregion

        #region CreditNotes
        /// <summary>
        /// Looks up one credit note and behaves like ReceiveGiftCardInfo. It returns null after
        /// non-WebException failures and logs a false status with its code and message.
        /// </summary>
        public CreditNotesClass ReceiveCreditNotesInfo(string _creditNotesNumber, string _accessToken, string _mainUrl, string _headerName, string _headerValuePrefix)
        {
            CreditNotesClass _responseData = null;
            try
            {
                _responseData = StartReceiveCreditNotesInfo(_creditNotesNumber, _accessToken, _mainUrl, _headerName, _headerValuePrefix);
                if (_responseData == null)
                {
                    return _responseData;
                }
                if (_responseData.isUnauthorized)
                {
                    return _responseData;
                }
                if (!_responseData.status)
                {
                    AppLog.Error("TelreVoClass", "ReceiveCreditNotesInfo", "Error in getting gift card info : " + "\terror code - " + _responseData.code + " || error - " + _responseData.message, "");
                }
            }
            catch (Exception Ex)
            {
                AppLog.Error("TelreVoClass", "ReceiveCreditNotesInfo", Ex.ToString(), "");
            }
            return _responseData;
        }

        /// <summary>
        /// GET for one credit note. It follows the same request, 401 and error-body handling as the
        /// other lookups in this file.
        /// </summary>
        public CreditNotesClass StartReceiveCreditNotesInfo(string creditNotesNumber, string accessToken, string mainUrl, string headerName, string headerValuePrefix)
        {
            AllowSsl();
            CreditNotesClass _responseData = null;
            // The parameter is named creditNotesNumber, but the query key sent is
            // creditNoteNumber, in the singular.
            string _endpoint = "api/v1/creditnote/info?_format=json&creditNoteNumber=" + creditNotesNumber.Trim();
            HttpWebRequest _request = (HttpWebRequest)WebRequest.Create(mainUrl + _endpoint);
            _request.Method = "GET";
            HttpWebResponse response;
            try
            {
                _request.Headers.Add(headerName, headerValuePrefix + " " + accessToken.Trim());
                response = (HttpWebResponse)_request.GetResponse();

                using (var streamReader = new StreamReader(response.GetResponseStream()))
                {
                    var result = streamReader.ReadToEnd();
                    _responseData = JsonConvert.DeserializeObject<CreditNotesClass>(result);
                }
                return _responseData;
            }
            catch (WebException EX)
            {
                // A missing reply falls through to an empty CreditNotesClass. A 401 returns a
                // flagged object without reading the body.
                var webResponse = EX.Response;
                try
                {
                    response = (HttpWebResponse)webResponse;
                    if (response != null)
                    {
                        if (response.StatusCode == HttpStatusCode.Unauthorized)
                        {
                            _responseData = new CreditNotesClass();
                            _responseData.isUnauthorized = true;
                        }
                        else
                        {
                            using (var streamReader = new StreamReader(response.GetResponseStream()))
                            {
                                var result = streamReader.ReadToEnd();
                                _responseData = JsonConvert.DeserializeObject<CreditNotesClass>(result);
                            }
                            AppLog.Error("TelreVoClass", "StartReceiveCreditNotesInfo", EX.ToString(), "");
                        }
                    }
                }
                finally
                {
                    if (webResponse != null)
                    {
                        webResponse.Dispose();
                    }
                }
                if (_responseData == null)
                {
                    _responseData = new CreditNotesClass();
                }
                return _responseData;
            }
            
        }
        #endregion

        #region OrderInfo
        /// <summary>
        /// Looks up one order. It returns null only after a non-WebException failure or an empty
        /// successful body, and logs the server's code and message when status is false.
        /// </summary>
        public OrderInfoClass ReceiveOrderInfo(string _orderNumber, string _accessToken, string _mainUrl, string _headerName, string _headerValuePrefix)
        {
            OrderInfoClass _responseData = null;
            try
            {
                _responseData = StartReceiveOrderInfo(_orderNumber, _accessToken, _mainUrl, _headerName, _headerValuePrefix);
                if (_responseData == null)
                {
                    return _responseData;
                }
                if (_responseData.isUnauthorized)
                {
                    return _responseData;
                }
                if (!_responseData.status)
                {
                    AppLog.Error("TelreVoClass", "ReceiveOrderInfo", "Error in getting order info : " + "\terror code - " + _responseData.code + " || error - " + _responseData.message, "");
                }
            }
            catch (Exception Ex)
            {
                AppLog.Error("TelreVoClass", "ReceiveOrderInfo", Ex.ToString(), "");
            }
            return _responseData;
        }

        /// <summary>
        /// GET for one order, using the same request, 401 and error-body handling as the other
        /// lookups.
        /// </summary>
        public OrderInfoClass StartReceiveOrderInfo(string orderNumber, string accessToken, string mainUrl, string headerName, string headerValuePrefix)
        {
            AllowSsl();
            OrderInfoClass _responseData = null;
            // The order number is sent under the query key receiptNumber.
            string _endpoint = "api/v1/order/info?_format=json&receiptNumber=" + orderNumber.Trim(); 
            HttpWebRequest _request = (HttpWebRequest)WebRequest.Create(mainUrl + _endpoint);
            _request.Method = "GET";
            HttpWebResponse response;
            try
            {
                _request.Headers.Add(headerName, headerValuePrefix + " " + accessToken.Trim());
                response = (HttpWebResponse)_request.GetResponse();

                using (var streamReader = new StreamReader(response.GetResponseStream()))
                {
                    var result = streamReader.ReadToEnd();
                    _responseData = JsonConvert.DeserializeObject<OrderInfoClass>(result);
                }
                return _responseData;
            }
            catch (WebException EX)
            {
                // A missing reply falls through to an empty OrderInfoClass. Any non-401 error
                // status parses the body and logs the exception.
                var webResponse = EX.Response;
                try
                {
                    response = (HttpWebResponse)webResponse;
                    if (response != null)
                    {
                        if (response.StatusCode == HttpStatusCode.Unauthorized)
                        {
                            _responseData = new OrderInfoClass();
                            _responseData.isUnauthorized = true;
                        }
                        else
                        {
                            using (var streamReader = new StreamReader(response.GetResponseStream()))
                            {
                                var result = streamReader.ReadToEnd();
                                _responseData = JsonConvert.DeserializeObject<OrderInfoClass>(result);
                            }
                            AppLog.Error("TelreVoClass", "StartReceiveOrderInfo", EX.ToString(), "");
                        }
                    }
                }
                finally
                {
                    if (webResponse != null)
                    {
                        webResponse.Dispose();
                    }
                }
                if (_responseData == null)
                {
                    _responseData = new OrderInfoClass();
                }
                return _responseData;
            }
            
        }
        #endregion

        #region CustomerInfo
        /// <summary>
        /// Looks up one customer by UUID, returning the server's CustomerInfoClass. It returns null
        /// after a non-WebException failure or an empty successful body, and logs a false status
        /// with its code and message.
        /// </summary>
        public CustomerInfoClass ReceiveCustomerInfo(string _customerUuid, string _accessToken, string _mainUrl, string _headerName, string _headerValuePrefix)
        {
            CustomerInfoClass _responseData = null;
            try
            {
                _responseData = StartReceiveCustomerInfo(_customerUuid, _accessToken, _mainUrl, _headerName, _headerValuePrefix);
                if (_responseData == null)
                {
                    return _responseData;
                }
                if (_responseData.isUnauthorized)
                {
                    return _responseData;
                }
                if (!_responseData.status)
                {
                    AppLog.Error("TelreVoClass", "ReceiveCustomerInfo", "Error in getting customer info : " + "\terror code - " + _responseData.code + " || error - " + _responseData.message, "");
                }
            }
            catch (Exception Ex)
            {
                AppLog.Error("TelreVoClass", "ReceiveCustomerInfo", Ex.ToString(), "");
            }
            return _responseData;
        }

        /// <summary>
        /// GET for one customer, using the same request, 401 and error-body handling as the other
        /// lookups.
        /// </summary>
        public CustomerInfoClass StartReceiveCustomerInfo(string customerUuid, string accessToken, string mainUrl, string headerName, string headerValuePrefix)
        {
            AllowSsl();
            CustomerInfoClass _responseData = null;
            // The UUID is trimmed and sent under the query key customerUuid; a null UUID throws on
            // Trim.
            string _endpoint = "api/v1/customer/info?_format=json&customerUuid=" + customerUuid.Trim();
            HttpWebRequest _request = (HttpWebRequest)WebRequest.Create(mainUrl + _endpoint);
            _request.Method = "GET";
            HttpWebResponse response;
            try
            {
                _request.Headers.Add(headerName, headerValuePrefix + " " + accessToken.Trim());
                response = (HttpWebResponse)_request.GetResponse();

                using (var streamReader = new StreamReader(response.GetResponseStream()))
                {
                    var result = streamReader.ReadToEnd();
                    _responseData = JsonConvert.DeserializeObject<CustomerInfoClass>(result);
                }
                return _responseData;
            }
            catch (WebException EX)
            {
                // A missing reply falls through to an empty CustomerInfoClass, which
                // ReceiveCustomerInfo logs if its status reads false.
                var webResponse = EX.Response;
                try
                {
                    response = (HttpWebResponse)webResponse;
                    if (response != null)
                    {
                        if (response.StatusCode == HttpStatusCode.Unauthorized)
                        {
                            _responseData = new CustomerInfoClass();
                            _responseData.isUnauthorized = true;
                        }
                        else
                        {
                            using (var streamReader = new StreamReader(response.GetResponseStream()))
                            {
                                var result = streamReader.ReadToEnd();
                                _responseData = JsonConvert.DeserializeObject<CustomerInfoClass>(result);
                            }
                            AppLog.Error("TelreVoClass", "StartReceiveCustomerInfo", EX.ToString(), "");
                        }
                    }
                }
                finally
                {
                    if (webResponse != null)
                    {
                        webResponse.Dispose();
                    }
                }
                if (_responseData == null)
                {
                    _responseData = new CustomerInfoClass();
                }
                return _responseData;
            }
            
        }
        #endregion

        #region Pos Modules
        /// <summary>
        /// Pulls POS modules from the server in pages of _limit and stores them through
        /// PosModuleDAO. Old data is removed once, when the first non-empty page arrives at offset
        /// 0, and each page is saved after that. The sync time stored at the end is the server's
        /// dateTimeBeforeQryExec from the first page. The final Status is true unless a removal or
        /// save failed or an exception was thrown; early returns cover null replies, a 401, server
        /// errors and an empty server list.
        /// </summary>
        public MethodResponse ReceivePosModulesList(int _limit, string _accessToken, string _mainUrl, string _headerName, string _headerValuePrefix, Boolean _isFullSync = false)
        {
            MethodResponse _response = new MethodResponse();
            // Collects failures: the result of SavePosModules (which the code treats as true on
            // failure), a failed removal and caught exceptions.
            var IsExceptionOccured = false;
            PosModuleClass posModuleListFromServer;
            Boolean _isFirstTimeExec = true;
            DateTime _fromDate;
            Boolean isDataDeleted = false;
            // Starts at CoreHelper.DefaultDateTime and is overwritten only from the first
            // successful page, so the stored time marks the moment before paging began, not when
            // it ended.
            DateTime _dateTimeBeforeQryExec = CoreHelper.DefaultDateTime;
            try
            {
                PosModuleDAO _posModuleDAO = new PosModuleDAO();
                // _offSet advances by _limit after each saved page. _limit must be positive: with
                // 0 the offset never moves and no non-empty page counts as the last one.
                int _offSet = 0;

                // A full sync asks for everything since CoreHelper.DefaultDateTime. Otherwise the
                // request starts from the last sync date the DAO reports.
                if (_isFullSync)
                    _fromDate = CoreHelper.DefaultDateTime;
                else
                    _fromDate = _posModuleDAO.GetPosModuleLastSyncDate();

                // do/while(true) with an unconditional break at the bottom. The loop repeats only
                // through the continue after a full page that saved cleanly; every other path
                // breaks or returns.
                do
                {
                    posModuleListFromServer = StartReceivePosModulesList(_fromDate, _offSet, _limit, _accessToken, _mainUrl, _headerName, _headerValuePrefix);
                    if (posModuleListFromServer == null)
                    {
                        _response.Status = false;
                        return _response;
                    }
                    else if (posModuleListFromServer.isUnauthorized)
                    {
                        // A 401 returns at once with IsUnauthorized. Pages already saved stay
                        // saved, and the sync time is not updated.
                        _response.IsUnauthorized = true;
                        return _response;
                    }
                    else
                    {
                        if (posModuleListFromServer.status)
                        {
                            IList<PosModuleDTO> posModulesToBeSaved = posModuleListFromServer.pos_modules;
                            if (_isFirstTimeExec)
                            {
                                _dateTimeBeforeQryExec = posModuleListFromServer.dateTimeBeforeQryExec;
                                _isFirstTimeExec = false;
                            }
                            if (posModulesToBeSaved != null && posModulesToBeSaved.Count > 0)
                            {
                                // Removal runs only at offset 0, with the first non-empty page.
                                // Its result carries over to later pages, which are reached only
                                // after it succeeded.
                                if (_offSet == 0)
                                    isDataDeleted = _posModuleDAO.RemoveOldModulesData();
                                if (isDataDeleted)
                                {
                                    // The save result becomes the failure flag. A failed save
                                    // stops the loop and leaves the sync time unchanged.
                                    IsExceptionOccured = _posModuleDAO.SavePosModules(posModulesToBeSaved);
                                    _offSet += _limit;
                                    // A page shorter than _limit is the last one. With _limit 50
                                    // and 120 modules: offset 0 returns 50 and continues, offset
                                    // 50 returns 50 and continues, offset 100 returns 20, so the
                                    // sync time is stored and the loop ends with Status true.
                                    if (posModulesToBeSaved.Count < _limit)
                                    {
                                        if (!IsExceptionOccured)
                                        {
                                            _posModuleDAO.UpdateSyncDateTime(_dateTimeBeforeQryExec);
                                        }
                                    }
                                    else
                                    {
                                        if (!IsExceptionOccured)
                                        {
                                            continue;
                                        }
                                    }
                                }
                                else
                                    IsExceptionOccured = true;
                            }
                            else
                            {
                                // An empty page still stores the sync time. With _limit 50 and
                                // exactly 100 modules, offsets 0 and 50 are full and offset 100
                                // comes back empty. The time is stored here, and since total_count
                                // is 100 the loop breaks with Status true. An empty first page
                                // removes nothing locally.
                                _posModuleDAO.UpdateSyncDateTime(_dateTimeBeforeQryExec);
                                // total_count 0 means the server reported no modules. The sync
                                // time has already been stored, and the response reports
                                // IsEmptyDataFound with Status false.
                                if (posModuleListFromServer.total_count == 0)
                                {
                                    _response.Status = false;
                                    _response.IsEmptyDataFound = true;
                                    return _response;
                                }
                            }

                        }
                        else
                        {
                            // On a later page, earlier pages are already saved and old data
                            // already removed, but the stored sync time is left as it was.
                            AppLog.Error("TelreVoClass", "ReceivePosModulesList", "Error in getting POS modules : " + "\terror code - " + posModuleListFromServer.code + " || error - " + posModuleListFromServer.message, "");
                            _response.Status = false;
                            _response.Code = posModuleListFromServer.code;
                            _response.Message = posModuleListFromServer.message;
                            return _response;
                        }

                    }
                    break;
                } while (true);

            }
            catch (Exception Ex)
            {
                // Exceptions, including those thrown while saving a later page, end with Status
                // false, with no code or message set.
                IsExceptionOccured = true;
                AppLog.Error("TelreVoClass", "ReceivePosModulesList", Ex.ToString(), "");
            }

            // Reached after the loop breaks or an exception is caught. Early returns set their own
            // response and never get here.
            if (!IsExceptionOccured)
                _response.Status = true;
            else
                _response.Status = false;

            return _response;
        }
        #endregion
    }
}
