// Stand-in for the product's sync API server (PT-Server): a plain working replacement.
// It listens on http://localhost:<port>/, keeps the collections of its data file in memory
// and answers every endpoint the sync client calls from them (see Endpoints.cs).
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace PTServer
{
    public partial class ApiServer : IDisposable
    {
        public const string DateFormat = "yyyy-MM-dd HH:mm:ss";

        // A 1x1 transparent PNG, served for every images/<name>.png.
        private static readonly byte[] BlankPng = Convert.FromBase64String(
            "iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAQAAAC1HAwCAAAAC0lEQVR42mNkYAAAAAYAAjCB0C8AAAAASUVORK5CYII=");

        private readonly object _sync = new object();
        private readonly Dictionary<string, JArray> _collections = new Dictionary<string, JArray>(StringComparer.OrdinalIgnoreCase);
        private readonly Dictionary<string, JObject> _tokens = new Dictionary<string, JObject>();
        private HttpListener _listener;

        public int Port { get; private set; }

        public string BaseUrl { get { return "http://localhost:" + Port + "/"; } }

        /// <summary>The data file shipped beside the program.</summary>
        public static string DefaultDataFile
        {
            get { return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ptserver-data.json"); }
        }

        public void Start(int port, string dataFile)
        {
            JObject data;
            using (var reader = new JsonTextReader(new StreamReader(dataFile)))
                data = Parse(reader);
            lock (_sync)
            {
                _collections.Clear();
                _tokens.Clear();
                foreach (var property in data.Properties())
                    _collections[property.Name] = (JArray)property.Value;
            }
            Port = port;
            _listener = new HttpListener();
            _listener.Prefixes.Add(BaseUrl);
            _listener.Start();
            new Thread(Listen) { IsBackground = true, Name = "PTServer" }.Start();
        }

        public void Stop()
        {
            if (_listener == null)
                return;
            _listener.Close();
            _listener = null;
        }

        public void Dispose()
        {
            Stop();
        }

        /// <summary>A copy of a stored collection (hidden server fields start with '_').</summary>
        public JArray Collection(string name)
        {
            lock (_sync)
                return (JArray)Rows(name).DeepClone();
        }

        public IList<string> CollectionNames
        {
            get { lock (_sync) return _collections.Keys.ToList(); }
        }

        private void Listen()
        {
            var listener = _listener;
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = listener.GetContext();
                }
                catch (Exception)
                {
                    return;
                }
                ThreadPool.QueueUserWorkItem(_ => Handle(context));
            }
        }

        private void Handle(HttpListenerContext context)
        {
            var call = new Call { Now = DateTime.Now, Query = context.Request.QueryString };
            JObject answer;
            try
            {
                string path = context.Request.Url.AbsolutePath.Trim('/').ToLowerInvariant();
                if (path.StartsWith("images/") && path.EndsWith(".png"))
                {
                    Write(context, 200, "image/png", BlankPng);
                    return;
                }
                using (var reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
                    call.Body = reader.ReadToEnd();
                lock (_sync)
                    answer = path == "api/v1/getaccesstoken" ? SignIn(call)
                        : Authorized(context.Request, call) ? Dispatch(path, call) : null;
                if (answer == null)
                {
                    call.HttpStatus = 401;
                    answer = new JObject { ["status"] = false, ["code"] = 401, ["message"] = "Unauthorized" };
                }
            }
            catch (Exception exception)
            {
                call.HttpStatus = 500;
                answer = Refuse(call, 500, exception.Message);
            }
            Write(context, call.HttpStatus, "application/json; charset=utf-8",
                Encoding.UTF8.GetBytes(answer.ToString(Formatting.None)));
        }

        private static void Write(HttpListenerContext context, int status, string contentType, byte[] body)
        {
            try
            {
                context.Response.StatusCode = status;
                context.Response.ContentType = contentType;
                context.Response.ContentLength64 = body.Length;
                context.Response.OutputStream.Write(body, 0, body.Length);
                context.Response.Close();
            }
            catch (Exception)
            {
                // The client went away.
            }
        }

        private JObject SignIn(Call call)
        {
            var form = call.Form;
            var user = Rows("apiUsers").OfType<JObject>().FirstOrDefault(u =>
                (string)u["username"] == form["username"] && (string)u["password"] == form["password"]);
            if (user == null)
                return null;
            var bytes = new byte[32];
            using (var random = RandomNumberGenerator.Create())
                random.GetBytes(bytes);
            string token = BitConverter.ToString(bytes).Replace("-", "").ToLowerInvariant();
            _tokens[token] = user;
            return new JObject { ["token"] = token };
        }

        private bool Authorized(HttpListenerRequest request, Call call)
        {
            string header = request.Headers["Authorization"] ?? "";
            const string prefix = "Bearer ";
            JObject user;
            if (!header.StartsWith(prefix, StringComparison.OrdinalIgnoreCase)
                || !_tokens.TryGetValue(header.Substring(prefix.Length).Trim(), out user))
                return false;
            call.User = user;
            return true;
        }

        // ---- answers ----

        private static JObject Ok(Call call, int count, string message = "OK")
        {
            return Answer(call, true, 200, message, count);
        }

        private static JObject Refuse(Call call, int code, string message)
        {
            return Answer(call, false, code, message, 0);
        }

        private static JObject Answer(Call call, bool status, int code, string message, int count)
        {
            return new JObject
            {
                ["status"] = status,
                ["code"] = code,
                ["message"] = message,
                ["total_count"] = count,
                ["dateTimeBeforeQryExec"] = Stamp(call.Now)
            };
        }

        /// <summary>A row as sent: hidden fields left out, image URLs on this server's port, updatedStatus computed.</summary>
        private JToken Out(JToken token, Call call)
        {
            var row = token as JObject;
            if (row != null)
            {
                var copy = new JObject();
                foreach (var property in row.Properties().Where(p => !p.Name.StartsWith("_")))
                    copy[property.Name] = Out(property.Value, call);
                if (copy["updatedStatus"] != null)
                    copy["updatedStatus"] = Changed(row) >= call.FromDate;
                return copy;
            }
            var array = token as JArray;
            if (array != null)
                return new JArray(array.Select(t => Out(t, call)));
            if (token.Type == JTokenType.String)
                return ((string)token).Replace("{port}", Port.ToString(CultureInfo.InvariantCulture));
            return token.DeepClone();
        }

        // ---- stored data ----

        private JArray Rows(string name)
        {
            JArray rows;
            if (!_collections.TryGetValue(name, out rows))
                _collections[name] = rows = new JArray();
            return rows;
        }

        private IEnumerable<JObject> Match(string collection, string field, string value)
        {
            return Rows(collection).OfType<JObject>().Where(r => Same(r[field], value));
        }

        private static bool Same(JToken token, string value)
        {
            return token != null && token.Type != JTokenType.Null
                && string.Equals(token.ToString(), value, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>When a row last changed: the server's stamp, else the DTO's updatedAt or createdAt.</summary>
        private static DateTime Changed(JObject row)
        {
            foreach (var field in new[] { "_updatedAt", "updatedAt", "createdAt" })
            {
                DateTime value;
                if (row[field] != null && DateTime.TryParse(row[field].ToString(), CultureInfo.InvariantCulture,
                        DateTimeStyles.None, out value))
                    return value;
            }
            return DateTime.MaxValue;
        }

        private static void Touch(JObject row, Call call)
        {
            row["_updatedAt"] = Stamp(call.Now);
        }

        private static string Stamp(DateTime time)
        {
            return time.ToString(DateFormat, CultureInfo.InvariantCulture);
        }

        private static JObject Parse(JsonReader reader)
        {
            reader.DateParseHandling = DateParseHandling.None;
            reader.FloatParseHandling = FloatParseHandling.Decimal;
            return JObject.Load(reader);
        }

        /// <summary>One request: its clock, query, body and API user.</summary>
        private class Call
        {
            private JObject _json;
            private NameValueCollection _form;

            public DateTime Now;
            public int HttpStatus = 200;
            public NameValueCollection Query;
            public string Body;
            public JObject User;

            public DateTime FromDate
            {
                get
                {
                    DateTime value;
                    return DateTime.TryParseExact(Query["fromDate"], DateFormat, CultureInfo.InvariantCulture,
                        DateTimeStyles.None, out value) ? value : DateTime.MinValue;
                }
            }

            /// <summary>A query parameter, else the API user's own value (its clientId, departmentId).</summary>
            public string Param(string name)
            {
                return Query[name] ?? (User != null && User[name] != null ? User[name].ToString() : null);
            }

            public JObject Json
            {
                get
                {
                    if (_json == null)
                    {
                        try
                        {
                            _json = Parse(new JsonTextReader(new StringReader(Body ?? "")));
                        }
                        catch (JsonException)
                        {
                            _json = new JObject();
                        }
                    }
                    return _json;
                }
            }

            public NameValueCollection Form
            {
                get
                {
                    if (_form == null)
                    {
                        _form = new NameValueCollection();
                        foreach (var pair in (Body ?? "").Split('&').Where(p => p.Length > 0))
                        {
                            var parts = pair.Split(new[] { '=' }, 2);
                            _form[Decode(parts[0])] = parts.Length > 1 ? Decode(parts[1]) : "";
                        }
                    }
                    return _form;
                }
            }

            private static string Decode(string value)
            {
                return Uri.UnescapeDataString(value.Replace('+', ' '));
            }
        }
    }
}
