/*
 * Wraps one Alfresco repository session for a Windows Forms client and answers repository queries
 * through two channels: the SOAP stubs from WebServiceFactory and plain HttpWebRequest calls to
 * REST service URLs built on EndPoint. Connect opens the session through AuthenticationUtils and
 * sets the isValid flag, which most other methods check first, throwing AlfrescoNetClientException
 * when it is false. REST calls append AuthenticationUtils.Ticket as alf_ticket. Path lookups build
 * a Lucene PATH query from slash-separated names, re-fetch the single matching node, and wrap it
 * in SpaceNode, DocumentNode or CategoryNode with this instance passed along. Failures are mostly
 * rethrown as AlfrescoNetClientException with a resource message, but two uuid lookups return null
 * instead.
 */
using System;
using System.Text;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Net;
using System.Net.Security;
using System.IO;
using Alfresco;
using Alfresco.WebServices;
using Newtonsoft.Json;
using System.Diagnostics;
using AlfrescoNetClient.Properties;

namespace AlfrescoNetClient
{
    /// <summary>
    /// Alfresco UI Client Object Model Sample Wrapper Class
    /// This is not meant as production reusable code.  It is simplistic and for instruction and sample only!
    /// </summary>
    public class AlfrescoNet : IDisposable
    {
        // Is there a valid connection to the repo
        private bool isValid = false;

        public void test()
        {
        }

        /// <summary>
        /// Is there a valid session open to the server?
        /// </summary>
        public bool IsValid
        {
            get { return isValid; }
            // The public setter changes only the local flag and contacts no server, and Connect
            // skips all of its work while the flag is true.
            set { isValid = value; }
        }

        /// <summary>
        /// Base address for each REST service URL in this class. Connect stores the url it was
        /// given here, and the REST methods append their service paths to it, for example EndPoint
        /// + "/service/api/classes".
        /// </summary>
        private string endPoint = "";

        /// <summary>
        /// The current server's address
        /// </summary>
        public string EndPoint
        {
            get { return endPoint; }
            // Setting EndPoint does not reconnect. It only changes the base for later REST calls
            // and for the reconnect attempt in SpaceFromPath.
            set { endPoint = value; }
        }

        /// <summary>
        /// Connect keeps these credentials. DownloadDoc uses them to start its own authentication
        /// session for a download ticket, and SpaceFromPath passes them back to Connect to reopen a
        /// session.
        /// </summary>
        private string username = "";
        private string password = "";

        /// <summary>
        /// Default Constructor
        /// </summary>
        public AlfrescoNet()
        {
            // nothing special to do here at this time
            Timeout = 180000;
        }

        /// <summary>
        /// Runs once for the type before its first use and adds a handler to the process-wide
        /// ServicePointManager callback. The rule therefore covers HTTPS requests made through
        /// ServicePointManager anywhere in the application domain, not just this wrapper's
        /// requests.
        /// </summary>
        static AlfrescoNet()
        {
            // Servers ssl certificate validation
            System.Net.ServicePointManager.ServerCertificateValidationCallback += delegate(object obj, System.Security.Cryptography.X509Certificates.X509Certificate certificate, System.Security.Cryptography.X509Certificates.X509Chain chain, System.Net.Security.SslPolicyErrors errors)
            {
                // A certificate passes only when the platform reported no SSL policy errors.
                // Because the handler is combined with +=, another handler added to the same
                // callback can decide the final result, since a multicast delegate returns the
                // last handler's value.
                return errors == SslPolicyErrors.None;
            };           
        }

        /// <summary>
        /// The current connection user account 
        /// </summary>
        public string UserName
        {
            get { return username; }
            set { username = value; }
        }

        /// <summary>
        /// The current connection users password
        /// </summary>
        public string Password
        {
            get { return password; }
            // Changing UserName or Password does not affect an open session. The values are read
            // later by DownloadDoc's ticket session and by the reconnect in SpaceFromPath.
            set { password = value; }
        }

        /// <summary>
        /// Request timeout in milliseconds. The constructor sets it to 180000, which is three
        /// minutes. The REST methods copy it into HttpWebRequest.Timeout, while the SOAP stub calls
        /// in this class never read it.
        /// </summary>
        public int Timeout
        {
            get;
            set;
        }


        /// <summary>
        /// Connect to a repository
        /// </summary>
        /// <param name="url">Server URL</param>
        /// <param name="userName">UserName Alias</param>
        /// <param name="pass">Password</param>
        /// <returns>True is the connection was a success</returns>
        public bool Connect(string url, string userName, string pass)
        {
            try
            {
                //For Alfresco standard authentication
                if (!isValid)
                {
                    // Reached only when no session is flagged. When the flag is already set,
                    // nothing is contacted, the new url, user and password are ignored, and
                    // Connect returns true. Switching servers therefore requires clearing the flag
                    // first, through Disconnect or IsValid.
                    isValid = false;
                    // Session state is held by AuthenticationUtils rather than by this object, and
                    // its ticket is what the REST methods later read through
                    // AuthenticationUtils.Ticket.
                    AuthenticationUtils.startSession(userName, pass, url);
                    // The flag is read back from AuthenticationUtils after the call. A session
                    // that did not validate leaves isValid false, and Connect then returns false
                    // without throwing.
                    isValid = AuthenticationUtils.IsSessionValid;
                    // The address and credentials are stored even when validation failed, so
                    // SpaceFromPath can later retry with them.
                    endPoint = url;
                    username = userName;
                    password = pass;
                }  
            }
            catch (Exception ex)
            {
                // Any exception raised while opening the session reaches the caller as msgConnect,
                // with the original exception attached as the inner exception.
                throw new AlfrescoNetClientException(Resource.msgConnect, ex);
            }

            return isValid;
        }

        /// <summary>
        /// Disconnect from the respository
        /// </summary>
        public void Disconnect()
        {
            // The server is asked to end the session only when AuthenticationUtils reports a live
            // one. Otherwise Disconnect only clears the local flag.
            if (AuthenticationUtils.IsSessionValid)
            {
                try
                {
                    // end the session
                    AuthenticationUtils.endSession();
                }
                catch (Exception ex)
                {
                    // An endSession failure is rethrown with the connect message. Because the
                    // throw leaves the method, isValid stays true in that case.
                    throw new AlfrescoNetClientException(Resource.msgConnect, ex);
                }
            }
            // The flag is cleared whether or not a server session existed. Most later calls then
            // throw msgNoConnection until Connect runs again.
            isValid = false;
        }

