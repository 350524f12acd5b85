using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using System.Net;
using System.Security.Cryptography.X509Certificates;
using AlfrescoNetClient;
using Alfresco;
using Alfresco.WebServices;
using Microsoft.Win32;
using System.Resources;
using AlfrescoNetClient.Properties;
using System.Web;
namespace AlfrescoNetClient
{
    /// <summary>
    /// A space is one repository folder. It uses the owning connection in parent and the reference,
    /// properties and aspects fields inherited from AlfrescoNode. Methods here change only server
    /// state and never reassign these cached fields, so they keep the values loaded with the node.
    /// </summary>
    public class SpaceNode : AlfrescoNode
    {
        /// <summary>
        /// Only code in this assembly can create a wrapper; the methods of this class build new
        /// ones from Node objects returned by repoService.get.
        /// </summary>
        internal SpaceNode(AlfrescoNet parent, Node node) : base(parent, node) { }
        /// <summary>
        /// Returns the direct child folders of this space, sorted, without system folders and
        /// without the folder whose display path reads "Data Dictionary". Each qualifying child
        /// costs a separate get call, so a space with n folders makes n + 1 requests.
        /// </summary>
        public SpaceNode[] GetSubSpaces()
        {
            // Checking the connection first makes an invalid connection fail fast with
            // msgNoConnection instead of producing a web service error.
            if (!parent.IsValid)
                throw new AlfrescoNetClientException(Resource.msgNoConnection);
            // Items are kept as SortNode so that List.Sort can order them with SortNode's own
            // comparison before they are returned as SpaceNode.
            List<SortNode> spaces = new List<SortNode>();
            try
            {
                Store SpacesStore = new Store();
                SpacesStore.scheme = "workspace";
                SpacesStore.address = "SpacesStore";

                RepositoryService repoService = WebServiceFactory.getRepositoryService();
                ContentService contentService = WebServiceFactory.getContentService();
                AuthoringService authoringService = WebServiceFactory.getAuthoringService();
                // The fresh Reference copies this node's uuid and path but uses the store object
                // built just above.
                Reference reference = new Reference();
                reference.store = SpacesStore;
                reference.uuid = this.reference.uuid;
                reference.path = this.reference.path;
                // queryChildren returns every child of this node, folders and content alike, as
                // result rows that carry the id and type rather than full nodes.
                QueryResult result = repoService.queryChildren(reference);
                if (result != null && result.resultSet != null && result.resultSet.rows != null && result.resultSet.rows != null)
                {
                    foreach (ResultSetRow row in result.resultSet.rows)
                    {
                        // Type names are matched by substring, so any type name containing
                        // "folder" counts as a space unless it also contains "systemfolder". For
                        // example, a qualified cm:folder type passes while a cm:systemfolder type
                        // is skipped.
                        if (row.node.type.Contains("folder") && !row.node.type.Contains("systemfolder"))
                        {
                            // The child is fetched again by its id, with the fixed company-home
                            // path alongside, to get the full Node the wrapper needs.
                            Reference reference1 = new Reference();
                            reference1.store = SpacesStore;
                            reference1.uuid = row.node.id;
                            reference1.path = "/app:company_home";
                            Predicate predicate = new Predicate();
                            predicate.Items = new Reference[] { reference1 };
                            Node[] node = repoService.get(predicate);
                            // Only the first node of the returned array is used. An empty array
                            // throws IndexOutOfRangeException, which the catch below wraps.
                            spaces.Add(new SortNode(parent, node[0]));                            
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure during the query or during a per-child fetch discards the partial
                // list and surfaces as msgGetSubSpaces with the original exception inside.
                throw new AlfrescoNetClientException(Resource.msgGetSubSpaces, ex);
            }
            if (spaces.Count > 0) spaces.Sort();

            List<SpaceNode> listSpaces = new List<SpaceNode>();
            foreach (SortNode sn in spaces)
            {
                // This filter runs after the try block, so a failure in GetFolderPath, such as a
                // lost connection, is not wrapped in msgGetSubSpaces. Comparing display names
                // removes the app:dictionary folder, which GetFolderPath maps to "Data
                // Dictionary".
                if (sn.GetFolderPath() != "Data Dictionary")
                {
                    listSpaces.Add(sn);
                }
            }
            return listSpaces.ToArray();
        }
        /// <summary>
        /// Returns the direct children of this space that are not folders, as DocumentNode wrappers
        /// in the order the server lists them. No sorting or further filtering is applied.
        /// </summary>
        public DocumentNode[] GetDocuments()
        {
            if (!parent.IsValid)
                throw new AlfrescoNetClientException(Resource.msgNoConnection);
            List<DocumentNode> documents = new List<DocumentNode>();
            try
            {
                Store SpacesStore = new Store();
                SpacesStore.scheme = "workspace";
                SpacesStore.address = "SpacesStore";

                RepositoryService repoService = WebServiceFactory.getRepositoryService();
                ContentService contentService = WebServiceFactory.getContentService();
                AuthoringService authoringService = WebServiceFactory.getAuthoringService();
                Reference reference = new Reference();
                reference.store = SpacesStore;
                reference.uuid = this.reference.uuid;
                reference.path = this.reference.path;
                QueryResult result = repoService.queryChildren(reference);
                if (result != null && result.resultSet != null && result.resultSet.rows != null && result.resultSet.rows != null)
                {
                    foreach (ResultSetRow row in result.resultSet.rows)
                    {
                        // The filter is the inverse of GetSubSpaces: any type whose name lacks
                        // "folder" is treated as a document.
                        if (!row.node.type.Contains("folder") && !row.node.type.Contains("systemfolder"))
                        {
                            Reference reference1 = new Reference();
                            reference1.store = SpacesStore;
                            reference1.uuid = row.node.id;
                            reference1.path = "/app:company_home";
                            Predicate predicate = new Predicate();
                            predicate.Items = new Reference[] { reference1 };
                            Node[] node = repoService.get(predicate);
                            documents.Add(new DocumentNode(parent, node[0]));                            
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // As in GetSubSpaces, a single failing child fetch aborts the whole listing.
                throw new AlfrescoNetClientException(Resource.msgGetDocumentes, ex);
            }
            return documents.ToArray();
        }
        /// <summary>
        /// Writes the given properties onto this node in a single CML update. Each MetaData entry
        /// becomes a NamedValue whose name is the qualified name built from its Model and Name, and
        /// whose value is a string.
        /// </summary>
        public void SetMetadata(MetaData[] metadata)
        {
            if (!parent.IsValid)
                throw new AlfrescoNetClientException(Resource.msgNoConnection);
            try
            {
                Store SpacesStore = new Store();
                SpacesStore.scheme = "workspace";
                SpacesStore.address = "SpacesStore";
                RepositoryService repoService = WebServiceFactory.getRepositoryService();
                Reference reference = new Reference();
                reference.store = SpacesStore;
                reference.path = this.reference.path;
                reference.uuid = this.reference.uuid;
                Predicate predicate = new Predicate();
                predicate.Items = new Reference[] { reference };
                // There is one NamedValue per entry, in input order. An empty array still sends an
                // update, just with no properties.
                NamedValue[] properties = new NamedValue[metadata.Length];
                for (int i = 0; i < metadata.Length; i++)
                {
                    NamedValue namedValue = new NamedValue();
                    namedValue.name = Constants.createQNameString(metadata[i].Model, metadata[i].Name);
                    // Float, double and decimal values use the invariant culture, so the decimal
                    // separator is always a dot: 2.5 becomes "2.5" even where the current culture
                    // writes "2,5". A null Value throws here and is wrapped as msgSetMetadata.
                    if (metadata[i].Value.GetType() == typeof(float))
                    {
                        float f = (float)metadata[i].Value;
                        namedValue.value = f.ToString(System.Globalization.CultureInfo.InvariantCulture);                        
                    }
                    else if (metadata[i].Value.GetType() == typeof(double))
                    {
                        double d = (double)metadata[i].Value;
                        namedValue.value = d.ToString(System.Globalization.CultureInfo.InvariantCulture);
                    }
                    else if (metadata[i].Value.GetType() == typeof(decimal))
                    {
                        decimal l = (decimal)metadata[i].Value;
                        namedValue.value = l.ToString(System.Globalization.CultureInfo.InvariantCulture);
                    }
                    else
                        namedValue.value = metadata[i].Value.ToString();
                    // Every value is sent as single-valued.
                    namedValue.isMultiValue = false;
                    properties[i] = namedValue;
                }
                CMLUpdate update = new CMLUpdate();
                update.property = properties;
                update.where = predicate;
                CML cml = new CML();
                cml.update = new CMLUpdate[] { update };
                // The change reaches the server only; this object's cached properties keep their
                // old values.
                repoService.update(cml);
            }
            catch (Exception ex)
            {
                throw new AlfrescoNetClientException(Resource.msgSetMetadata, ex);
            }
        }
        /// <summary>
        /// Finds a direct child of this space whose cm:name equals fileName and returns it as a
        /// DocumentNode. Returns null when nothing matches or when more than one node matches.
        /// </summary>
        public DocumentNode GetDocumentNode(string fileName)
        {
            if (!parent.IsValid)
                throw new AlfrescoNetClientException(Resource.msgNoConnection);
            DocumentNode doc = null;
            try
            {
                Store SpacesStore = new Store();
                SpacesStore.scheme = "workspace";
                SpacesStore.address = "SpacesStore";
                RepositoryService repoService = WebServiceFactory.getRepositoryService();
                ContentService contentService = WebServiceFactory.getContentService();
                AuthoringService authoringService = WebServiceFactory.getAuthoringService();
                // Build the query
                Query query = new Query();
                query.language = "lucene"; 
                query.statement = "PATH:\"" + this.reference.path + "/*\"";
                // The name is quoted so that spaces do not break the Lucene statement; it is compared
                // with the cm:name property as it is, so it is not ISO9075-encoded.
                query.statement += " AND @cm\\:name:\"" + fileName + "\"";
                // Execute the query, don't retrieve the actual nodes
                QueryResult queryResult = repoService.query(SpacesStore, query, false);

                // Parse the results
                if (queryResult != null && queryResult.resultSet != null && queryResult.resultSet.rows != null && queryResult.resultSet.rows.Length > 0)
                {
                    // Only a single hit is accepted; with two or more rows the method returns null
                    // rather than picking one.
                    ResultSetRowNode node = queryResult.resultSet.rows[0].node;
                    if (queryResult.resultSet.rows.Length == 1)
                    {
                        Reference reference1 = new Reference();
                        reference1.store = SpacesStore;
                        reference1.uuid = node.id;
                        reference1.path = "/app:company_home";
                        Predicate predicate1 = new Predicate();
                        predicate1.Items = new Reference[] { reference1 };
                        // The query returned rows only, so the full Node is fetched separately. A
                        // get that returns anything other than exactly one node also leaves the
                        // result null.
                        Node[] node1 = repoService.get(predicate1);
                        if (node1.Length == 1)
                            doc = new DocumentNode(parent, node1[0]);
                    }                
                }
            }
            catch (Exception ex)
            {
                throw new AlfrescoNetClientException(Resource.msgGetDocumentNode, ex);
            }
            return doc;
        }
        /// <summary>
        /// Looks up the MIME type for the file's extension in the Windows registry, reading the
        /// "Content Type" value of the extension key under HKEY_CLASSES_ROOT. Falls back to
        /// "application/unknown"; the extension is lowercased first, so ".PDF" is looked up as
        /// ".pdf".
        /// </summary>
        private string GetMimeType(string fileName)
        {
            string mimeType = "application/unknown";
            string ext = System.IO.Path.GetExtension(fileName).ToLower();
            Microsoft.Win32.RegistryKey regKey = Microsoft.Win32.Registry.ClassesRoot.OpenSubKey(ext);
            if (regKey != null && regKey.GetValue("Content Type") != null)
                mimeType = regKey.GetValue("Content Type").ToString();
            // The key is closed whether or not it had a content type.
            if (regKey != null)
                regKey.Close();
            return mimeType;
        }
        /// <summary>
        /// Creates a content node in this space, writes the file's bytes into it and returns the
        /// new document. Name becomes the title and, with the source file's extension appended, the
        /// cm:name. For example, filePath "C:\in\report.pdf" with Name "Q1" gives cm:name "Q1.pdf",
        /// title "Q1" and an association name built from "report.pdf".
        /// </summary>
        public DocumentNode Upload(string filePath, string Name) 
        {
            if (!parent.IsValid)
                throw new AlfrescoNetClientException(Resource.msgNoConnection);
            try
            {
                string name = Name;
                string extension = Path.GetExtension(filePath);
                DocumentNode doc = null;
                Store SpacesStore = new Store();
                SpacesStore.scheme = "workspace";
                SpacesStore.address = "SpacesStore";

                RepositoryService repoService = WebServiceFactory.getRepositoryService();
                ContentService contentService = WebServiceFactory.getContentService();
                
                ParentReference newParent = new ParentReference();
                newParent.store = SpacesStore;
                // The space root is addressed by its path and every other space by its uuid. The
                // root is fetched from the connection on each call for this comparison.
                if (this.reference.uuid == parent.GetSpaceRoot().reference.uuid)                
                    newParent.path = "/app:company_home";
                else
                    newParent.uuid = this.reference.uuid;
                newParent.associationType = Constants.ASSOC_CONTAINS;
                // The association name comes from the file name on disk, not from Name.
                newParent.childName = Constants.createQNameString(Constants.NAMESPACE_CONTENT_MODEL, Path.GetFileName(filePath));
                NamedValue namedValue = new NamedValue();
                namedValue.name = Constants.PROP_NAME;
                namedValue.value = name + extension;
                namedValue.isMultiValue = false;
                NamedValue[] properties = new NamedValue[2];
                properties[0] = namedValue;
                namedValue = new NamedValue();
                namedValue.name = Constants.PROP_TITLE;
                namedValue.value = name;
                namedValue.isMultiValue = false;
                properties[1] = namedValue;

                CMLCreate create = new CMLCreate();
                create.parent = newParent;
                // The id only labels this create within the CML batch. update returns one result
                // per statement, so result[0] belongs to this create.
                create.id = "1";
                create.type = Constants.TYPE_CONTENT;
                create.property = properties;
                CML cml = new CML();
                cml.create = new CMLCreate[] { create };
                Reference destination = null;
                UpdateResult[] result;
                try
                {
                    result = repoService.update(cml);
                    destination = result[0].destination;
                }
                catch (Exception ex)
                {
                    // A failure here is reported as msgCreateDoc before any content has been
                    // written.
                    throw new AlfrescoNetClientException(Resource.msgCreateDoc, ex);
                }
                // destination1 copies the created reference onto the local store object; only its
                // uuid is used later.
                Reference destination1 = new Reference();
                destination1.path = destination.path;
                destination1.uuid = destination.uuid;
                destination1.store = SpacesStore;

                // The whole file is read into one byte array, sized from the stream length, before
                // anything is sent.
                FileStream stream = new System.IO.FileStream(filePath, FileMode.Open, FileAccess.Read);
                int length = (int)stream.Length;
                byte[] content = new byte[length];
                stream.Read(content, 0, length);
                stream.Close();
                ContentFormat formatDoc = new ContentFormat();
                // The MIME type comes from the registry lookup, while the encoding is UTF-8 for
                // every file.
                formatDoc.mimetype = GetMimeType(filePath);                
                formatDoc.encoding = "UTF-8";

                try
                {
                    //set the max time-out of the writing
                    contentService.Timeout = 1000000;
                    // Content goes into the cm:content property of the reference returned by the
                    // create. If this write fails, the node created above stays on the server
                    // without content and the error surfaces as msgSetContentDoc.
                    contentService.write(destination, Constants.PROP_CONTENT, content, formatDoc);
                }
                catch (Exception ex)
                {
                    throw new AlfrescoNetClientException(Resource.msgSetContentDoc, ex);
                }

                Reference reference1 = new Reference();
                reference1.store = SpacesStore;
                reference1.uuid = destination1.uuid;
                reference1.path = "/app:company_home";
                Predicate predicate1 = new Predicate();
                predicate1.Items = new Reference[] { reference1 };
                Node[] node1 = repoService.get(predicate1);
                // The new node is fetched by uuid to build the returned wrapper. An empty result
                // throws IndexOutOfRangeException, which the outer catch passes on unwrapped.
                doc = new DocumentNode(parent, node1[0]);
                return doc;
            }
            catch (Exception ex)
            { 
                // Errors leave this method as they were raised, including the
                // AlfrescoNetClientException instances thrown inside.
                throw ex; 
            }
        }
        /// <summary>
        /// Replaces every character above code 127 with an underscore and keeps the rest. For
        /// example, "Café.txt" becomes "Caf_.txt"; an empty string stays empty.
        /// </summary>
        private string Encode(string s)
        {
            string result = "";
            foreach (char c in s)
            {
                if (c > 127)
                {
                    result += '_';
                }
                else
                {
                    result += c;
                }
            }
            return result;
        }
        /// <summary>
        /// Uploads a file into this space through the REST upload service as a multipart/form-data
        /// POST with overwrite set to true, then fetches the created node. Returns null when the
        /// reply text contains no "SpacesStore/" marker.
        /// </summary>
        public DocumentNode RESTUpload(string filePath, string contentType, string language)
        {
            if (!parent.IsValid)
                throw new AlfrescoNetClientException(Resource.msgNoConnection);
            DocumentNode doc = null;
            try
            {
                //Get the server url from AlfrescoNet 
                string endPoint = parent.EndPoint;
                //Full URL refers public rest api based on Sring template - one of the methods
                string fullUrl = endPoint + @"/service/api/upload" 
                                + @"?alf_ticket=" + AuthenticationUtils.Ticket;
                // The bare file name, extension included, is used both as the filename field and
                // in the header of the file part.
                string filename = System.IO.Path.GetFileName(filePath);
                string result = "";
                //http header
                HttpWebRequest httpWReq = WebRequest.Create(fullUrl) as HttpWebRequest;
                httpWReq.Method = "POST";
                httpWReq.KeepAlive = false;
                // The request uses the connection's timeout. The caller's language string is
                // passed through unchanged as the Accept-Language header.
                httpWReq.Timeout = parent.Timeout;
                httpWReq.Headers.Add("Accept-Language", language);
                httpWReq.ContentType = "UTF-8";
                //alfresco accept upload file only using multipart/form-data method with 2 parameters:
                //filedata=@"filePath"; filename="filename";
                //as a result error 500:10: Unexpected token END_OBJECT expecting VALUE_STRING 
                //is received when I try to put filedata variable in parameters
                //no documentation for the error
                string boundary = "HTTP_Request_";
                // A new GUID per call makes the boundary specific to this request, so it is
                // unlikely to occur in the field values or the file bytes.
                Guid rgUid = Guid.NewGuid();
                string rgUidStr = rgUid.ToString().TrimStart(new char[] { '{' });
                boundary += rgUidStr.TrimEnd(new char[] { '}' });
                // This value replaces the one set above and tells the server which boundary
                // separates the parts.
                httpWReq.ContentType = "multipart/form-data; boundary=" + boundary;
                //method parameters
                Dictionary<string, string> reqParams = new Dictionary<string, string>();
                reqParams["filename"] = filename;
                reqParams["contenttype"] = contentType;
                reqParams["destination"] = @"workspace://SpacesStore/" + this.reference.uuid;
                reqParams["overwrite"] = @"true";
                //server info, technical string at the beginning of the body
                string newLine = "\r\n";
                string body = "";
                // Each field becomes one part: a boundary line, a Content-Disposition header
                // naming the field, a blank line, the value and a CRLF.
                foreach (KeyValuePair<string, string> item in reqParams)
                {
                    //every element is separated with a boundary at the beginning
                    body += "--" + boundary + newLine;
                    body += "Content-Disposition: form-data; name=\"" + item.Key + "\"";
                    body += newLine + newLine;
                    // Field values are written as they are, so characters such as '&' or '<' reach
                    // the server unchanged.
                    body += item.Value;
                    body += newLine;
                }
                // An extra CRLF comes before the boundary that opens the file part.
                body += newLine + "--" + boundary + newLine;
                //file name parameter
                body += "Content-Disposition: form-data; name=\"filedata\"; filename=\"" + filename + "\"";
                body += newLine;
                //file mime type
                body += "Content-Type: application/octet-stream";
                body += newLine + newLine;
                //ending boundary, technical string at the end of the body
                string tail = newLine + "--" + boundary + "--" + newLine;
                //convert all body to bytes
                byte[] bytes1 = Encoding.UTF8.GetBytes(body);
                //convert to bytes the content of the file
                byte[] bytes2 = File.ReadAllBytes(filePath);
                // The closing boundary ends with two extra hyphens, which marks the end of the
                // multipart body.
                byte[] bytes3 = Encoding.UTF8.GetBytes(tail);
                //total size of the body
                httpWReq.ContentLength = bytes1.Length + bytes2.Length + bytes3.Length;
                //create the whole body array, which must be send to alfresco
                byte[] bytes = new byte[httpWReq.ContentLength];
                // The three pieces are copied back to back into one array whose size equals the
                // declared ContentLength. HttpWebRequest rejects a body whose length differs from
                // that value.
                int position = 0;
                Array.Copy(bytes1, 0, bytes, position, bytes1.Length);
                position += bytes1.Length;
                Array.Copy(bytes2, 0, bytes, position, bytes2.Length);
                position += bytes2.Length;
                Array.Copy(bytes3, 0, bytes, position, bytes3.Length);
                //configure the http stream and send the body
                Stream requestStream = httpWReq.GetRequestStream();
                // The whole body goes out in one write. ContentLength was set before
                // GetRequestStream, as HttpWebRequest requires.
                requestStream.Write(bytes, 0, bytes.Length);
                requestStream.Flush();
                requestStream.Close();
                //read the reply from the server and store it in text string
                Stream stream = httpWReq.GetResponse().GetResponseStream();
                // The reply is read entirely as text. An HTTP error status makes GetResponse throw
                // a WebException, which reaches the caller unwrapped.
                StreamReader reader = new StreamReader(stream);
                result = reader.ReadToEnd();
                reader.Close();
                //get the id of the new file from the server reply
                //result contains an URL to the newly created documents and extract id of the document from this URL
                string idnode = "";
                int pos = result.IndexOf("SpacesStore/");
                if (pos >= 0)
                {
                    idnode = result.Substring(pos + 12);
                    pos = idnode.IndexOf('"');
                    // If no quote follows, or the quote is the very first character, the whole
                    // rest of the reply is kept as the id.
                    if (pos > 0)
                    {
                        idnode = idnode.Substring(0, pos);
                    }
                }
                //reply contains the id of the newly created document - read the node of the document
                if (idnode != "")
                {
                    Store SpacesStore = new Store();
                    SpacesStore.scheme = "workspace";
                    SpacesStore.address = "SpacesStore";
                    RepositoryService repoService = WebServiceFactory.getRepositoryService();
                    Reference reference1 = new Reference();
                    reference1.path = "/app:company_home";
                    reference1.uuid = idnode;
                    reference1.store = SpacesStore;
                    Predicate predicate1 = new Predicate();
                    predicate1.Items = new Reference[] { reference1 };
                    try
                    {
                        // Any failure reading the new node, including an empty result, becomes
                        // msgError without the original exception attached.
                        Node[] node = repoService.get(predicate1);
                        doc = new DocumentNode(parent, node[0]);
                    }
                    catch
                    {
                        throw new AlfrescoNetClientException(Resource.msgError);
                    }
                }                
            }
            catch (Exception ex)
            {
                // Exceptions leave this method as they were raised.
                throw ex;
            }
            return doc;
        }
        /// <summary>
        /// Sends the same request as the other RESTUpload overload with one more form field,
        /// thumbnails, carrying thumbnailsParam as given.
        /// </summary>
        public DocumentNode RESTUpload(string filePath, string contentType, string language, string thumbnailsParam)
        {
            if (!parent.IsValid)
                throw new AlfrescoNetClientException(Resource.msgNoConnection);
            DocumentNode doc = null;
            try
            {
                //Get the server url from AlfrescoNet 
                string endPoint = parent.EndPoint;
                //Full URL refers public rest api based on Sring template - one of the methods
                string fullUrl = endPoint + @"/service/api/upload" 
                                + @"?alf_ticket=" + AuthenticationUtils.Ticket;
                string filename = System.IO.Path.GetFileName(filePath);
                string result = "";
                //http header
                HttpWebRequest httpWReq = WebRequest.Create(fullUrl) as HttpWebRequest;
                httpWReq.Method = "POST";
                httpWReq.KeepAlive = false;
                httpWReq.Timeout = parent.Timeout;
                httpWReq.Headers.Add("Accept-Language", language);
                httpWReq.ContentType = "UTF-8";
                //alfresco accept upload file only using multipart/form-data method with 2 parameters:
                //filedata=@"filePath"; filename="filename";
                //as a result error 500:10: Unexpected token END_OBJECT expecting VALUE_STRING 
                //is received when I try to put filedata variable in parameters
                //no documentation for the error
                string boundary = "HTTP_Request_";
                Guid rgUid = Guid.NewGuid();
                string rgUidStr = rgUid.ToString().TrimStart(new char[] { '{' });
                boundary += rgUidStr.TrimEnd(new char[] { '}' });
                httpWReq.ContentType = "multipart/form-data; boundary=" + boundary;
                //method parameters
                Dictionary<string, string> reqParams = new Dictionary<string, string>();
                reqParams["filename"] = filename;
                reqParams["contenttype"] = contentType;
                reqParams["destination"] = @"workspace://SpacesStore/" + this.reference.uuid;
                reqParams["overwrite"] = @"true";
                // A null thumbnailsParam, like a null contentType, is written as an empty value,
                // because string concatenation treats null as empty.
                reqParams["thumbnails"] = thumbnailsParam;
                //server info, technical string at the beginning of the body
                string newLine = "\r\n";
                string body = "";
                foreach (KeyValuePair<string, string> item in reqParams)
                {
                    //every element is separated with a boundary at the beginning
                    body += "--" + boundary + newLine;
                    body += "Content-Disposition: form-data; name=\"" + item.Key + "\"";
                    body += newLine + newLine;
                    body += item.Value;
                    body += newLine;
                }
                body += newLine + "--" + boundary + newLine;
                //file name parameter
                body += "Content-Disposition: form-data; name=\"filedata\"; filename=\"" + filename + "\"";
                body += newLine;
                //file mime type
                body += "Content-Type: application/octet-stream";
                body += newLine + newLine;
                //ending boundary, technical string at the end of the body
                string tail = newLine + "--" + boundary + "--" + newLine;
                //convert all body to bytes
                byte[] bytes1 = Encoding.UTF8.GetBytes(body);
                //convert to bytes the content of the file
                byte[] bytes2 = File.ReadAllBytes(filePath);
                byte[] bytes3 = Encoding.UTF8.GetBytes(tail);
                //total size of the body
                httpWReq.ContentLength = bytes1.Length + bytes2.Length + bytes3.Length;
                //create the whole body array, which must be send to alfresco
                byte[] bytes = new byte[httpWReq.ContentLength];
                int position = 0;
                Array.Copy(bytes1, 0, bytes, position, bytes1.Length);
                position += bytes1.Length;
                Array.Copy(bytes2, 0, bytes, position, bytes2.Length);
                position += bytes2.Length;
                Array.Copy(bytes3, 0, bytes, position, bytes3.Length);
                //configure the http stream and send the body
                Stream requestStream = httpWReq.GetRequestStream();
                requestStream.Write(bytes, 0, bytes.Length);
                requestStream.Flush();
                requestStream.Close();
                //read the reply from the server and store it in text string
                Stream stream = httpWReq.GetResponse().GetResponseStream();
                StreamReader reader = new StreamReader(stream);
                result = reader.ReadToEnd();
                reader.Close();
                //get the id of the new file from the server reply
                //result contains an URL to the newly created documents and extract id of the document from this URL
                string idnode = "";
                // The reply is parsed exactly as in the first overload: the text after the first
                // "SpacesStore/" up to the next quote.
                int pos = result.IndexOf("SpacesStore/");
                if (pos >= 0)
                {
                    idnode = result.Substring(pos + 12);
                    pos = idnode.IndexOf('"');
                    if (pos > 0)
                    {
                        idnode = idnode.Substring(0, pos);
                    }
                }
                //reply contains the id of the newly created document - read the node of the document
                if (idnode != "")
                {
                    Store SpacesStore = new Store();
                    SpacesStore.scheme = "workspace";
                    SpacesStore.address = "SpacesStore";
                    RepositoryService repoService = WebServiceFactory.getRepositoryService();
                    Reference reference1 = new Reference();
                    reference1.path = "/app:company_home";
                    reference1.uuid = idnode;
                    reference1.store = SpacesStore;
                    Predicate predicate1 = new Predicate();
                    predicate1.Items = new Reference[] { reference1 };
                    try
                    {
                        Node[] node = repoService.get(predicate1);
                        doc = new DocumentNode(parent, node[0]);
                    }
                    catch
                    {
                        throw new AlfrescoNetClientException(Resource.msgError);
                    }
                }
                
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return doc;
        }
        /// <summary>
        /// Returns the space that contains this one, or the space root itself when this is the
        /// root, so walking upward stops at the root rather than at null. Returns null when the
        /// server reports zero or several parents.
        /// </summary>
        public SpaceNode GetParent()
        {
            if (!parent.IsValid)
                throw new AlfrescoNetClientException(Resource.msgNoConnection);
            SpaceNode node = null;
            try
            {
                Store SpacesStore = new Store();
                SpacesStore.scheme = "workspace";
                SpacesStore.address = "SpacesStore";
                RepositoryService repoService = WebServiceFactory.getRepositoryService();
                ContentService contentService = WebServiceFactory.getContentService();
                AuthoringService authoringService = WebServiceFactory.getAuthoringService();
                Reference reference = new Reference();
                reference.store = SpacesStore;
                reference.uuid = this.reference.uuid;
                reference.path = this.reference.path;
                SpaceNode spaceRoot = parent.GetSpaceRoot(); 
                // The root is recognised by comparing paths here, whereas Upload compares uuids.
                if (this.reference.path == spaceRoot.reference.path)
                {
                    node = spaceRoot;
                }
                else
                {
                    // queryParents lists the parents of the node. A null resultSet throws here and
                    // is wrapped as msgGetParent.
                    QueryResult result = repoService.queryParents(reference);
                    if (result.resultSet.rows != null && result.resultSet.rows.Length == 1)
                    {
                        Reference reference1 = new Reference();
                        reference1.store = SpacesStore;
                        reference1.uuid = result.resultSet.rows[0].node.id;
                        reference1.path = "/app:company_home";
                        Predicate predicate = new Predicate();
                        predicate.Items = new Reference[] { reference1 };
                        Node[] n = repoService.get(predicate);
                        // The parent is wrapped as a SpaceNode without its type being checked.
                        node = new SpaceNode(parent, n[0]);
                    }
                }
            }
            catch (Exception ex)
            {
                throw new AlfrescoNetClientException(Resource.msgGetParent, ex);
            }
            return node;
        }
        /// <summary>
        /// Returns the value of the first cached property whose qualified name contains prop as a
        /// substring, or "" when none does. For example, "title" matches a name that ends in title.
        /// Values come from the node as loaded, not from the server.
        /// </summary>
        public string GetProperty(string prop)
        {
            for (int i = 0; i < properties.Length; i++)
            {
                if (properties[i].name.Contains(prop))
                {
                    return properties[i].value;
                }
            }
            return "";
        }
        /// <summary>
        /// Returns the cached array itself, so changes a caller makes to its elements show up in
        /// this node.
        /// </summary>
        public string[] GetAspects()
        {
            return aspects;
        }
        /// <summary>
        /// Compares whole strings, case-sensitively, so the caller must pass the aspect in the same
        /// qualified form the node holds.
        /// </summary>
        public bool HasAspect(string aspect)
        {
            foreach (string s in aspects)
                if (s == aspect)
                    return true;
            return false;
        }
        /// <summary>
        /// Adds an aspect on the server unless the cached aspects already list it. The cached array
        /// is not updated afterwards, so HasAspect on this object keeps returning false for the new
        /// aspect.
        /// </summary>
        public void AddAspect(string aspect)
        {
            if (!parent.IsValid)
                throw new AlfrescoNetClientException(Resource.msgNoConnection);
            if (this.HasAspect(aspect))
                return;

            try
            {
                Store SpacesStore = new Store();
                SpacesStore.scheme = "workspace";
                SpacesStore.address = "SpacesStore";
                RepositoryService repoService = WebServiceFactory.getRepositoryService();
                ParentReference reference = new ParentReference();
                reference.store = SpacesStore;
                reference.path = this.reference.path;
                reference.uuid = this.reference.uuid;
                Predicate predicate = new Predicate();
                // The predicate selects this node by both path and uuid.
                predicate.Items = new Reference[] { reference };
                CMLAddAspect addAspect = new CMLAddAspect();
                addAspect.aspect = aspect;
                addAspect.where = predicate;
                CML cml = new CML();
                cml.addAspect = new CMLAddAspect[] { addAspect };
                repoService.update(cml);
            }
            catch (Exception ex)
            {
                throw new AlfrescoNetClientException(Resource.msgAddAspect, ex);
            }
        }
        public bool HasCategory(CategoryNode category)
        {
            for (int i = 0; i < properties.Length; i++)
            {
                // Every property whose name contains "categories" is scanned; the first matching
                // value ends the search.
                if (properties[i].name.Contains("categories"))
                {
                    foreach (string s in properties[i].values)
                    {
                        string uid = s.Substring(s.LastIndexOf('/') + 1);
                        if (category.reference.uuid == uid)
                        {
                            return true;
                        }
                    }
                }
            }
            return false;
        }
        /// <summary>
        /// Turns this node's repository path into a readable path relative to Company Home. For
        /// example, "/app:company_home/cm:Projects/cm:Q1" gives "Projects/Q1", and the root itself
        /// gives "Company Home".
        /// </summary>
        public string GetFolderPath()
        {
            if (!parent.IsValid)
                throw new AlfrescoNetClientException(Resource.msgNoConnection);
            string folder = "";
            SpaceNode node = this;
            if (node != null)
            {
                string rootPath = "/app:company_home";
                string path = "";
                // "/app:company_home" is 17 characters, so the cut starts after it and the
                // following slash. For "/app:company_home/cm:Projects" the remainder is
                // "cm:Projects".
                if (this.reference.path != rootPath)
                    path = this.reference.path.Substring(this.reference.path.IndexOf(rootPath) + rootPath.Length + 1);
                string[] splitPath = path.Split(new char[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
                if (splitPath.Length > 0)
                {
                    foreach (string part in splitPath)
                    {
                        // Dropping the first three characters removes a "cm:" prefix fully but
                        // leaves the colon of "app:", so "app:dictionary" becomes ":dictionary",
                        // the form tested below. decode reverses the ISO9075.encode that
                        // AddSubSpace applies to names.
                        string decoded = ISO9075.decode(part.Substring(3));
                        folder = folder + decoded + "/";
                    }
                }
            }
            // Known system folders get display names. Only a single-segment path can match them; a
            // deeper path such as "Sub/:dictionary" keeps its raw segments.
            folder = folder.TrimEnd(new char[] { '/' });
            if (folder == ":dictionary")
                folder = "Data Dictionary";
            else if (folder == ":guest_home")
                folder = "Guest Home";
            else if (folder == ":user_homes")
                folder = "User Homes";
            else if (folder == ":sites")
                folder = "Sites";
            else if (folder == "") 
                folder = "Company Home";
            return folder;
        }
        /// <summary>
        /// Creates a child folder named subspaceName with title subspaceTitle and returns it. The
        /// create runs only when looking up the target path throws. If the lookup finds a node,
        /// msgSpaceNameExist is thrown; if it returns an empty array without error, nothing is
        /// created and null is returned.
        /// </summary>
        public SpaceNode AddSubSpace(string subspaceName, string subspaceTitle)
        {
            if (!parent.IsValid)
                throw new AlfrescoNetClientException(Resource.msgNoConnection);
            SpaceNode node = null; 
            Store SpacesStore = new Store();
            SpacesStore.scheme = "workspace";
            SpacesStore.address = "SpacesStore";
            RepositoryService repoService = WebServiceFactory.getRepositoryService();
            Reference reference = new Reference();
            reference.store = SpacesStore;
            // The lookup path appends the ISO9075-encoded name, so "Q1 Reports" is looked up under
            // this path as "/cm:Q1_x0020_Reports".
            reference.path = this.reference.path + "/cm:" + ISO9075.encode(subspaceName);
            Predicate predicate = new Predicate();
            predicate.Items = new Reference[] { reference };
            try
            {
                Node[] nodes = repoService.get(predicate);
                if (nodes.Length > 0)                
                    throw new AlfrescoNetClientException(String.Format(Resource.msgSpaceNameExist, subspaceName));
            }
            catch (AlfrescoNetClientException)
            {
                // Rethrowing the name-exists error here keeps the general catch below from
                // treating it as "not found".
                throw;
            }
            catch
            {
                // Reached when the get fails, which this method takes to mean the path does not
                // exist yet.
                ParentReference ref2 = new ParentReference();
                ref2.store = SpacesStore;
                ref2.path = this.reference.path;
                ref2.uuid = this.reference.uuid;
                ref2.associationType = Constants.ASSOC_CONTAINS;
                // The association name uses the raw name, while cm:name and cm:title carry the
                // given strings.
                ref2.childName = Constants.createQNameString(Constants.NAMESPACE_CONTENT_MODEL, subspaceName);
                NamedValue[] properties = new NamedValue[2];
                NamedValue property1 = new NamedValue();
                property1.name = Constants.PROP_NAME;
                property1.value = subspaceName;
                property1.isMultiValue = false;
                properties[0] = property1;                
                property1 = new NamedValue();
                property1.name = Constants.PROP_TITLE;
                property1.value = subspaceTitle;
                property1.isMultiValue = false;
                properties[1] = property1;                
                CMLCreate create = new CMLCreate();
                create.parent = ref2;
                create.id = "1";
                create.type = Constants.TYPE_FOLDER;
                create.property = properties;
                CML cml = new CML();
                cml.create = new CMLCreate[] { create };
                try
                {
                    UpdateResult[] result = repoService.update(cml);
                    // result[0] is the single create. Its destination uuid is used to fetch the
                    // new folder's full Node.
                    if (result[0] != null)
                    {
                        Reference reference1 = new Reference();
                        reference1.store = SpacesStore;
                        reference1.uuid = result[0].destination.uuid;
                        reference1.path = "/app:company_home";
                        Predicate predicate1 = new Predicate();
                        predicate1.Items = new Reference[] { reference1 };
                        Node[] nodes = repoService.get(predicate1);
                        node = new SpaceNode(parent, nodes[0]);                        
                    }
                }
                catch (Exception ex)
                { 
                    // A failure of the create or of the follow-up fetch surfaces as
                    // msgCreateSpace.
                    throw new AlfrescoNetClientException(Resource.msgCreateSpace, ex);
                }
            }
            return node;
        }
        /// <summary>
        /// Deletes this node on the server with one CML delete, addressed by path and uuid. This
        /// object is not changed and still holds the deleted node's reference.
        /// </summary>
        public void DeleteSpace()
        {
            if (!parent.IsValid)
                throw new AlfrescoNetClientException(Resource.msgNoConnection);
            try
            {
                Store SpacesStore = new Store();
                SpacesStore.scheme = "workspace";
                SpacesStore.address = "SpacesStore";
                RepositoryService repoService = WebServiceFactory.getRepositoryService();
                ParentReference reference = new ParentReference();
                reference.store = SpacesStore;
                reference.path = this.reference.path;
                reference.uuid = this.reference.uuid;
                Predicate predicate = new Predicate();                
                predicate.Items = new Reference[] { reference };
                CMLDelete delete = new CMLDelete();
                delete.where = predicate;
                CML cml = new CML();
                cml.delete = new CMLDelete[] { delete };
                repoService.update(cml);
            }
            catch (Exception ex)
            {
                throw new AlfrescoNetClientException(Resource.msgDeleteSpace, ex);
            }
        }
        /// <summary>
        /// Renames this space by moving it under its own parent with a new association name and
        /// setting cm:name in the same CML call. As in AddSubSpace, the rename runs only when the
        /// lookup of the new path throws. A found node raises msgNameSpaceExist, and an empty
        /// result does nothing.
        /// </summary>
        public void RenameSpace(string newName)
        {
            if (!parent.IsValid)
                throw new AlfrescoNetClientException(Resource.msgNoConnection);
            Store SpacesStore = new Store();
            SpacesStore.scheme = "workspace";
            SpacesStore.address = "SpacesStore";
            RepositoryService repoService = WebServiceFactory.getRepositoryService();
            try
            {
                // The parent path is everything before the last '/'. For example,
                // "/app:company_home/cm:A/cm:B" gives "/app:company_home/cm:A", and the new name
                // is checked as that path plus "/cm:" and its encoded form.
                string parentPath = this.reference.path.Substring(0, this.reference.path.LastIndexOf('/'));
                Reference reference = new Reference();
                reference.store = SpacesStore;
                reference.path = parentPath + "/cm:" + ISO9075.encode(newName);
                Predicate predicate = new Predicate();
                predicate.Items = new Reference[] { reference };
                Node[] nodes = repoService.get(predicate);
                if (nodes.Length > 0)
                    throw new AlfrescoNetClientException(String.Format(Resource.msgNameSpaceExist, newName, parentPath));
            }
            catch (AlfrescoNetClientException)
            {
                throw;
            }
            catch 
            {
                // Reached when the lookup fails, which is taken to mean the new name is free.
                Reference reference = new Reference();
                reference.store = SpacesStore;
                reference.path = this.reference.path;
                reference.uuid = this.reference.uuid;
                Predicate predicate = new Predicate();
                predicate.Items = new Reference[] { reference };
                QueryResult queryResult = repoService.queryParents(reference);
                ResultSet resultSet = queryResult.resultSet;
                // The first parent row is taken as the parent. An empty result, or a failing
                // queryParents, throws here outside the inner try, so the error is not wrapped as
                // msgRenameSpace.
                string parentId = resultSet.rows[0].node.id;
                ParentReference newSpace = new ParentReference();
                newSpace.store = SpacesStore;
                newSpace.uuid = parentId;
                newSpace.childName = Constants.createQNameString(Constants.NAMESPACE_CONTENT_MODEL, newName);
                newSpace.associationType = Constants.ASSOC_CONTAINS;
                CMLMove move = new CMLMove();
                move.to = newSpace;
                move.where = predicate;
                NamedValue[] propsCM = new NamedValue[1];
                NamedValue v = new NamedValue();
                v.name = Constants.PROP_NAME;
                v.value = newName;
                v.isMultiValue = false;
                propsCM[0] = v;
                CMLUpdate update = new CMLUpdate();
                update.property = propsCM;
                update.where = predicate;
                CML cml = new CML();
                // Move and update travel in one update call, so the association name and cm:name
                // change in the same request. This object's cached path still holds the old name
                // afterwards.
                cml.move = new CMLMove[] { move };
                cml.update = new CMLUpdate[] { update };
                try
                {
                    repoService.update(cml);
                }
                catch (Exception ex)
                {
                    throw new AlfrescoNetClientException(Resource.msgRenameSpace, ex);
                }
            }
        }
    }
}
