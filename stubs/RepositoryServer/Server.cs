// Stand-in for the document repository server: an HttpListener on a URL prefix, its repository in memory.
// Web-service calls: POST <prefix>api/<Service>/<method>?ticket=..., the arguments as a JSON array (the types of
// the Alfresco.WebServices stand-in), reply the JSON result; REST calls: the [Rest] handlers, with ?alf_ticket=.
// An error is a non-200 reply whose body is the message.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;

namespace RepositoryServer
{
    /// <summary>A web-service method of the given service: POST api/&lt;service&gt;/&lt;method name&gt;.</summary>
    [AttributeUsage(AttributeTargets.Method)]
    public class WebMethodAttribute : Attribute
    {
        public readonly string Service;
        public WebMethodAttribute(string service) { Service = service; }
    }

    /// <summary>A REST handler (Call, Match): HTTP method and a regex over the path after the prefix.</summary>
    [AttributeUsage(AttributeTargets.Method)]
    public class RestAttribute : Attribute
    {
        public readonly string Method;
        public readonly Regex Path;
        public RestAttribute(string method, string path) { Method = method; Path = new Regex(path); }
    }

    /// <summary>One REST request; a handler returns a string (sent as UTF-8) or bytes, typed by ContentType.</summary>
    public class Call
    {
        public HttpListenerRequest Request;
        public byte[] Body;
        public string ContentType = "application/json; charset=utf-8";
        public string Query(string name) { return Request.QueryString[name]; }
        public string Text { get { return Encoding.UTF8.GetString(Body); } }
    }

    public class User
    {
        public string Name, Password, FirstName, LastName, Email, Uuid = Guid.NewGuid().ToString();
    }

    public partial class Server : IDisposable
    {
        class OnlyStubTypes : DefaultSerializationBinder
        {
            public override Type BindToType(string assemblyName, string typeName)
            {
                if (assemblyName != "Alfresco.WebServices") throw new JsonSerializationException("Type not allowed: " + typeName);
                return base.BindToType(assemblyName, typeName);
            }
        }

        static readonly JsonSerializer ArgReader = JsonSerializer.Create(new JsonSerializerSettings
        { TypeNameHandling = TypeNameHandling.Auto, SerializationBinder = new OnlyStubTypes() });
        static readonly JsonSerializerSettings ReplySettings = new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore };

        readonly HttpListener listener = new HttpListener();
        readonly Thread thread;
        readonly string basePath;
        readonly Dictionary<string, MethodInfo> webMethods = new Dictionary<string, MethodInfo>();
        readonly List<KeyValuePair<RestAttribute, MethodInfo>> routes = new List<KeyValuePair<RestAttribute, MethodInfo>>();
        readonly Dictionary<string, User> users = new Dictionary<string, User>();
        readonly Dictionary<string, string> tickets = new Dictionary<string, string>();
        /// <summary>The user of the request being handled (requests are handled one at a time).</summary>
        string currentUser;

        /// <summary>The prefix with a host name, for URLs this server hands out.</summary>
        public string BaseUrl { get; private set; }

