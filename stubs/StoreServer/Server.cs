// Stand-in for the store's web site, its community API server, the save-file storage host and
// the file host, written for this project. It answers from the data folder that it ships and
// keeps what clients send (and what changes) in its state folder; nothing is canned.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Web;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace StoreServer
{
    /// <summary>
    /// Marks a handler: method ("GET", "POST", "PUT" or "*") and a path whose {name} parts
    /// become call.Args[name].
    /// </summary>
    [AttributeUsage(AttributeTargets.Method, AllowMultiple = true)]
    public class RouteAttribute : Attribute
    {
        public string Method;
        public string Pattern;

        public RouteAttribute(string method, string pattern)
        {
            Method = method;
            Pattern = pattern;
        }
    }

    /// <summary>
    /// A reply other than 200: its message goes out as {"error": message}.
    /// </summary>
    public class HttpError : Exception
    {
        public int Status;

        public HttpError(int status, string message) : base(message)
        {
            Status = status;
        }
    }

    public class Call
    {
        public HttpListenerRequest Request;
        public HttpListenerResponse Response;
        public Dictionary<string, string> Args = new Dictionary<string, string>();
        public NameValueCollection Query;
        public byte[] Body;

        /// <summary>
        /// The body as a form (application/x-www-form-urlencoded).
        /// </summary>
        public NameValueCollection Form
        {
            get { return HttpUtility.ParseQueryString(Encoding.UTF8.GetString(Body)); }
        }

        public string Text
        {
            get { return Encoding.UTF8.GetString(Body); }
        }
    }

    public partial class Server
    {
        public const string SessionCookie = "store_session";

        private readonly string dataDir;
        private readonly string stateDir;
        private readonly List<HttpListener> listeners = new List<HttpListener>();
        private readonly List<KeyValuePair<RouteAttribute, MethodInfo>> routes = new List<KeyValuePair<RouteAttribute, MethodInfo>>();
        private readonly Dictionary<string, JObject> tables = new Dictionary<string, JObject>();
        private readonly Dictionary<string, string> sessions = new Dictionary<string, string>();
        private readonly object locker = new object();

        /// <summary>
        /// The first port's address, e.g. http://127.0.0.1:8090
        /// </summary>
        public string BaseUrl { get; private set; }

        public Server(string dataDir, string stateDir)
        {
            this.dataDir = dataDir;
            this.stateDir = stateDir;
            Directory.CreateDirectory(stateDir);
            foreach (MethodInfo method in GetType().GetMethods(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public))
            {
                foreach (RouteAttribute route in method.GetCustomAttributes(typeof(RouteAttribute), false))
                {
                    routes.Add(new KeyValuePair<RouteAttribute, MethodInfo>(route, method));
                }
            }
        }

        /// <summary>
        /// Listens on 127.0.0.1 at each port, all answering the same routes.
        /// </summary>
        public void Start(params int[] ports)
        {
            foreach (int port in ports)
            {
                HttpListener listener = new HttpListener();
                listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
                listener.Start();
                listeners.Add(listener);
                if (BaseUrl == null)
                {
                    BaseUrl = "http://127.0.0.1:" + port;
                }
                Thread thread = new Thread(() => accept(listener)) { IsBackground = true };
                thread.Start();
            }
        }

        public void Stop()
        {
            foreach (HttpListener listener in listeners)
            {
                listener.Close();
            }
            listeners.Clear();
        }

        private void accept(HttpListener listener)
        {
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
                ThreadPool.QueueUserWorkItem(_ => serve(context));
            }
        }

        private void serve(HttpListenerContext context)
        {
            Call call = new Call { Request = context.Request, Response = context.Response, Query = context.Request.QueryString };
            try
            {
                using (MemoryStream body = new MemoryStream())
                {
                    context.Request.InputStream.CopyTo(body);
                    call.Body = body.ToArray();
                }
                MethodInfo handler = match(context.Request.HttpMethod, Regex.Replace(context.Request.Url.AbsolutePath, "/{2,}", "/"), call.Args); // "//cart" as "/cart", as web servers merge slashes
                if (handler == null)
                {
                    throw new HttpError(404, "没有这个页面：" + context.Request.Url.AbsolutePath);
                }
                try
                {
                    handler.Invoke(this, new object[] { call });
                }
                catch (TargetInvocationException e)
                {
                    throw e.InnerException;
                }
            }
            catch (HttpError e)
            {
                sendError(call, e.Message, e.Status);
            }
            catch (Exception e)
            {
                sendError(call, e.Message, 500);
            }
            finally
            {
                try { context.Response.Close(); } catch (Exception) { }
            }
        }

        /// <summary>
        /// The error reply; when the reply had already begun (the client closed the connection
        /// during a file), it can't be sent and the call just ends.
        /// </summary>
        private void sendError(Call call, string message, int status)
        {
            try
            {
                SendJson(call, new JObject { { "error", message } }, status);
            }
            catch (Exception)
            {
            }
        }

        private MethodInfo match(string method, string path, Dictionary<string, string> args)
        {
            foreach (var route in routes)
            {
                if (route.Key.Method != "*" && !string.Equals(route.Key.Method, method, StringComparison.OrdinalIgnoreCase))
                {
                    continue;
                }
                string pattern = "^" + Regex.Replace(Regex.Escape(route.Key.Pattern).Replace("\\{", "{"), "{(\\w+)}", "(?<$1>[^/]+)")
                    .Replace("(?<rest>[^/]+)", "(?<rest>.+)") + "/?$";
                Match m = Regex.Match(path, pattern);
                if (m.Success)
                {
                    args.Clear();
                    foreach (string name in Regex.Matches(route.Key.Pattern, "{(\\w+)}").Cast<Match>().Select(x => x.Groups[1].Value))
                    {
                        args[name] = Uri.UnescapeDataString(m.Groups[name].Value);
                    }
                    return route.Value;
                }
            }
            return null;
        }

        #region data

        /// <summary>
        /// A table: the state folder's copy once something changed it, else the shipped one.
        /// </summary>
        public JObject Table(string name)
        {
            lock (locker)
            {
                JObject table;
                if (!tables.TryGetValue(name, out table))
                {
                    string changed = Path.Combine(stateDir, name + ".json");
                    string shipped = Path.Combine(dataDir, name + ".json");
                    string file = File.Exists(changed) ? changed : shipped;
                    table = File.Exists(file) ? JObject.Parse(File.ReadAllText(file, Encoding.UTF8)) : new JObject();
                    tables[name] = table;
                }
                return table;
            }
        }

        /// <summary>
        /// Keeps a changed table in the state folder.
        /// </summary>
        public void SaveTable(string name)
        {
            lock (locker)
            {
                File.WriteAllText(Path.Combine(stateDir, name + ".json"), Table(name).ToString(), Encoding.UTF8);
            }
        }

        /// <summary>
        /// A file that the server ships, under its data folder.
        /// </summary>
        public string DataFile(params string[] parts)
        {
            return Path.Combine(new[] { dataDir }.Concat(parts).ToArray());
        }

        /// <summary>
        /// A folder of the state folder for what clients send, created on first use.
        /// </summary>
        public string StateDir(params string[] parts)
        {
            string dir = Path.Combine(new[] { stateDir }.Concat(parts).ToArray());
            Directory.CreateDirectory(dir);
            return dir;
        }

        #endregion

        #region users and sessions

        public JObject FindUser(string name)
        {
            return Table("users")["users"].Children<JObject>().FirstOrDefault(u => (string)u["name"] == name);
        }

        /// <summary>
        /// Starts a session for the user and sets its cookie.
        /// </summary>
        public void OpenSession(Call call, JObject user)
        {
            string token = Guid.NewGuid().ToString("N");
            lock (locker)
            {
                sessions[token] = (string)user["name"];
            }
            call.Response.Headers.Add("Set-Cookie", SessionCookie + "=" + token + "; Path=/");
        }

        /// <summary>
        /// The user of the call's session cookie, or null.
        /// </summary>
        public JObject SessionUser(Call call)
        {
            Cookie cookie = call.Request.Cookies[SessionCookie];
            string name;
            lock (locker)
            {
                if (cookie == null || !sessions.TryGetValue(cookie.Value, out name))
                {
                    return null;
                }
            }
            return FindUser(name);
        }

        /// <summary>
        /// The session's user; a call without a session is refused.
        /// </summary>
        public JObject RequireUser(Call call)
        {
            JObject user = SessionUser(call);
            if (user == null)
            {
                throw new HttpError(401, "请先登录");
            }
            return user;
        }

        #endregion

        #region replies

        public void SendJson(Call call, JToken json, int status = 200)
        {
            Send(call, Encoding.UTF8.GetBytes(json.ToString(Formatting.None)), "application/json; charset=utf-8", status);
        }

        public void SendFile(Call call, string path, string contentType = "application/octet-stream")
        {
            if (!File.Exists(path))
            {
                throw new HttpError(404, "没有这个文件：" + Path.GetFileName(path));
            }
            Send(call, File.ReadAllBytes(path), contentType, 200);
        }

        /// <summary>
        /// A plain page: a title and a list.
        /// </summary>
        public void SendPage(Call call, string title, IEnumerable<string> items)
        {
            StringBuilder html = new StringBuilder();
            html.Append("<!DOCTYPE html><html><head><meta charset=\"utf-8\"><title>").Append(HttpUtility.HtmlEncode(title))
                .Append("</title></head><body><h1>").Append(HttpUtility.HtmlEncode(title)).Append("</h1><ul>");
            foreach (string item in items)
            {
                html.Append("<li>").Append(item).Append("</li>");
            }
            html.Append("</ul></body></html>");
            Send(call, Encoding.UTF8.GetBytes(html.ToString()), "text/html; charset=utf-8", 200);
        }

        public void Send(Call call, byte[] data, string contentType, int status)
        {
            call.Response.StatusCode = status;
            call.Response.ContentType = contentType;
            call.Response.ContentLength64 = data.Length;
            call.Response.OutputStream.Write(data, 0, data.Length);
        }

        #endregion
    }
}