        /// <summary>
        /// Dowload a document from Alfresco to physical file
        /// </summary>
        /// <param name="doc">Document Node</param>
        /// <param name="folderPath">Physical location</param>
        public void DownloadDoc(DocumentNode doc, string folderPath)
        {
            // Both checks run before any network work and sit outside the try. A closed session or
            // a missing folder therefore fails with its own message rather than being rewrapped as
            // msgGetContent.
            if (!IsValid)
            {
                throw new AlfrescoNetClientException(Resource.msgNoConnection);
            }

            if (!Directory.Exists(folderPath))
            {
                throw new AlfrescoNetClientException(Resource.msgWrongPath);
            }

            try
            {
                //Get the Web Service stubs
                Store store = new Store();
                store.scheme = "workspace";
                store.address = "SpacesStore";
                RepositoryService repositoryService = WebServiceFactory.getRepositoryService();
                ContentService contentService = WebServiceFactory.getContentService();
                AuthenticationService authService = WebServiceFactory.getAuthenticationService();
                // A second authentication session is started with the stored credentials only to
                // obtain a ticket string. The content URL returned by the content service is
                // fetched over plain HTTP and needs that ticket appended as a query parameter.
                AuthenticationResult result = authService.startSession(username, password);
                string ticket = result.ticket;

                Reference parentReference = new Reference();
                parentReference.store = store;
                // The reference is rebuilt from the document's uuid and path but placed on the
                // workspace store built above.
                parentReference.uuid = doc.reference.uuid;
                parentReference.path = doc.reference.path;

                Predicate pred = new Predicate();
                // A Predicate whose Items hold a single Reference asks the service for exactly
                // that node.
                pred.Items = new object[] { parentReference };

                // Reads the content property named by Alfresco.Constants.PROP_CONTENT. Only the
                // url of the first Content entry is used below, so an empty array throws an index
                // exception that is wrapped as msgGetContent.
                Content[] contentArray = contentService.read(pred, Alfresco.Constants.PROP_CONTENT);

                // Use the .Net class HttpWebRequest to help download the content
                HttpWebRequest webRequest = WebRequest.Create(contentArray[0].url + "?ticket=" + ticket) as HttpWebRequest;
                // The response stream stays open while the file name is resolved below. The
                // response is closed only after the copy to disk has finished.
                HttpWebResponse response = (HttpWebResponse)webRequest.GetResponse();
                Stream stream = response.GetResponseStream();

                // The target file name comes from the node's PROP_NAME property. If the node has
                // no such property, nothing is appended and the file is written to folderPath
                // itself.
                for (int i = 0; i < doc.properties.Length; i++)
                {
                    if (doc.properties[i].name == Alfresco.Constants.PROP_NAME)
                    {
                        string fileName = doc.properties[i].value;
                        // Rejects any name that is not a bare file name. Path.GetFileName strips
                        // directory parts, so names like "..\a.txt" or "sub/a.txt" differ from its
                        // result, and "." and ".." are refused explicitly. This keeps the written
                        // file inside folderPath.
                        if (fileName != Path.GetFileName(fileName) || fileName == "." || fileName == "..")
                        {
                            throw new AlfrescoNetClientException(Resource.msgWrongPath);
                        }
                        // The name is appended with no separator, so the form of folderPath
                        // decides the result: C:\docs\ plus a.txt gives C:\docs\a.txt.
                        folderPath += fileName;
                    }
                }

                // FileMode.Create replaces an existing file of the same name. The using block
                // closes the file even if the copy throws.
                using (FileStream fileStream = new FileStream(folderPath, FileMode.Create, FileAccess.Write))
                {
                    // DocumentNode.CopyStreamWeb moves the downloaded bytes from the HTTP response
                    // stream into the open file.
                    DocumentNode.CopyStreamWeb(stream, fileStream);
                }
                response.Close();
            }
            catch (Exception ex)
            {
                // Any failure after the two checks is reported as msgGetContent with the original
                // exception as inner exception. This covers the service calls, the HTTP fetch,
                // file IO, and the msgWrongPath thrown for a bad name.
                throw new AlfrescoNetClientException(Resource.msgGetContent, ex);
            }
        }