        /// <summary>Starts listening on the prefix; users from the file (lines "name:password[:first:last:email]"), else admin/admin.</summary>
        public Server(string prefix, string usersFile = null)
        {
            if (usersFile == null)
                AddUser("admin:admin:Administrator::admin@localhost");
            else
                foreach (string line in File.ReadAllLines(usersFile))
                    if (line.Trim() != "" && !line.StartsWith("#")) AddUser(line.Trim());
            InitRepository();
            foreach (MethodInfo m in GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
            {
                WebMethodAttribute web = m.GetCustomAttribute<WebMethodAttribute>();
                if (web != null) webMethods[web.Service + "/" + m.Name] = m;
                RestAttribute rest = m.GetCustomAttribute<RestAttribute>();
                if (rest != null) routes.Add(new KeyValuePair<RestAttribute, MethodInfo>(rest, m));
            }
            BaseUrl = prefix.Replace("://+", "://localhost").Replace("://*", "://localhost");
            basePath = new Uri(BaseUrl).AbsolutePath;
            listener.Prefixes.Add(prefix);
            listener.Start();
            thread = new Thread(Loop) { IsBackground = true };
            thread.Start();
        }

        void AddUser(string line)
        {
            string[] f = line.Split(':');
            Func<int, string> at = i => i < f.Length ? f[i] : "";
            users[f[0]] = new User { Name = f[0], Password = at(1), FirstName = at(2), LastName = at(3), Email = at(4) };
        }

        /// <summary>"http://localhost:&lt;free port&gt;/alfresco/"</summary>
        public static string FreePrefix()
        {
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return "http://localhost:" + port + "/alfresco/";
        }

        public void Dispose()
        {
            listener.Close();
            thread.Join(5000);
        }

        public static void Main(string[] args)
        {
            if (args.Length < 1)
            {
                Console.Error.WriteLine("usage: RepositoryServer.exe <prefix, e.g. http://localhost:8080/alfresco/> [usersfile]");
                Environment.Exit(2);
            }
            using (new Server(args[0], args.Length > 1 ? args[1] : null))
            {
                Console.WriteLine("Repository stand-in listening on " + args[0]);
                Thread.Sleep(Timeout.Infinite);
            }
        }

        void Loop()
        {
            while (true)
            {
                HttpListenerContext context;
                try { context = listener.GetContext(); }
                catch { return; }
                Handle(context);
            }
        }

        void Handle(HttpListenerContext context)
        {
            HttpListenerRequest request = context.Request;
            int status = 200;
            string type;
            byte[] reply;
            try
            {
                MemoryStream body = new MemoryStream();
                request.InputStream.CopyTo(body);
                Call call = new Call { Request = request, Body = body.ToArray() };
                string path = Uri.UnescapeDataString(request.Url.AbsolutePath);
                path = path.StartsWith(basePath) ? path.Substring(basePath.Length) : path.TrimStart('/');
                object result = path.StartsWith("api/") ? CallWebMethod(call, path.Substring(4)) : CallRoute(call, request.HttpMethod, path);
                reply = result as byte[] ?? Encoding.UTF8.GetBytes((string)result ?? "");
                type = call.ContentType;
            }
            catch (Exception ex)
            {
                while (ex is TargetInvocationException && ex.InnerException != null) ex = ex.InnerException;
                status = ex is UnauthorizedAccessException ? 401 : ex is KeyNotFoundException ? 404 : 500;
                // The error body is the bare message as plain text; Alfresco answers a failing
                // web-service call with a SOAP fault and a failing web script with a JSON body
                // that holds the status and message.
                reply = Encoding.UTF8.GetBytes(ex.Message);
                type = "text/plain; charset=utf-8";
            }
            try
            {
                context.Response.StatusCode = status;
                context.Response.ContentType = type;
                context.Response.ContentLength64 = reply.Length;
                context.Response.OutputStream.Write(reply, 0, reply.Length);
                context.Response.Close();
            }
            catch (Exception) { }
        }

        string CheckTicket(string ticket)
        {
            string user;
            // Nothing here expires a ticket with time; Alfresco tickets expire after a configured
            // period.
            if (ticket == null || !tickets.TryGetValue(ticket, out user))
                throw new UnauthorizedAccessException("Ticket missing or not valid");
            return user;
        }

        object CallWebMethod(Call call, string name)
        {
            MethodInfo method;
            if (!webMethods.TryGetValue(name, out method)) throw new KeyNotFoundException("No web-service method " + name);
            currentUser = name == "AuthenticationService/startSession" ? null : CheckTicket(call.Query("ticket"));
            JArray args = JArray.Parse(call.Text);
            ParameterInfo[] parameters = method.GetParameters();
            object[] values = new object[parameters.Length];
            for (int i = 0; i < parameters.Length && i < args.Count; i++)
                values[i] = args[i].ToObject(parameters[i].ParameterType, ArgReader);
            object result = method.Invoke(this, values);
            return method.ReturnType == typeof(void) ? "null" : JsonConvert.SerializeObject(result, method.ReturnType, ReplySettings);
        }

        object CallRoute(Call call, string httpMethod, string path)
        {
            foreach (KeyValuePair<RestAttribute, MethodInfo> route in routes)
            {
                Match match = route.Key.Path.Match(path);
                if (route.Key.Method != httpMethod || !match.Success) continue;
                // Only a ticket in alf_ticket or ticket authenticates a REST call here; Alfresco
                // web scripts also accept HTTP Basic credentials.
                currentUser = CheckTicket(call.Query("alf_ticket") ?? call.Query("ticket"));
                return route.Value.Invoke(this, new object[] { call, match });
            }
            throw new KeyNotFoundException("No service at " + httpMethod + " " + path);
        }
    }
}
