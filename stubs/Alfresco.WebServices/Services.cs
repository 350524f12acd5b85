// Stand-in for the repository's .NET web-service client: the services and the session helpers.
// Each call is a POST of its arguments as a JSON array to <endpoint>/api/<Service>/<method>?ticket=<ticket>;
// the reply is the JSON result, and an error reply throws a SoapException, as a failed SOAP call does.
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Web.Services.Protocols;
using Newtonsoft.Json;

namespace Alfresco.WebServices
{
    public static class AuthenticationUtils
    {
        public static string Ticket { get; private set; }
        public static bool IsSessionValid { get { return Ticket != null; } }

        public static void startSession(string username, string password, string url)
        {
            Ticket = null;
            WebServiceFactory.Endpoint = url;
            Ticket = WebServiceFactory.getAuthenticationService().startSession(username, password).ticket;
        }

        public static void endSession()
        {
            try { WebServiceFactory.getAuthenticationService().endSession(Ticket); }
            finally { Ticket = null; }
        }
    }

    public static class WebServiceFactory
    {
        internal static string Endpoint;

        public static RepositoryService getRepositoryService() { return new RepositoryService(); }
        public static ContentService getContentService() { return new ContentService(); }
        public static AuthoringService getAuthoringService() { return new AuthoringService(); }
        public static ClassificationService getClassificationService() { return new ClassificationService(); }
        public static DictionaryService getDictionaryService() { return new DictionaryService(); }
        public static AdministrationService getAdministrationService() { return new AdministrationService(); }
        public static AuthenticationService getAuthenticationService() { return new AuthenticationService(); }
    }

    public abstract class WebServiceClient
    {
        static readonly JsonSerializerSettings Settings = new JsonSerializerSettings
        { TypeNameHandling = TypeNameHandling.Auto, NullValueHandling = NullValueHandling.Ignore };

        public int Timeout { get; set; } = 100000;

        protected T Call<T>(string method, params object[] args)
        {
            string url = WebServiceFactory.Endpoint + "/api/" + GetType().Name + "/" + method;
            if (AuthenticationUtils.Ticket != null)
                url += "?ticket=" + Uri.EscapeDataString(AuthenticationUtils.Ticket);
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
            request.Method = "POST";
            request.Timeout = Timeout;
            request.ContentType = "application/json; charset=utf-8";
            byte[] body = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(args, Settings));
            using (Stream stream = request.GetRequestStream())
                stream.Write(body, 0, body.Length);
            try
            {
                using (WebResponse response = request.GetResponse())
                using (StreamReader reader = new StreamReader(response.GetResponseStream()))
                    return JsonConvert.DeserializeObject<T>(reader.ReadToEnd(), Settings);
            }
            catch (WebException ex) when (ex.Response != null)
            {
                using (StreamReader reader = new StreamReader(ex.Response.GetResponseStream()))
                    throw new SoapException(reader.ReadToEnd(), SoapException.ServerFaultCode, ex);
            }
        }
    }

    public class RepositoryService : WebServiceClient
    {
        public Node[] get(Predicate where) { return Call<Node[]>("get", where); }
        public QueryResult query(Store store, Query query, bool includeMetaData) { return Call<QueryResult>("query", store, query, includeMetaData); }
        public QueryResult queryChildren(Reference node) { return Call<QueryResult>("queryChildren", node); }
        public QueryResult queryParents(Reference node) { return Call<QueryResult>("queryParents", node); }
        public UpdateResult[] update(CML statements) { return Call<UpdateResult[]>("update", statements); }
    }

    public class ContentService : WebServiceClient
    {
        public Content[] read(Predicate items, string property) { return Call<Content[]>("read", items, property); }
        public Content write(Reference node, string property, byte[] content, ContentFormat format) { return Call<Content>("write", node, property, content, format); }
    }

    public class AuthoringService : WebServiceClient
    {
        public CheckoutResult checkout(Predicate items, ParentReference destination) { return Call<CheckoutResult>("checkout", items, destination); }
        public CheckinResult checkin(Predicate items, NamedValue[] comments, bool keepCheckedOut) { return Call<CheckinResult>("checkin", items, comments, keepCheckedOut); }
        public VersionHistory getVersionHistory(Reference node) { return Call<VersionHistory>("getVersionHistory", node); }
        public void revertVersion(Reference node, string versionLabel) { Call<object>("revertVersion", node, versionLabel); }
    }

    public class ClassificationService : WebServiceClient
    {
        public CategoriesResult[] setCategories(Predicate items, AppliedCategory[] categories) { return Call<CategoriesResult[]>("setCategories", items, categories); }
    }

    public class DictionaryService : WebServiceClient
    {
        public ClassDefinition[] getClasses(ClassPredicate types, ClassPredicate aspects) { return Call<ClassDefinition[]>("getClasses", types, aspects); }
    }

    public class AdministrationService : WebServiceClient
    {
        public UserQueryResults queryUsers(UserFilter filter) { return Call<UserQueryResults>("queryUsers", filter); }
    }

    public class AuthenticationService : WebServiceClient
    {
        public AuthenticationResult startSession(string username, string password) { return Call<AuthenticationResult>("startSession", username, password); }
        public void endSession(string ticket) { Call<object>("endSession", ticket); }
    }
}