        /// <summary>
        /// Get all paths to space based on a search filter string
        /// </summary>
        /// <param name="searchFolder">Search path filter</param>
        /// <returns>List of path</returns>
        public string[] GetSearchResult_PathFolders(string searchFolder)
        {
            if (!IsValid)
            {
                throw new AlfrescoNetClientException(Resource.msgNoConnection);
            }
            // Uri.EscapeDataString keeps spaces, ampersands and slashes in the filter inside the
            // query value. The session ticket is sent as the alf_ticket parameter.
            string url = EndPoint +
                         "/service/bulkfsimport/ajax/suggest/spaces.json?query=" + Uri.EscapeDataString(searchFolder) +
                         "&alf_ticket=" + AuthenticationUtils.Ticket;
            string responseFromServerValue = string.Empty;

            List<string> pathFolders = new List<string>();
            try
            {
                HttpWebRequest webRequest = WebRequest.Create(url) as HttpWebRequest;
                webRequest.Method = "GET";
                // KeepAlive is off, so each call opens a fresh connection, and the Timeout
                // property bounds how long GetResponse may wait.
                webRequest.KeepAlive = false;
                webRequest.Timeout = Timeout;

                webRequest.ContentType = "UTF-8";
             
                // A non-success HTTP status makes GetResponse throw a WebException, which the
                // catch below turns into msgError.
                Stream _response = webRequest.GetResponse().GetResponseStream();

                StreamReader _answer = new StreamReader(_response);
                responseFromServerValue = _answer.ReadToEnd();
                _answer.Close();

                // Folders info
                List<ObjectFolder> paths = new List<ObjectFolder>();
                // An empty body leaves paths empty, so the method returns an empty array instead
                // of failing.
                if (responseFromServerValue != String.Empty)
                {
                    // Extract the 'content list ' from the answer
                    int firstDelimiter = responseFromServerValue.IndexOf(':');
                    // The slice keeps what lies after the first ':' and before the last '}'. For a
                    // body {"k":[...]}, the first colon is at index 4 and the last brace is the
                    // final character, so only [...] remains, which is the array the list
                    // deserializer expects.
                    int lastDelimitator = responseFromServerValue.LastIndexOf('}');
                    // lastString runs from the last '}' to the end of the body, and its length is
                    // how much is cut from the tail. If the body has no '}', LastIndexOf gives -1,
                    // Substring throws, and the catch reports msgError.
                    string lastString = responseFromServerValue.Substring(lastDelimitator);
                    // When the first ':' is at index 0 or missing, the slice is skipped and the
                    // whole body goes to the deserializer unchanged.
                    if (firstDelimiter > 0 && lastDelimitator < responseFromServerValue.Length)
                    {
                        responseFromServerValue = responseFromServerValue.Substring(firstDelimiter + 1,
                                                                                    responseFromServerValue.Length -
                                                                                    firstDelimiter -
                                                                                    lastString.Length - 1);
                    }

                    // Each array element becomes an ObjectFolder whose path field is read below.
                    paths = JsonConvert.DeserializeObject<List<ObjectFolder>>(responseFromServerValue);
                }

                // Just to remove the base folder from the path
                if (paths.Count > 0)
                {
                    // The root space's name is needed to strip the leading root segment from each
                    // returned path. This extra web service round trip is made only when there are
                    // results.
                    SpaceNode root = GetSpaceRoot();
                    // The base folder name, to split the sub directories string
                    string baseFolderName = root.GetProperty(Alfresco.Constants.PROP_NAME);

                    
                    // The string values for the sub directory
                    string subDirectories;

                    foreach (ObjectFolder folder in paths)
                    {
                        // Get the sub directory(skipping the base directory)
                        subDirectories = folder.path;

                        //If the directory is the base root then show it with that name
                        //othrewise show the complete path from the beginning
                        if(subDirectories == "/" + baseFolderName)
                        {
                            // The root itself is listed by its bare name rather than as an empty
                            // string.
                            pathFolders.Add(baseFolderName);
                        }
                        else
                        {
                            // Everything after "/" + root name + "/" is kept. With root name
                            // "Company Home", "/Company Home/Sales/2020" becomes "Sales/2020". A
                            // path shorter than that prefix makes Substring throw, and the call
                            // fails with msgError.
                            pathFolders.Add(subDirectories.Substring(baseFolderName.Length + 2));
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Failures from the HTTP call, the slicing, JSON parsing or the root lookup all
                // arrive here. The msgNoConnection check sits outside the try and is not
                // rewrapped.
                throw new AlfrescoNetClientException(Resource.msgError, ex);
            }

            if (pathFolders.Count > 0)
            {
                // Sorting uses the default string comparer, so callers get the same order
                // regardless of the order the server returned.
                pathFolders.Sort();
            }

            return pathFolders.ToArray();
        }

        /// <summary>
        /// Get a list of all aspects
        /// </summary>
        /// <returns>Array of apsects names</returns>
        public string[] GetAllAspects()
        {
            if (!IsValid)
            {
                throw new AlfrescoNetClientException(Resource.msgNoConnection);
            }
            List<string> aspectNames = new List<string>();
            try
            {
                //Get the Web Service stubs
                DictionaryService dictionaryService = WebServiceFactory.getDictionaryService();

                // get all of the classes
                Alfresco.WebServices.ClassDefinition[] allClassDefs =
                    dictionaryService.getClasses(null, null);

                // loop through the aspects and collect their names
                foreach (Alfresco.WebServices.ClassDefinition classDef in allClassDefs)
                {
                    // getClasses(null, null) returns the dictionary's class definitions. Only
                    // those flagged isAspect are kept, by name, in the order the service returned
                    // them.
                    if (classDef.isAspect)
                    {
                        aspectNames.Add(classDef.name);
                    }
                }
            }
            catch (Exception ex)
            {
                throw new AlfrescoNetClientException(Resource.msgError, ex);
            }
            return aspectNames.ToArray();
        }

        /// <summary>
        /// Get a list of all content types
        /// </summary>
        /// <returns>List of objects type names</returns>
        public List<string> GetAllContentTypes()
        {
            if (!IsValid)
            {
                throw new AlfrescoNetClientException(Resource.msgNoConnection);
            }
            // The whole reply from this REST call is deserialized directly as a list, with none of
            // the slicing the other REST readers in this class apply.
            string url = EndPoint +
                  "/service/api/classes?alf_ticket=" + AuthenticationUtils.Ticket;
            string responseFromServerValue = string.Empty;

            List<string> types = new List<string>();

            List<ObjectContentType> listTypes = null;
            try
            {
                HttpWebRequest webRequest = WebRequest.Create(url) as HttpWebRequest;
                webRequest.Method = "GET";
                webRequest.KeepAlive = false;
                webRequest.Timeout = Timeout;
                webRequest.ContentType = "UTF-8";

                Stream _response = webRequest.GetResponse().GetResponseStream();

                StreamReader _answer = new StreamReader(_response);
                responseFromServerValue = _answer.ReadToEnd();
                _answer.Close();

                if (responseFromServerValue != String.Empty)
                {
                    listTypes =
                     JsonConvert.DeserializeObject<List<ObjectContentType>>(responseFromServerValue);
                }

                // An empty body or a JSON null leaves listTypes null, and that case and an empty
                // list both yield an empty result. Only each entry's name is kept, and duplicates
                // are not removed.
                if (listTypes != null && listTypes.Count > 0)
                {
                    foreach (ObjectContentType item in listTypes)
                    {
                        types.Add(item.name);
                    }
                }
            }
            catch (Exception ex)
            {
                throw new AlfrescoNetClientException(Resource.msgError, ex);
            }
            return types;
        }

        /// <summary>
        /// Get all categories in REST mode
        /// </summary>
        /// <param name="categoryPath">Path that represent the category</param>
        /// <returns>List of categories</returns>
        public List<ObjectCategory> GetRESTCategories(string categoryPath = "")
        {
            if (!IsValid)
            {
                throw new AlfrescoNetClientException(Resource.msgNoConnection);
            }
            // A non-empty path has its trailing slashes removed and one leading slash added, so
            // "A/B/" becomes "/A/B" and is appended after company_home. The empty default queries
            // company_home itself.
            if (categoryPath != "")
            {
                categoryPath = categoryPath.TrimEnd('/');
                categoryPath = "/" + categoryPath;
            }
            string url = EndPoint +
                  "/service/slingshot/doclib/categorynode/node/workspace/SpacesStore/company_home" + categoryPath +
                  "?alf_ticket=" + AuthenticationUtils.Ticket;
            string responseFromServerValue = string.Empty;

            List<ObjectCategory> categories = null;
            try
            {
                HttpWebRequest webRequest = WebRequest.Create(url) as HttpWebRequest;
                webRequest.Method = "GET";
                webRequest.KeepAlive = false;
                webRequest.Timeout = Timeout;

                webRequest.ContentType = "UTF-8";

                Stream _response = webRequest.GetResponse().GetResponseStream();

                StreamReader _answer = new StreamReader(_response);
                responseFromServerValue = _answer.ReadToEnd();
                _answer.Close();

                if (responseFromServerValue != String.Empty)
                {
                    // Extract the list from the answer
                    int firstDelimiter = responseFromServerValue.IndexOf("\"items\":");
                    // The key "items": is 8 characters long. The slice therefore begins 9
                    // characters after the match, one past the colon, and ends just before the
                    // last '}'. If the key is missing or found at index 0, the whole body is
                    // deserialized instead.
                    int lastDelimitator = responseFromServerValue.LastIndexOf('}');
                    string lastString = responseFromServerValue.Substring(lastDelimitator);
                    if (firstDelimiter > 0 && lastDelimitator < responseFromServerValue.Length)
                    {
                        // Worked through: with the match at index 1 and a body ending in one '}',
                        // the slice starts at index 10 and has length total minus 11. Its last
                        // character is therefore the one just before the final brace.
                        responseFromServerValue = responseFromServerValue.Substring(firstDelimiter + 1 + 8,
                                                                                    responseFromServerValue.Length -
                                                                                    firstDelimiter -
                                                                                    lastString.Length - 1 - 8);
                    }

                    // categories stays null for an empty body, so callers must handle a null
                    // return as well as an empty list.
                    categories = JsonConvert.DeserializeObject<List<ObjectCategory>>(responseFromServerValue);
                   
                }
                
            }
            catch (Exception ex)
            {
                throw new AlfrescoNetClientException(Resource.msgError, ex);
            }
            return categories;
        }

        /// <summary>
        /// Get all the Tags in the server
        /// </summary>
        /// <returns></returns>
        public ObjectTag[] GetAllTags()
        {
            if (!IsValid)
            {
                throw new AlfrescoNetClientException(Resource.msgNoConnection);
            }

            // Service to get all existing tags
            string url = EndPoint +
              "/service/api/tags/workspace/SpacesStore?alf_ticket=" + AuthenticationUtils.Ticket + "&details=true";
            string responseFromServerValue = string.Empty;
            // Starts as an empty list, so an empty body still produces an empty array.
            List<ObjectTag> jsonObjectTags = new List<ObjectTag>();
            try
            {
                HttpWebRequest webRequest = WebRequest.Create(url) as HttpWebRequest;
                webRequest.Method = "GET";
                webRequest.KeepAlive = false;
                webRequest.Timeout = Timeout;
                webRequest.ContentType = "UTF-8";
            
                Stream _response = webRequest.GetResponse().GetResponseStream();
                
                StreamReader _answer = new StreamReader(_response);
                responseFromServerValue = _answer.ReadToEnd();
                _answer.Close();
                if (responseFromServerValue != String.Empty)
                {
                    // Extract the list from the answer
                    int firstDelimiter = responseFromServerValue.IndexOf('[');
                    // Unlike the other readers, this slice runs from the first '[' through the
                    // first ']' inclusive. In {"data":[{"name":"a"}]} it keeps [{"name":"a"}].
                    int lastDelimitator = responseFromServerValue.IndexOf(']');
                    // With no '[' after the first character, the whole body is deserialized. With
                    // a '[' but no ']', the computed length is negative, Substring throws, and the
                    // call fails with msgError.
                    if (firstDelimiter > 0 && lastDelimitator < responseFromServerValue.Length)
                    {
                        responseFromServerValue =
                            responseFromServerValue.Substring(firstDelimiter, lastDelimitator - firstDelimiter + 1);
                    }

                    jsonObjectTags = JsonConvert.DeserializeObject<List<ObjectTag>>(responseFromServerValue);
                }
               
            }
            catch (Exception ex)
            {
                throw new AlfrescoNetClientException(Resource.msgError, ex);
            }
            return jsonObjectTags.ToArray();
        }

        /// <summary>
        /// Get the ref from the tag name
        /// </summary>
        /// <param name="tagName">Tag name</param>
        /// <returns>Id</returns>
        public string GetReferenceTagFromName(string tagName)
        {
            if (!IsValid)
            {
                throw new AlfrescoNetClientException(Resource.msgNoConnection);
            }
            string id = null;
            try
            {
                //Get the Web Service stubs
                Store store = new Store();
                store.scheme = "workspace";
                store.address = "SpacesStore";
                RepositoryService repositoryService = WebServiceFactory.getRepositoryService();

                // Tags are looked up as children of /cm:categoryRoot/cm:taggable in a Lucene PATH
                // query. ISO9075.encode escapes characters that cannot appear raw in a path
                // segment, so "my tag" becomes "my_x0020_tag".
                Query query = new Query();
                query.language = "lucene";
                query.statement =
                    "PATH:\"/cm:categoryRoot/cm:taggable/cm:" + ISO9075.encode(tagName) + "\"";
                QueryResult queryResult = repositoryService.query(store, query, false);

                // Each link of the chain is null-checked, so a missing result set or zero rows
                // returns null rather than throwing. With several rows, only the first node's id
                // is returned.
                if (queryResult != null && queryResult.resultSet != null && queryResult.resultSet.rows != null &&
                    queryResult.resultSet.rows.Length > 0)
                {
                    //Only one result is expected in practice.
                    id = queryResult.resultSet.rows[0].node.id;
                }
            }
            catch (Exception ex)
            {
                // Any service or query failure is reported as msgReferenceTag with the original
                // exception attached.
                throw new AlfrescoNetClientException(Resource.msgReferenceTag, ex);
            }
            return id;
        }

        /// <summary>
        /// Encode attribut name before storing
        /// </summary>
        /// <param name="s">String to convert</param>
        /// <returns>Encoded name</returns>
        private string Encode(string s)
        {
            string outstr = "";

            foreach (char c in s)
            {
                // Each character above 127, meaning everything outside 7-bit ASCII, becomes one
                // underscore, so "Café" becomes "Caf_" and the length is unchanged. A surrogate
                // pair counts as two chars and therefore gives two underscores.
                if (c > 127)
                {
                    outstr += '_';
                }
                else
                {
                    outstr += c;
                }
            }

            return outstr;
        }

        /// <summary>
        /// Create a tag
        /// </summary>
        /// <param name="tagName">Tag name</param>
        /// <returns>Tag local name</returns>
        public string CreateTag(string tagName)
        {
            if (!IsValid)
            {
                throw new AlfrescoNetClientException(Resource.msgNoConnection);
            }
      
            // Service to create a tags
            string url = EndPoint + "/service/api/tags/workspace/SpacesStore?alf_ticket=" +
                         AuthenticationUtils.Ticket;
            string responseFromServerValue = string.Empty;
            string alfLocalName = null;
            try
            {
                HttpWebRequest webRequest = WebRequest.Create(url) as HttpWebRequest;
                webRequest.Method = "POST";
                webRequest.KeepAlive = false;
                webRequest.Timeout = Timeout;

                webRequest.Headers.Add("Accept-Language", "en-us");
                // The body below is JSON, so the content type declares application/json with UTF-8
                // to match the bytes produced from it.
                webRequest.ContentType = "application/json; charset=UTF-8";

                string eol = "\r\n";

                // JsonConvert.ToString returns the tag name as a quoted, escaped JSON string, so
                // quotes or backslashes in a name cannot break the object. The object sits between
                // two CRLF line breaks.
                var body = new StringBuilder();
                body.Append(eol);
                body.Append("{ \"name\" : "+JsonConvert.ToString(tagName)+"}");
                body.Append(eol);

                //bodyAsBytes will be our Request BODY
                byte[] bodyAsBytes = Encoding.UTF8.GetBytes(body.ToString());
                // ContentLength must equal the number of bytes written, so it comes from the UTF-8
                // byte count rather than the character count. A name containing "é" adds two bytes
                // for that one character.
                webRequest.ContentLength = bodyAsBytes.Length;
                // The bytes are copied into a buffer of exactly ContentLength bytes, and that
                // buffer is what gets written to the request stream.
                var contentAsBytes = new byte[webRequest.ContentLength];
                int offset = 0;
                Array.Copy(bodyAsBytes, 0, contentAsBytes, offset, bodyAsBytes.Length);
                offset += bodyAsBytes.Length;

                //Post it
                Stream requestStream = webRequest.GetRequestStream();
                // The request stream is closed before GetResponse, which sends the finished
                // request and waits for the reply.
                requestStream.Write(contentAsBytes, 0, contentAsBytes.Length);
                requestStream.Flush();
                requestStream.Close();

                Stream _response = webRequest.GetResponse().GetResponseStream();

                StreamReader _answer = new StreamReader(_response);
                responseFromServerValue = _answer.ReadToEnd();
                _answer.Close();
                
                // get ref from response
                int firstDelimiter = responseFromServerValue.IndexOf("SpacesStore/");
                if (firstDelimiter >= 0)
                {
                    alfLocalName = responseFromServerValue.Substring(firstDelimiter + 12);
                    firstDelimiter = alfLocalName.IndexOf('"');
                    // A quote at position 0, or no quote at all, leaves the whole remainder as the
                    // result. If "SpacesStore/" is absent, the method returns null.
                    if (firstDelimiter > 0)
                    {
                        alfLocalName = alfLocalName.Substring(0, firstDelimiter);
                    }
                }
            }
            catch (Exception ex)
            {
                // The tag name is added to the message so the user can see which tag failed.
                throw new AlfrescoNetClientException(Resource.msgCreateTag + " " + tagName, ex);
            }
            return alfLocalName;
        }

        /// <summary>
        /// Import from file system to Alfresco
        /// </summary>
        /// <param name="folderPathStructure">Path for the folder structure to import</param>
        /// <param name="destinationSpace">Destination space</param>
        /// <returns></returns>
        public bool BulkImport(string folderPathStructure, SpaceNode destinationSpace)
        {
            bool result = false;
            // Bulk import test
            if (!IsValid)
            {
                throw new AlfrescoNetClientException(Resource.msgNoConnection);
            }

            string url = EndPoint +
                         "/service/bulkfsimport/initiate?alf_ticket=" + AuthenticationUtils.Ticket;
            // The import target is this fixed repository path. Only the source directory comes
            // from the caller.
            string targetPath = "/Company Home/Test/Test1";

            try
            {
                HttpWebRequest webRequest = WebRequest.Create(url) as HttpWebRequest;
                webRequest.Method = "POST";
                webRequest.KeepAlive = false;
                webRequest.Timeout = Timeout;

                webRequest.Headers.Add("Accept-Language", "en-us");
                webRequest.ContentType = "text/html; charset=UTF-8";

                string eol = "\r\n";

                var body = new StringBuilder();
                body.Append(eol);
                // The body holds two separate JSON objects, each on its own line with a blank line
                // between them. The first carries the caller's source directory, escaped by
                // JsonConvert.ToString, and the second carries the fixed target path.
                body.Append("{ \"sourceDirectory\" : " + JsonConvert.ToString(folderPathStructure) + "}");
                body.Append(eol);
                body.Append(eol);
                body.Append("{ \"targetPath\" : \"" + targetPath + "\"}");
                body.Append(eol);

                //bodyAsBytes will be our Request BODY
                byte[] bodyAsBytes = Encoding.UTF8.GetBytes(body.ToString());
                // As in CreateTag, the length comes from the UTF-8 byte count so it matches the
                // bytes actually written.
                webRequest.ContentLength = bodyAsBytes.Length;
                var contentAsBytes = new byte[webRequest.ContentLength];
                int offset = 0;
                Array.Copy(bodyAsBytes, 0, contentAsBytes, offset, bodyAsBytes.Length);
                offset += bodyAsBytes.Length;

                //Post it
                Stream requestStream = webRequest.GetRequestStream();
                requestStream.Write(contentAsBytes, 0, contentAsBytes.Length);
                requestStream.Flush();
                requestStream.Close();

                Stream _response = webRequest.GetResponse().GetResponseStream();

                StreamReader _answer = new StreamReader(_response);
                // The reply is read to the end and discarded. Reaching this point without an
                // exception is what sets result to true, so a non-success HTTP status thrown by
                // GetResponse ends as msgBulkImportFailed.
                _answer.ReadToEnd();
                _answer.Close();
                result = true;
            }
            catch (Exception ex)
            {
                throw new AlfrescoNetClientException(Resource.msgBulkImportFailed, ex);
            }
            // The method either returns true or throws. It never returns false.
            return result;
        }

        /// <summary>
        /// Recuperate the property aspect
        /// </summary>
        /// <param name="aspect">Aspect's name</param>
        /// <returns>Rerurn all the propertie with associated deafault value</returns>
        public KeyValuePair<string, string>[] GetPropertiesAspect(string aspect)
        {
            if (!IsValid)
            {
                throw new AlfrescoNetClientException(Resource.msgNoConnection);
            }
        List<KeyValuePair<string, string>> listProperties = new List<KeyValuePair<string, string>>();
            try
            {
                //Get the Web Service stubs
                DictionaryService dictionaryService = WebServiceFactory.getDictionaryService();

                // get all of the classes
                Alfresco.WebServices.ClassDefinition[] allClassDefs =
                    dictionaryService.getClasses(null, null);

                // loop through the aspects and collect the properties
                foreach (Alfresco.WebServices.ClassDefinition classDef in allClassDefs)
                {
                    // A definition matches only if it is an aspect and its name equals the
                    // argument exactly, with case sensitivity. The loop stops at the first match,
                    // and with no match the result is an empty array.
                    if (classDef.isAspect && classDef.name == aspect)
                    {
                        for (int i = 0; i < classDef.properties.Length; i++)
                        {
                            // Each pair is a property's name and the default value the dictionary
                            // service reports for it, kept in the order of classDef.properties.
                            KeyValuePair<string, string> newAttribut = 
                                new KeyValuePair<string, string>(classDef.properties[i].name, classDef.properties[i].defaultValue);
                            listProperties.Add(newAttribut);
                        }
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                throw new AlfrescoNetClientException(Resource.msgError, ex);
            }
            
            return listProperties.ToArray();
        }
        /// <summary>
        /// Get all the users on the server
        /// </summary>
        /// <returns>List of persons info</returns>
        public Person[] GetAllUsers()
        {
            if (!IsValid)
            {
                throw new AlfrescoNetClientException(Resource.msgNoConnection);
            }
            List<Person> listUsers = new List<Person>();
            try
            {
                //Get the Web Service stubs
                AdministrationService administrationService = WebServiceFactory.getAdministrationService();
                UserFilter userFilter = new UserFilter();
                // The filter carries an empty user name, and every row the query returns is
                // converted to a Person below.
                userFilter.userName = "";
                UserQueryResults results = administrationService.queryUsers(userFilter);
               
                UserDetails[] details = results.userDetails;
                foreach (UserDetails user in details)
                {
                    string email = "";
                    string firstName = "";
                    string lastName = "";
                    string _name = "";
                    // Property names arrive with a namespace in braces, and only the text after
                    // the last '}' is compared, so "{ns}email" matches "email". A name with no '}'
                    // is compared whole, because LastIndexOf gives -1 and Substring then starts at
                    // 0.
                    foreach (NamedValue info in user.properties)
                    {
                        if (info.name.Substring(info.name.LastIndexOf('}') + 1).Equals("name"))
                        {
                            _name = info.value;
                        }
                        else if (info.name.Substring(info.name.LastIndexOf('}') + 1).Equals("email"))
                        {
                            email = info.value;
                        }
                        else if (info.name.Substring(info.name.LastIndexOf('}') + 1).Equals("lastName"))
                        {
                            lastName = info.value;
                        }else if(info.name.Substring(info.name.LastIndexOf('}') + 1).Equals("firstName"))
                        {
                            firstName = info.value;
                        }
                    }
                    // Fields the server did not send stay as empty strings rather than null.
                    // Arguments are passed in the order user name, name, first name, last name,
                    // email.
                    Person p = new Person(user.userName,_name,firstName,lastName,email);
                    listUsers.Add(p);
                }

            }
            catch (Exception ex)
            {
                throw new AlfrescoNetClientException(Resource.msgError, ex);
            }
            return listUsers.ToArray();
        }
        /// <summary>
        /// Retrieve the content root node
        /// </summary>
        /// <returns>Content root space</returns>
        public SpaceNode GetSpaceRoot()
        {
            if (!IsValid)
            {
                throw new AlfrescoNetClientException(Resource.msgNoConnection);
            }
            SpaceNode spaceRoot = null;
            try
            {
                //Get the Web Service stubs
                Store store = new Store();
                store.scheme = "workspace";
                store.address = "SpacesStore";
                RepositoryService repositoryService = WebServiceFactory.getRepositoryService();

                Alfresco.WebServices.Reference root = new Alfresco.WebServices.Reference();
                root.store = store;
                // uuid is null, so the node is resolved by path alone, and /app:company_home is
                // the company home space.
                root.uuid = null;
                // The standard repository name root name
                root.path = "/app:company_home";

                Predicate predicate = new Predicate();
                // Using the object as parameter
                predicate.Items = new object[] { root };

	            // Get the current root node
                Alfresco.WebServices.Node[] rootNodes = repositoryService.get(predicate);
                // Anything other than exactly one node leaves spaceRoot null.
                if (rootNodes.Length == 1)
                {
                    spaceRoot = new SpaceNode(this, rootNodes[0]);
                }

            }
            catch (Exception ex)
            {
                throw new AlfrescoNetClientException(Resource.msgError, ex);
            }
            return spaceRoot;
        }

        /// <summary>
        /// Get a space using it's path from content root
        /// </summary>
        /// <param name="path">Aplication file structure(/apple/git)</param>
        /// <returns></returns>
        public SpaceNode SpaceFromPath(string path)
        {
            // Unlike the other lookups, a closed session here triggers one reconnect with the
            // stored address and credentials. An exception from Connect becomes msgNoConnection.
            if (!IsValid)
            {
                try
                {
                    Connect(endPoint, username, password);
                }
                catch
                {
                    throw new AlfrescoNetClientException(Resource.msgNoConnection);
                }
            }
            SpaceNode spaceNode = null;
            try
            {
                //Get the Web Service stubs
                Store store = new Store();
                store.scheme = "workspace";
                store.address = "SpacesStore";
                RepositoryService repositoryService = WebServiceFactory.getRepositoryService();

                Query query = new Query();
                query.language = "lucene";
                // The query is anchored at company home, and the closing quote is added only after
                // all segments are appended.
                query.statement =
                    "PATH:\"/app:company_home";


                //if query dir is Company Home (empty), then look only in Company Home
                //Otherwise it will be default value.
                if (path == "" || path == "Company Home")
                {
                    // An empty path or the literal "Company Home" adds nothing, so the query
                    // targets company home itself.
                    query.statement += "";
                }
                else
                {
                    string[] sep = { "/" };
                    string[] arrTokens;
                    // Splitting drops empty pieces, so leading, trailing or doubled slashes create
                    // no empty segments: "/Sites//team/" yields Sites and team.
                    arrTokens = path.Split(sep, StringSplitOptions.RemoveEmptyEntries);
                    foreach (string dir in arrTokens)
                    {
                        // Four display names map to fixed app: names, matched exactly and
                        // case-sensitively, and every other segment becomes an encoded cm: name.
                        // "Sites/team/Docs" gives
                        // PATH:"/app:company_home/app:sites/cm:team/cm:Docs".
                        if (dir == "Data Dictionary")
                            query.statement += "/app:dictionary";
                        else if (dir == "Guest Home")
                            query.statement += "/app:guest_home";
                        else if (dir == "User Homes")
                            query.statement += "/app:user_homes";
                        else if (dir == "Sites")
                            query.statement += "/app:sites";
                        else
                            query.statement += "/cm:" + ISO9075.encode(dir);
                        
                    }
                }
               
                query.statement += "\"";
                QueryResult queryResult = repositoryService.query(store, query, false);

                if (queryResult != null && queryResult.resultSet != null && queryResult.resultSet.rows != null &&
                    queryResult.resultSet.rows.Length > 0)
                {
                    //Only one result is expected in practice.
                    ResultSetRowNode resultSetRowNode = queryResult.resultSet.rows[0].node;
                    // Zero rows and several rows both give null. Only a single row leads to the
                    // second lookup.
                    if (queryResult.resultSet.rows.Length == 1)
                    {
                        Alfresco.WebServices.Reference root = new Alfresco.WebServices.Reference();
                        root.store = store;
                        // The second call fetches the full node by the row's uuid for the
                        // SpaceNode wrapper. The company home path is set alongside the uuid.
                        root.uuid = resultSetRowNode.id;
                        // The standard repository name root name
                        root.path = "/app:company_home";

                        Predicate predicate = new Predicate();
                        // Using the object as parameter
                        predicate.Items = new object[] { root };

                        // Get the current root node
                        Alfresco.WebServices.Node[] rootNodes = repositoryService.get(predicate);
                        if (rootNodes.Length == 1)
                        {
                            spaceNode = new SpaceNode(this, rootNodes[0]);
                        }
                    }
                }
      
            }
            catch (Exception ex)
            {
                throw new AlfrescoNetClientException(Resource.msgError, ex);
            }
            return spaceNode;
        }

        /// <summary>
        /// Get a space using a reference object
        /// </summary>
        /// <param name="reference">Alfresco server reference object</param>
        /// <returns></returns>
        public SpaceNode FromReference(Alfresco.WebServices.Reference reference)
        {
            if (!IsValid)
            {
                throw new AlfrescoNetClientException(Resource.msgNoConnection);
            }
            SpaceNode spaceNode = null;
            try
            {
                //Get the Web Service stubs
                Store store = new Store();
                store.scheme = "workspace";
                store.address = "SpacesStore";
                RepositoryService repositoryService = WebServiceFactory.getRepositoryService();
                ContentService contentService = WebServiceFactory.getContentService();
                AuthoringService authoringService = WebServiceFactory.getAuthoringService();

                Predicate predicate = new Predicate();
                // The caller's reference is passed unchanged, so its own store and uuid decide
                // which node is fetched.
                predicate.Items =  new object[] { reference };

                // Get the current root node
                Alfresco.WebServices.Node[] rootNodes = repositoryService.get(predicate);
                // Unlike the path and uuid lookups, any non-empty result is accepted here, and the
                // first node is wrapped.
                if (rootNodes != null && rootNodes.Length > 0)
                {
                    spaceNode = new SpaceNode(this, rootNodes[0]);

                }

            }
            catch (Exception ex)
            {
                throw new AlfrescoNetClientException(Resource.msgError, ex);
            }
            return spaceNode;
        }

        /// <summary>
        /// Get a document using it's path from content root
        /// </summary>
        /// <param name="path">Aplication file structure(/apple/git)</param>
        /// <returns></returns>
        public DocumentNode DocumentFromPath(string path)
        {
            // A closed session fails immediately here. Only SpaceFromPath attempts a reconnect.
            if (!IsValid)
            {
                throw new AlfrescoNetClientException(Resource.msgNoConnection);
            }
            DocumentNode documentNode = null;
            try
            {
                //Get the Web Service stubs
                Store store = new Store();
                store.scheme = "workspace";
                store.address = "SpacesStore";
                RepositoryService repositoryService = WebServiceFactory.getRepositoryService();

                Query query = new Query();
                query.language = "lucene";
                query.statement =
                    "PATH:\"/app:company_home";


                //if query dir is Company Home (empty), then look only in Company Home
                //Otherwise it will be default value.
                if (path == "" || path == "Company Home")
                {
                    query.statement += "";
                }
                else
                {
                    string[] sep = { "/" };
                    string[] arrTokens;
                    arrTokens = path.Split(sep, StringSplitOptions.RemoveEmptyEntries);
                    foreach (string dir in arrTokens)
                    {
                        // Only "Data Dictionary" gets a fixed app: name here. "Sites", "User
                        // Homes" and "Guest Home" are encoded as ordinary cm: names, unlike in
                        // SpaceFromPath.
                        if (dir == "Data Dictionary")
                            query.statement += "/app:dictionary";
                        else
                            query.statement += "/cm:" + ISO9075.encode(dir);
                    }
                }

                query.statement += "\"";
                QueryResult queryResult = repositoryService.query(store, query, false);

                if (queryResult != null && queryResult.resultSet != null && queryResult.resultSet.rows != null &&
                    queryResult.resultSet.rows.Length > 0)
                {
                    //Only one result is expected in practice.
                    ResultSetRowNode resultSetRowNode = queryResult.resultSet.rows[0].node;
                    // The same single-row rule as SpaceFromPath applies, but the node is wrapped
                    // as a DocumentNode.
                    if (queryResult.resultSet.rows.Length == 1)
                    {
                        Alfresco.WebServices.Reference root = new Alfresco.WebServices.Reference();
                        root.store = store;
                        root.uuid = resultSetRowNode.id;
                        // The standard repository name root name
                        root.path = "/app:company_home";

                        Predicate predicate = new Predicate();
                        // Using the object as parameter
                        predicate.Items = new object[] { root };

                        // Get the current root node
                        Alfresco.WebServices.Node[] rootNodes = repositoryService.get(predicate);
                        if (rootNodes.Length == 1)
                        {
                            documentNode = new DocumentNode(this, rootNodes[0]);
                        }
                    }
                }
                
            }
            catch (Exception ex)
            {
                throw new AlfrescoNetClientException(Resource.msgError, ex);
            }
            return documentNode;
        }

        /// <summary>
        /// Get a document using it's uuid
        /// </summary>
        /// <param name="uuid">Repository uuid</param>
        /// <returns></returns>
        public DocumentNode DocumentFromUuid(string uuid)
        {
            if (!IsValid)
            {
                throw new AlfrescoNetClientException(Resource.msgNoConnection);
            }
            DocumentNode documentNode = null;
            
            //Get the Web Service stubs
            Store store = new Store();
            // The store, the stubs and the reference are built before the try. A failure while
            // creating the stubs therefore reaches the caller as the original exception rather
            // than as msgError.
            store.scheme = "workspace";
            store.address = "SpacesStore";
            RepositoryService repositoryService = WebServiceFactory.getRepositoryService();
            ContentService contentService = WebServiceFactory.getContentService();
            AuthoringService authoringService = WebServiceFactory.getAuthoringService();

            Alfresco.WebServices.Reference reference = new Alfresco.WebServices.Reference();
            reference.store = store;
            reference.uuid = uuid;
            // The reference carries both the given uuid and the company home path.
            reference.path = "/app:company_home";

            try
            {

                Predicate predicate = new Predicate();
                predicate.Items = new object[] { reference };

                // Get the current root node
                Alfresco.WebServices.Node[] rootNodes = repositoryService.get(predicate);
                // A null result, or anything other than exactly one node, leaves documentNode
                // null.
                if (rootNodes != null && rootNodes.Length == 1)
                {
                    documentNode = new DocumentNode(this, rootNodes[0]);
                }
            }
            catch (Exception ex)
            {
                throw new AlfrescoNetClientException(Resource.msgError, ex);
            }
            return documentNode;
        }

        /// <summary>
        /// Output message exception to msgbox for debugin
        /// </summary>
        /// <param name="ex">Exception</param>
        public static string GetExceptionMessage(Exception ex)
        {
            string msg = "";
            string trace = "";
            // Walks the InnerException chain from outermost to innermost. An
            // AlfrescoNetClientException wrapping a WebException lists the wrapper's message
            // first, and each message is followed by a separator line.
            while (ex != null)
            {
                msg = msg + ex.Message + "\r\n----------------------!!!\r\n";
                trace = trace + ex.StackTrace + "\r\n---------------\r\n";
                ex = ex.InnerException;
            }

            // Messages and stack traces are shown together in a modal box that blocks until
            // dismissed. Only the messages are returned.
            MessageBox.Show(msg + "\r\nStack:\r\n" + trace);
            return msg;
        }

        /// <summary>
        /// Retrieve the content categories root node
        /// </summary>
        /// <returns>Content root category</returns>
        public CategoryNode GetCategoryRoot()
        {
            if (!IsValid)
            {
                throw new AlfrescoNetClientException(Resource.msgNoConnection);
            }

            CategoryNode rootCategory = null;
            try
            {
                //Get the Web Service stubs
                Store store = new Store();
                store.scheme = "workspace";
                store.address = "SpacesStore";
                RepositoryService repositoryService = WebServiceFactory.getRepositoryService();

                Alfresco.WebServices.Reference root = new Alfresco.WebServices.Reference();
                root.store = store;
                // Resolved by path alone. The general classification node under /cm:categoryRoot
                // is also the base that CategoryFromPath and CategoryFromUuid use.
                root.uuid = null;
                // The standard repository name root name
                root.path = "/cm:categoryRoot/cm:generalclassifiable";

                Predicate predicate = new Predicate();
                // Using the object as parameter
                predicate.Items = new object[] { root };

                // Get the current root node
                Alfresco.WebServices.Node[] rootNodes = repositoryService.get(predicate);
                if (rootNodes.Length == 1)
                {
                    rootCategory = new CategoryNode(this, rootNodes[0]);
                }

            }
            catch (Exception ex)
            {
                throw new AlfrescoNetClientException(Resource.msgError, ex);
            }
            return rootCategory;
        }

        /// <summary>
        /// Get a category node from it's path using lucene query(web service) an then rest api
        /// </summary>
        /// <param name="path">Complete path in the category structure</param>
        /// <returns>A CategoryNode representing this path</returns>
        public CategoryNode CategoryFromPath(string path)
        {
            if (!IsValid)
            {
                throw new AlfrescoNetClientException(Resource.msgNoConnection);
            }
            CategoryNode categoryNode = null;
            try
            {
                //Get the Web Service stubs
                Store store = new Store();
                store.scheme = "workspace";
                store.address = "SpacesStore";
                RepositoryService repositoryService = WebServiceFactory.getRepositoryService();

                Query query = new Query();
                query.language = "lucene";
                // Segments are appended under the general classification root, each as an encoded
                // cm: name with no special names. "Region/Europe" gives
                // PATH:"/cm:categoryRoot/cm:generalclassifiable/cm:Region/cm:Europe".
                query.statement =
                    "PATH:\"/cm:categoryRoot/cm:generalclassifiable";


                //if query dir is Category Home (empty), then look only in Category Home
                //Otherwise it will be default value.
                if (path == "" || path == "Category Home")
                {
                    // An empty path or the literal "Category Home" targets the classification root
                    // itself.
                    query.statement += "";
                }
                else
                {
                    string[] sep = { "/" };
                    string[] arrTokens;
                    arrTokens = path.Split(sep, StringSplitOptions.RemoveEmptyEntries);
                    for (int i = 0; i < arrTokens.Length; i++)
                    {
                        query.statement += "/cm:" + ISO9075.encode(arrTokens[i]);
                    }
                }

                query.statement += "\"";
                QueryResult queryResult = repositoryService.query(store, query, false);

                if (queryResult != null && queryResult.resultSet != null && queryResult.resultSet.rows != null &&
                    queryResult.resultSet.rows.Length > 0)
                {
                    //Only one result is expected in practice.
                    ResultSetRowNode resultSetRowNode = queryResult.resultSet.rows[0].node;
                    if (queryResult.resultSet.rows.Length == 1)
                    {
                        Alfresco.WebServices.Reference root = new Alfresco.WebServices.Reference();
                        root.store = store;
                        root.uuid = resultSetRowNode.id;
                        // The standard repository name root name
                        root.path = "/cm:categoryRoot/cm:generalclassifiable";

                        Predicate predicate = new Predicate();
                        // Using the object as parameter
                        predicate.Items = new object[] { root };

                        // Get the current root node
                        Alfresco.WebServices.Node[] rootNodes = repositoryService.get(predicate);
                        if (rootNodes.Length == 1)
                        {
                            categoryNode = new CategoryNode(this, rootNodes[0]);
                        }
                    }
                }

            }
            catch
            {
                // Every failure here, including network errors, is reported as msgWrongPath, and
                // the original exception is not attached.
                throw new AlfrescoNetClientException(Resource.msgWrongPath);
            }
            return categoryNode;
        }

        /// <summary>
        /// Get a category from its uuid
        /// </summary>
        /// <param name="uuid">Unique id</param>
        /// <returns>Category node corresponding to uuid</returns>
        public CategoryNode CategoryFromUuid(string uuid)
        {
            if (!IsValid)
            {
                throw new AlfrescoNetClientException(Resource.msgNoConnection);
            }
            CategoryNode categoryNode = null;
            try
            {
                //Get the Web Service stubs
                Store store = new Store();
                store.scheme = "workspace";
                store.address = "SpacesStore";
                RepositoryService repositoryService = WebServiceFactory.getRepositoryService();
                ContentService contentService = WebServiceFactory.getContentService();
                AuthoringService authoringService = WebServiceFactory.getAuthoringService();

                Alfresco.WebServices.Reference reference = new Alfresco.WebServices.Reference();
                reference.store = store;
                reference.uuid = uuid;
                reference.path = "/cm:categoryRoot/cm:generalclassifiable";

                Predicate predicate = new Predicate();
                predicate.Items = new object[] { reference };

                // Get the current root node
                Alfresco.WebServices.Node[] rootNodes = repositoryService.get(predicate);
                if (rootNodes != null && rootNodes.Length == 1)
                {
                    categoryNode = new CategoryNode(this, rootNodes[0]);
                }
            }
            catch
            {
                // Exceptions are swallowed and turned into null, so a null return can mean either
                // no such node or a failed call. Only the connection check above still throws.
                return null;
            }
            return categoryNode;
        }

        /// <summary>
        /// Get a space from its uuid
        /// </summary>
        /// <param name="uuid">Unique id</param>
        /// <returns>Space node corresponding to uuid</returns>
        public SpaceNode SpaceFromUuid(string uuid)
        {
            if (!IsValid)
            {
                throw new AlfrescoNetClientException(Resource.msgNoConnection);
            }
            SpaceNode spaceNode = null;
            try
            {
                //Get the Web Service stubs
                Store store = new Store();
                store.scheme = "workspace";
                store.address = "SpacesStore";
                RepositoryService repositoryService = WebServiceFactory.getRepositoryService();
                ContentService contentService = WebServiceFactory.getContentService();
                AuthoringService authoringService = WebServiceFactory.getAuthoringService();

                Alfresco.WebServices.Reference reference = new Alfresco.WebServices.Reference();
                reference.store = store;
                reference.uuid = uuid;
                // The uuid is paired with the company home path, as in DocumentFromUuid.
                reference.path = "/app:company_home";

                Predicate predicate = new Predicate();
                predicate.Items = new object[] { reference };

                // Get the current root node
                Alfresco.WebServices.Node[] rootNodes = repositoryService.get(predicate);
                if (rootNodes != null && rootNodes.Length == 1)
                {
                    spaceNode = new SpaceNode(this, rootNodes[0]);
                }
            }
            catch
            {
                // As in CategoryFromUuid, a failed call and a missing node both return null.
                return null;
            }
            return spaceNode;
        }
        /// <summary>
        /// Search in a parent node with a lucene query
        /// By name all text
        /// </summary>
        /// <param name="spaceParent">SpaceNode from where the search will take place</param>
        /// <param name="searchText">Text to search</param>
        /// <param name="searchCriteriaText">Search criteria(ALL, NAME)</param>
        /// <returns>List of node found</returns>
        public Alfresco.WebServices.Node[] SearchNodes(SpaceNode spaceParent,string searchText, string searchCriteriaText)
        {
            if (!IsValid)
            {
                throw new AlfrescoNetClientException(Resource.msgNoConnection);
            }
            
            Alfresco.WebServices.Node[] nodes = null;
            try
            {
                //Get the Web Service stubs
                RepositoryService repositoryService = WebServiceFactory.getRepositoryService();

                Store store = new Store();
                store.scheme = "workspace";
                store.address = "SpacesStore";
                // The root is fetched only so its path can be compared with spaceParent's. If
                // GetSpaceRoot returns null, reading its reference throws and the search fails
                // with msgSearchError.
                SpaceNode contentRoot = GetSpaceRoot();

	            //Query to obain all children of the content root folder
	            Query query = new Query();
                query.language = "lucene";
                // The default scope is every descendant of company home, at any depth.
                query.statement =
                    "PATH:\"//app:company_home//*\"";
	            //If a space is selected, search in it instead
	            if (spaceParent.reference.path != contentRoot.reference.path)
	            {
		            // Any space other than the root replaces the scope with all descendants of
		            // that space's stored path.
		            query.statement = "PATH:\"/"+ spaceParent.reference.path+"//*\"";
	            }

	            //No text was written so throw an error
	            if (searchText == "")
                {
                    // This throw is inside the try, so the caller receives msgSearchError with
                    // msgMissingSearchText as its inner exception.
                    throw new AlfrescoNetClientException(Resource.msgMissingSearchText);
	            }
	            // Backslashes and double quotes are escaped so the text stays inside its quoted phrase.
	            searchText = searchText.Replace("\\", "\\\\").Replace("\"", "\\\"");

	            //If text settle only return objects that match the text
	            if (searchCriteriaText == "ALL")
	            {
		            // The "ALL" criterion ORs four clauses over the TEXT and ALL fields, both
		            // exact and wrapped in '*' wildcards, so "report" also tries "*report*".
		            query.statement += " AND (TEXT:\""+searchText+"\" OR ALL:\""+searchText+"\" OR "+
								           "TEXT:\"*"+searchText+"*\" OR ALL:\"*"+searchText+"*\")";
	            }
	            else
	            {
		            //If name settle only return objects with a name that matches the text
		            string []arr = searchCriteriaText.Split(':');
		            if (arr.Length > 0)
		            {
			            // Any other criterion must have the form prefix:local, such as "cm:name",
			            // which becomes AND @cm\:name:"text" with the colon inside the property
			            // name escaped for Lucene. A criterion without ':' gives a one-element
			            // array, arr[1] throws, and the search fails with msgSearchError.
			            query.statement += " AND @"+arr[0]+"\\:"+arr[1]+":\""+searchText+"\"";
		            }
	            }
                // Here the predicate carries a store and a query instead of references, with the
                // first item slot left null. Whatever get returns is passed back to the caller
                // unchanged.
                Predicate predicate = new Predicate();
                // Using the object as parameter
                predicate.Items = new object[] { null, store, query };

                // Get the matching nodes
                nodes = repositoryService.get(predicate);

            }
            catch (Exception ex)
            {
                throw new AlfrescoNetClientException(Resource.msgSearchError, ex);
            }
            return nodes;
        }

        #region IDisposable Members
        /// <summary>
        /// End Session on Object Dispose
        /// </summary>
        public void Dispose()
        {
            // We are done, end the session
            if (isValid)
            {
                // The session is ended only when the local flag is set. An exception from
                // endSession is not caught and escapes Dispose.
                AuthenticationUtils.endSession();
            }
        }
        #endregion

    }

}
