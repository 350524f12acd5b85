using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using System.Net;
using System.Web;
using System.Windows.Forms;
using AlfrescoNetClient.Properties;
using Alfresco;
using Alfresco.WebServices;
using System.Globalization;
using Newtonsoft.Json;

namespace AlfrescoNetClient
{
    /// <summary>
    /// Class representing document node, providing document specific operations.
    /// </summary>
    public class DocumentNode : AlfrescoNode
    {
        /// <summary>
        /// Passes the owning connection and the web-service node to AlfrescoNode; the members this
        /// class reads later (parent, reference, properties, aspects) come from that base.
        /// </summary>
        public DocumentNode(AlfrescoNet parent, global::Alfresco.WebServices.Node node)
            : base(parent, node)
        {
            
        }

        /// <summary>
        /// Overwrite document cotent.
        /// </summary>
        /// <param name="filePath">Path to file containing updated document content.</param>
        public void Overwrite(string filePath)
        {
            // The connection check comes before any file or network work, so an invalid connection
            // fails with the no-connection message rather than a service error.
            if (!this.parent.IsValid)
            {
                throw new AlfrescoNetClientException(Resource.msgNoConnection);
            }
            // Any failure inside, from a missing file to a server rejection, is rethrown as it is
            // and not wrapped, unlike most other operations here.
            try
            {
                Alfresco.WebServices.Store store = new Alfresco.WebServices.Store();
                store.scheme = "workspace";
                store.address = "SpacesStore";

                RepositoryService repositoryService = WebServiceFactory.getRepositoryService();
                ContentService contentService = WebServiceFactory.getContentService();
                AuthoringService authoringService = WebServiceFactory.getAuthoringService();

                //Read the new content and upload it to the node
                FileStream file = new FileStream(filePath, FileMode.Open);
                // The file length is cast to int to size the buffer, and the content is taken in
                // one Read call into that buffer.
                int size = (int)file.Length;
                byte[] content = new byte[size];
                file.Read(content, 0, size);
                file.Close();
                
                // The target reference is rebuilt with only the SpacesStore store and this node's
                // uuid; no path is set on it.
                Reference reference = new Reference();
                reference.store = new Store();
                reference.store.address = "SpacesStore";
                reference.store.scheme = "workspace";
                reference.uuid = base.reference.uuid;

                // UTF-8 is declared as the content encoding; the file bytes themselves are sent
                // unchanged.
                ContentFormat format = new ContentFormat();
                format.encoding = "UTF-8";

                // Writes the bytes as the content property of the existing node through the
                // content web service, not through the REST upload that NewVersion uses.
                contentService.write(reference, Constants.PROP_CONTENT, content, format);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Create new version of document.
        /// </summary>
        /// <param name="filePath">Path to file containing updated document content.</param>
        /// <param name="description">Document version description.</param>
        /// <param name="majorVersion">If true MAJOR version is created otherwise MINOR.</param>
        /// <param name="language">Language (Alfresco feature, has no impact on file behavior).</param>
        /// <param name="contentType">Document format as MIME type.</param>
        public void NewVersion(string filePath, string description, string majorVersion, string language, string contentType)
        {
            // Delegates to the REST upload with the overwrite field fixed to true; majorVersion is
            // sent as the text given, e.g. true for a major version per the summary above.
            RESTUpload(filePath, description, "true", majorVersion, language, contentType);
        }

        /// <summary>
        /// Sends the file as a multipart/form-data POST to EndPoint + /service/api/upload, naming
        /// this node in updatenoderef. The body is built fully in memory in this order: the text
        /// form fields, the file part header, the raw file bytes and the closing boundary.
        /// </summary>
        private void RESTUpload(string filePath, string description, string overWrite, string majorVersion, string language, string contentType)
        {
            // Only the last path segment is sent as the file name, e.g. C:\docs\report.pdf becomes
            // report.pdf.
            string fileName = System.IO.Path.GetFileName(filePath);
            
            string endPoint = this.parent.EndPoint;
            // The session ticket is passed as the alf_ticket query value; no credentials are set
            // on the request itself.
            string uri = endPoint + @"/service/api/upload?alf_ticket=" + AuthenticationUtils.Ticket;

            var request = WebRequest.Create(uri) as HttpWebRequest;
            request.Method = System.Net.WebRequestMethods.Http.Post;
            // KeepAlive is off, so each upload uses its own connection; Timeout comes from the
            // owning connection and is in milliseconds, as HttpWebRequest expects.
            request.KeepAlive = false;
            request.Timeout = this.parent.Timeout;
            // The caller's language value is sent as the Accept-Language header; it does not
            // change the uploaded bytes.
            request.Headers.Add("Accept-Language", language);
            // The boundary is HTTP_Request_ followed by a fresh Guid, so it is unlikely to appear
            // inside the file data. With the 36-character Guid text the boundary is 49 characters
            // long.
            string boundary = @"HTTP_Request_" + Guid.NewGuid().ToString().TrimStart(new char[] { '{' }).TrimEnd(new char[] { '}' });
            request.ContentType = @"multipart/form-data; boundary=" + boundary;

            // Build up the post message header
            var sb = new StringBuilder();
            // Form fields are gathered in a dictionary keyed by field name, so each field name
            // occurs once and each entry becomes one form-data part.
            var dic = new Dictionary<string, string>();

            dic["filename"] = fileName;
            dic["contenttype"] = contentType;
            dic["updatenoderef"] = @"workspace://SpacesStore/" + this.reference.uuid;
            dic["overwrite"] = overWrite;
            dic["majorVersion"] = majorVersion;
            dic["description"] = description;

            const string newLine = "\r\n";
            // Each field part is a --boundary line, a Content-Disposition line naming the field,
            // an empty line, then the value and a CRLF. With boundary B and overwrite set to true,
            // this writes --B, Content-Disposition: form-data; name="overwrite", a blank line and
            // true, each ended by CRLF.
            foreach (var item in dic)
            {
                // Add just the  item first
                sb.Append("--" + boundary + newLine);
                sb.Append("Content-Disposition: form-data; name=\"" + item.Key + "\"");
                sb.Append(newLine + newLine);

                // Field values are written into the body as they are. For example, a description
                // of "a&b" is sent as "a&b".
                sb.Append(item.Value);
                sb.Append(newLine);
            }

            // Describe the part that will contain the file
            // Note: <newline> before the 1st boundary should not be there !!
            sb.Append(newLine + "--" + boundary + newLine);

            // The file part uses the form field name filedata and repeats the file name in its
            // filename attribute. Its Content-Type is always application/octet-stream, while the
            // caller's MIME type travels in the contenttype field.
            sb.Append("Content-Disposition: form-data; name=\"filedata\"; ");
            sb.Append("filename=\"" + fileName + "\"");
            sb.Append(newLine);

            sb.Append("Content-Type: application/octet-stream");
            sb.Append(newLine + newLine);

            // Prepare the closing boundary
            string trailer = newLine + "--" + boundary + "--" + newLine;

            // Write the message body to the request stream
            // Include the file data and the trailer, remembering they are byte arrays
            {

                // The header text is turned into bytes with UTF-8 encoding, so a file name or field
                // value keeps its characters outside ASCII.
                byte[] buffer = Encoding.UTF8.GetBytes(sb.ToString());
                // The file is read whole into a byte array and not streamed, so the full file sits
                // in memory with the header and trailer, and again in the combined array below.
                byte[] fileData = File.ReadAllBytes(filePath);
                // The trailer is CRLF, --, the boundary, -- and CRLF; with a 49-character boundary
                // that is 2 + 2 + 49 + 2 + 2 = 57 bytes. ASCII suffices because the boundary holds
                // only letters, digits, underscores and hyphens.
                byte[] finalData = Encoding.ASCII.GetBytes(trailer);

                // Set the correct byte array length, create the array,
                // and block copy the three buffers into the request array.
                request.ContentLength = buffer.Length + fileData.Length + finalData.Length;
                // ContentLength is the sum of the three parts; e.g. a 300-byte header, a 1000-byte
                // file and the 57-byte trailer give 1357. messageData is allocated at exactly that
                // size, so the three copies fill it with no gap.
                var messageData = new byte[request.ContentLength];
                int position = 0;

                // The order matters: header text, then file bytes, then trailer. Position advances
                // by each part's length so the next copy starts right after it.
                Array.Copy(buffer, 0, messageData, position, buffer.Length);
                position += buffer.Length;

                Array.Copy(fileData, 0, messageData, position, fileData.Length);
                position += fileData.Length;

                Array.Copy(finalData, 0, messageData, position, finalData.Length);

                // Get a stream from the request, and write it out.
                Stream requestStream = request.GetRequestStream();
                // The body goes out in one Write of the combined array, then the stream is flushed
                // and closed; the response is requested only after the request stream is closed.
                requestStream.Write(messageData, 0, messageData.Length);
                requestStream.Flush();
                requestStream.Close();
                try
                {
                    // The response body is read to the end and discarded. An HTTP error status
                    // surfaces from GetResponse as a WebException, which reaches the caller
                    // unchanged.
                    Stream responseStream = request.GetResponse().GetResponseStream();
                    var reader = new StreamReader(responseStream);
                    reader.ReadToEnd();
                    reader.Close();
                }
                catch (Exception ex)
                {
                    throw ex;
                }
            }
        }

        /// <summary>
        /// Copies src to dst in chunks until Read returns 0. Only the bytes actually read in each
        /// pass are written, so a short final read does not write leftover buffer bytes. Neither
        /// stream is flushed, closed or rewound here.
        /// </summary>
        public static void CopyStreamWeb(Stream src, Stream dst)
        {
            // 2 << 13 is 16384, so each pass moves at most 16 KB.
            int bufSize = 2 << 13;
            var buf = new byte[bufSize];
            int bytesRead = 0;

            while ((bytesRead = src.Read(buf, 0, bufSize)) > 0)
            {
                dst.Write(buf, 0, bytesRead);
            }
        }

        /// <summary>
        /// Move document to another location
        /// </summary>
        /// <param name="destination">Work space node containing new content path.</param>
        public void MoveTo(SpaceNode destination)
        {
            // This check sits outside the try, so the no-connection error keeps its own message
            // instead of the move-document one.
            if (!this.parent.IsValid)
            {
                throw new AlfrescoNetClientException(Resource.msgNoConnection);
            }

            Store store = new Store();
            store.scheme = "workspace";
            store.address = "SpacesStore";

            RepositoryService repositoryService = WebServiceFactory.getRepositoryService();

            // The destination parent names the target space by path and uuid and uses the contains
            // association. The child association name is the document's current cm:name as a
            // content-model QName.
            ParentReference destinationParent = new ParentReference();
            destinationParent.store = store;
            destinationParent.path = destination.reference.path;
            destinationParent.uuid = destination.reference.uuid;
            destinationParent.associationType = Constants.ASSOC_CONTAINS;
            destinationParent.childName = Constants.createQNameString("http://www.alfresco.org/model/content/1.0", GetProperty(Constants.PROP_NAME));

            Reference destinationReference = new Reference();    
            destinationReference.store = store;
            // Points at where a same-named document would sit in the destination: the space path,
            // then /cm:, then the ISO 9075-encoded name. For example, My File.txt is encoded as
            // My_x0020_File.txt, so the path stays a valid XPath step.
            destinationReference.path = destination.reference.path + "/cm:" + ISO9075.encode(GetProperty(Constants.PROP_NAME));
            Predicate destinationPredicate = new Predicate();
            destinationPredicate.Items = new object[] { destinationReference };
            String destinationName = String.Empty;

            try
            {
                // This lookup chooses the new name. If a node already exists at that path, the
                // moved document becomes Copy_of_ plus its name, e.g. Copy_of_report.pdf. If the
                // lookup throws, the current name is kept.
                Node[] destination_nodes = repositoryService.get(destinationPredicate);
                if (destination_nodes.Length > 0)
                {
                    destinationName = "Copy_of_" + GetProperty(Constants.PROP_NAME);
                }
            }
            catch
            {
                destinationName = GetProperty(Constants.PROP_NAME);
            }

            // The source is selected by this node's own path and uuid, and the same predicate
            // selects the document for both the move and the rename.
            Reference sourceReference = new Reference();    
            sourceReference.store = store;
            sourceReference.path = base.reference.path;
            sourceReference.uuid = base.reference.uuid;
            Predicate sourcePredicate = new Predicate();
            sourcePredicate.Items = new object[] { sourceReference };

            CMLMove move = new CMLMove();
            move.to = destinationParent;
            move.where = sourcePredicate;

            NamedValue[] namedValues = new NamedValue[1];
            NamedValue namedValue = new NamedValue();
            namedValue.name = Constants.PROP_NAME;
            namedValue.value = destinationName;
            namedValue.isMultiValue = false;
            namedValues[0] = namedValue;

            // The rename is a CMLUpdate that sets only cm:name, to destinationName.
            CMLUpdate update = new CMLUpdate();
            update.property = namedValues;
            update.where = sourcePredicate;

            // The move and the rename travel in one CML batch, so both are sent in a single
            // repository update call.
            CML cml = new CML();
            cml.move = new CMLMove[] { move };
            cml.update = new CMLUpdate[] { update };

            try
            {
                repositoryService.update(cml);
            }
            catch (Exception ex)
            {
                // Only a failure of the batched move-and-rename is wrapped with the move-document
                // message; a failure of the earlier lookup only affects the chosen name.
                throw new AlfrescoNetClientException(Resource.msgMoveDoc, ex);
            }
        }

        /// <summary>
        /// Copy document to other location
        /// </summary>
        /// <param name="destination">Work space node containing new content path.</param>
        public void CopyTo(SpaceNode destination)
        {
            if (!this.parent.IsValid)
            {
                throw new AlfrescoNetClientException(Resource.msgNoConnection);
            }
            try
            {
                Store store = new Store();
                store.scheme = "workspace";
                store.address = "SpacesStore";

                RepositoryService repositoryService = WebServiceFactory.getRepositoryService();

                // The copy is placed under the destination space through the contains association,
                // with the child association named after the document's cm:name. Unlike MoveTo, no
                // existing-name check or rename is done.
                ParentReference destinationParent = new ParentReference();
                destinationParent.store = store;
                destinationParent.path = destination.reference.path;
                destinationParent.uuid = destination.reference.uuid;
                destinationParent.associationType = Constants.ASSOC_CONTAINS;
                destinationParent.childName = Constants.createQNameString("http://www.alfresco.org/model/content/1.0", GetProperty(Constants.PROP_NAME));

                Reference sourceReference = new Reference();
                sourceReference.store = store;
                sourceReference.path = base.reference.path;
                sourceReference.uuid = base.reference.uuid;
                Predicate sourcePredicate = new Predicate();
                sourcePredicate.Items = new object[] { sourceReference };

                // A single CMLCopy in the batch copies the source node, selected by its path and
                // uuid, into that parent.
                CMLCopy copy = new CMLCopy();
                copy.to = destinationParent;
                copy.where = sourcePredicate;

                CML cml = new CML();
                cml.copy = new CMLCopy[] { copy };

                repositoryService.update(cml);
            }
            catch (Exception ex)
            {
                // Any failure in building or sending the copy is wrapped with the copy-document
                // message.
                throw new AlfrescoNetClientException(Resource.msgCopyDoc, ex);
            }
        }

        /// <summary>
        /// Get parent folder containing document.
        /// </summary>
        /// <returns>Work space node containing document.</returns>
        public SpaceNode GetParent()
        {
            // The connection check runs outside the try, so its error is not replaced by the
            // get-parent message.
            if (!this.parent.IsValid)
            {
                throw new AlfrescoNetClientException(Resource.msgNoConnection);
            }

            // parent stays null unless one of the branches below finds a space, so callers can
            // receive null.
            SpaceNode parent = null;
            try
            {
                Alfresco.WebServices.Store store = new Alfresco.WebServices.Store();
                store.scheme = "workspace";
                store.address = "SpacesStore";

                RepositoryService repositoryService = WebServiceFactory.getRepositoryService();
                ContentService contentService = WebServiceFactory.getContentService();
                AuthoringService authoringService = WebServiceFactory.getAuthoringService();

                Reference refFromNode = new Reference();
                refFromNode.store = store;
                refFromNode.uuid = base.reference.uuid;
                refFromNode.path = base.reference.path;

                // The root space is fetched from the connection. A document whose stored path
                // equals the root's path gets the root back directly, without a parent query.
                SpaceNode spaceRoot = this.parent.GetSpaceRoot();

                if (base.reference.path == spaceRoot.reference.path)
                {
                    parent = spaceRoot;
                }
                else
                {
                    // Otherwise the server is asked for this node's parents. Only a single-row
                    // result is used, so zero rows, several rows or a null row array all leave the
                    // result null.
                    QueryResult queryResult = repositoryService.queryParents(refFromNode);

                    if ((queryResult.resultSet.rows != null) && (queryResult.resultSet.rows.Length == 1))
                    {
                        // The parent reference is rebuilt from the row's node id in SpacesStore,
                        // with the path set to /app:company_home. FromReference then turns it into
                        // the SpaceNode that is returned.
                        Alfresco.WebServices.Reference reference = new Alfresco.WebServices.Reference();
                        reference.store = store;
                        reference.uuid = queryResult.resultSet.rows[0].node.id;
                        reference.path = "/app:company_home";

                        parent = this.parent.FromReference(reference);
                    }
                }
            }
            catch (Exception ex)
            {
                throw new AlfrescoNetClientException(Resource.msgGetParent, ex);
            }
            return parent;
        }

        /// <summary>
        /// Delete document.
        /// </summary>
        public void DeleteDocument()
        {
            if (!this.parent.IsValid)
            {
                throw new AlfrescoNetClientException(Resource.msgNoConnection);
            }
            try
            {
                Alfresco.WebServices.Store store = new Alfresco.WebServices.Store();
                store.scheme = "workspace";
                store.address = "SpacesStore";

                RepositoryService repositoryService = WebServiceFactory.getRepositoryService();

                // The document is selected by its own path and uuid, and a single CMLDelete in a
                // CML batch removes it through one repository update call.
                ParentReference del_ref = new ParentReference();
                del_ref.store = store;
                del_ref.path = base.reference.path;
                del_ref.uuid = base.reference.uuid;
                
                Predicate del_pred = new Predicate();
                del_pred.Items = new object[] { del_ref };

                CMLDelete del = new CMLDelete();
                del.where = del_pred;

                CML cml = new CML();
                cml.delete = new CMLDelete[] { del };

                repositoryService.update(cml);
            }
            catch (Exception ex)
            {
                // Server failures are wrapped with the delete-document message. On success this
                // object's reference and properties are left as they were.
                throw new AlfrescoNetClientException(Resource.msgDeleteDoc, ex);
            }
        }

        /// <summary>
        /// Get value of a document property
        /// </summary>
        /// <param name="prop">Property name</param>
        /// <returns>Property value, or empty string if the property is not set</returns>
        public string GetProperty(string prop)
        {

            // Scans the properties held on this object for the first entry whose name equals prop
            // exactly, so callers must pass the same name form the server stored, such as
            // Constants.PROP_NAME. No server call is made and the connection is not checked.
            foreach (global::Alfresco.WebServices.NamedValue parameter in base.properties)
            {

                if (parameter.name == prop)
                {
                    // Only the single-value field is returned; a multi-valued property's values
                    // array is not consulted here.
                    return parameter.value;
                }
            }

            return "";
        }

        /// <summary>
        /// Get categories assigned to document.
        /// </summary>
        /// <returns>List of assigned categories.</returns>
        public CategoryNode[] GetCategories()
        {
            if (!this.parent.IsValid)
            {
                throw new AlfrescoNetClientException(Resource.msgNoConnection);
            }

            // Results are collected in a list and returned as an array, so a document with no
            // categories property yields an empty array, not null.
            List<CategoryNode> categories = new List<CategoryNode>();
            try
            {
                Alfresco.WebServices.Store store = new Alfresco.WebServices.Store();
                store.scheme = "workspace";
                store.address = "SpacesStore";
                
                RepositoryService repositoryService = WebServiceFactory.getRepositoryService();

                for (int i = 0; i < base.properties.Length; i++)
                {
                    // Only the property with the exact content-model categories QName is read.
                    // Each of its values is a node reference string whose uuid is the text after
                    // the last slash.
                    if (base.properties[i].name == "{http://www.alfresco.org/model/content/1.0}categories")
                    {
                        foreach (string s in base.properties[i].values)
                        {
                            string uid = s.Substring(s.LastIndexOf('/') + 1);

                            // Each uuid is resolved to a CategoryNode through the owning
                            // connection, one lookup per assigned category, in stored order.
                            CategoryNode cat = parent.CategoryFromUuid(uid);
                            categories.Add(cat);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                throw new AlfrescoNetClientException(Resource.msgGetCategories, ex);
            }
            return categories.ToArray();
        }

        /// <summary>
        /// Set document categories.
        /// </summary>
        /// <param name="categories">List of categories to be assigned.</param>
        public void SetCategories(CategoryNode[] categories)
        {
            if (!this.parent.IsValid)
            {
                throw new AlfrescoNetClientException(Resource.msgNoConnection);
            }
            // The classifiable aspect is added first when this object's aspect list lacks it. This
            // runs before the try, so an AddAspect failure keeps AddAspect's own message.
            if (!HasAspect(Constants.ASPECT_CLASSIFIABLE))
            {
                AddAspect(Constants.ASPECT_CLASSIFIABLE);
            }

            try
            {
                Alfresco.WebServices.Store store = new Alfresco.WebServices.Store();
                store.scheme = "workspace";
                store.address = "SpacesStore";

                RepositoryService repositoryService = WebServiceFactory.getRepositoryService();
                ClassificationService classificationService = WebServiceFactory.getClassificationService();

                Reference reference = new Reference();
                reference.store = store;
                reference.path = base.reference.path;
                reference.uuid = base.reference.uuid;

                Predicate documents = new Predicate();
                documents.Items = new object[] { reference };
                // The given categories become an array of their references in the caller's order;
                // an empty input sends an empty reference list.
                Reference[] cat_array = new Reference[categories.Length];
                int counter = 0;
                foreach (CategoryNode cat in categories)
                {
                    cat_array[counter] = cat.reference;
                    counter++;
                }

                // All references go into one AppliedCategory under the generalclassifiable
                // classification, the only classification this method writes.
                AppliedCategory appCat = new AppliedCategory();
                appCat.categories = cat_array;
                appCat.classification = Constants.createQNameString("http://www.alfresco.org/model/content/1.0", "generalclassifiable");
                AppliedCategory[] applies = new AppliedCategory[] { appCat };

                // The call targets this document alone, selected by its path and uuid.
                classificationService.setCategories(documents, applies);
            }
            catch (Exception ex)
            {
                throw new AlfrescoNetClientException(Resource.msgSetCategories, ex);
            }
        }

        /// <summary>
        /// Set document tags.
        /// </summary>
        /// <param name="tags">List of tags to be assigned.</param>
        public void SetTags(ObjectTag[] tags)
        {
            if (!this.parent.IsValid)
            {
                throw new AlfrescoNetClientException(Resource.msgNoConnection);
            }
            try
            {
                // The taggable aspect QName is built once and used three ways: to check and add
                // the aspect, as the aspect in the CML, and as the name of the property that
                // carries the tag references.
                string tagAspectID = Constants.createQNameString("http://www.alfresco.org/model/content/1.0", "taggable");
                if (!HasAspect(tagAspectID))
                {
                    AddAspect(tagAspectID);
                }

                Alfresco.WebServices.Store store = new Alfresco.WebServices.Store();
                store.scheme = "workspace";
                store.address = "SpacesStore";

                RepositoryService repositoryService = WebServiceFactory.getRepositoryService();

                ParentReference reference = new ParentReference();
                reference.store = store;
                reference.path = base.reference.path;
                reference.uuid = base.reference.uuid;

                Predicate documents = new Predicate();
                documents.Items = new object[] { reference };
                // Each tag contributes its nodeRef string in the order given, and the resulting
                // array becomes a single multi-valued property.
                string[] tag_array = new string[tags.Length];
                int counter = 0;
                foreach (ObjectTag tag in tags)
                {
                    tag_array[counter] = tag.nodeRef;
                    counter++;
                }
                NamedValue[] pv = new NamedValue[1];
                NamedValue p = new NamedValue();
                p.name = tagAspectID;
                p.isMultiValue = true;
                p.values = tag_array;

                pv[0] = p;
                CML cml = new CML();
                // The tags are sent inside a CMLAddAspect that carries the property, so the tag
                // values arrive with the aspect and not through a separate CMLUpdate.
                CMLAddAspect aa = new CMLAddAspect();
                aa.aspect = tagAspectID;
                aa.property = pv;
                aa.where = documents;
                cml.addAspect = new CMLAddAspect[] { aa };
                repositoryService.update(cml);
            }
            catch (Exception ex)
            {
                throw new AlfrescoNetClientException(Resource.msgSetTags, ex);
            }
        }

        /// <summary>
        /// Get document tags.
        /// </summary>
        public string[] GetTags()
        {

            if (!this.parent.IsValid)
            {
                throw new AlfrescoNetClientException(Resource.msgNoConnection);
            }

            // Targets the node tags endpoint for this node in workspace/SpacesStore, with the
            // ticket as alf_ticket. For example, uuid abc-123 gives
            // EndPoint/service/api/node/workspace/SpacesStore/abc-123/tags?alf_ticket= followed by
            // the ticket.
            var uri = this.parent.EndPoint + "/service/api/node/workspace/SpacesStore/"+reference.uuid+"/tags?alf_ticket=" + AuthenticationUtils.Ticket;

            // ret holds the raw response text outside the try, so the catch block can fall back to
            // parsing it when JSON deserialization fails.
            string ret = "";

            List<string> list = new List<string>();

            try
            {
                // A plain GET with no keep-alive and the connection's timeout; the whole response
                // body is read as text.
                var request = WebRequest.Create(uri) as HttpWebRequest;
                request.Method = System.Net.WebRequestMethods.Http.Get;
                request.KeepAlive = false;
                request.Timeout = this.parent.Timeout;
                request.ContentType = "UTF-8";

                var responseStream = request.GetResponse().GetResponseStream();
                var reader = new StreamReader(responseStream);

                ret = reader.ReadToEnd();
                reader.Close();

                // A non-empty body is parsed as a JSON array of strings. An empty body leaves the
                // list empty, so an empty array is returned.
                if (ret != "")
                {
                    list = JsonConvert.DeserializeObject<List<string>>(ret);
                }
            }
            catch (Exception ex) {

                // A failed request leaves no text to fall back on, so its error is passed on.
                if (ret == "")
                {
                    throw new AlfrescoNetClientException(Resource.msgGetTagsForNode, ex);
                }
                String[] lineData = ret.Split(new char[] { '\n' });
                for (int i = 0; i < lineData.Length; i++)
                {
                    string temp = lineData[i].Trim(new char[] { '\r', '\t' });
                    if (temp[0] != '[' && temp[0] != ']')
                    {
                        if (i < lineData.Length - 2)
                        {
                            temp = temp.Substring(0, temp.Length - 1);
                        }
                        list.Add(temp);
                    }
                }
            }


            if (list.Count > 0)
            {
                // Tags come back sorted with the default string comparer, whichever parse path
                // produced them.
                list.Sort();
            }

            return list.ToArray();
        }

        /// <summary>
        /// Delete category from document.
        /// </summary>
        /// <param name="category">Category to be deleted.</param>
        public void DeleteCategory(CategoryNode category)
        {
            if (!this.parent.IsValid)
            {
                throw new AlfrescoNetClientException(Resource.msgNoConnection);
            }
            // The category must already be on this object's category list, checked locally by
            // uuid; otherwise the not-exist error is thrown before any server call and is not
            // wrapped.
            if (!HasCategory(category))
            {
                throw new AlfrescoNetClientException(Resource.msgCategoryNotExist);
            }

            try
            {
                Alfresco.WebServices.Store store = new Alfresco.WebServices.Store();
                store.scheme = "workspace";
                store.address = "SpacesStore";
                
                RepositoryService repositoryService = WebServiceFactory.getRepositoryService();
                ClassificationService classificationService = WebServiceFactory.getClassificationService();

                Reference reference = new Reference();
                reference.store = store;
                reference.path = base.reference.path;
                reference.uuid = base.reference.uuid;

                Predicate documents = new Predicate();
                documents.Items = new object[] { reference };
                List<Reference> cat_array = new List<global::Alfresco.WebServices.Reference>() ;
                AppliedCategory appCat = new AppliedCategory();
                // The new list is built from every property whose name contains categories. It
                // keeps each stored reference except those whose uuid equals the one being
                // removed, and each kept reference carries only store and uuid.
                for (int i = 0; i < base.properties.Length; i++)
                {
                    if (base.properties[i].name.Contains("categories"))
                    {
                        foreach (string s in base.properties[i].values)
                        {
                            string uid = s.Substring(s.LastIndexOf('/') + 1);
                            Reference r = new Reference();
                            r.store = store;
                            r.uuid = uid;
                            if (!r.uuid.Equals(category.reference.uuid))
                            {
                                cat_array.Add(r);
                            }
                        }
                    }
                }

                // The remaining references are sent as this document's whole generalclassifiable
                // list, so removing its only category sends an empty list.
                appCat.categories = cat_array.ToArray();
                appCat.classification = Constants.createQNameString("http://www.alfresco.org/model/content/1.0", "generalclassifiable");
                AppliedCategory[] applies = new AppliedCategory[] { appCat };

                classificationService.setCategories(documents, applies);
            }
            catch (Exception ex)
            {
                throw new AlfrescoNetClientException(Resource.msgDeleteCategory, ex);
            }
        }

        /// <summary>
        /// Get version history for document.
        /// </summary>
        /// <returns>List of document versions.</returns>
        public VersionHistoryDetails[] GetVersionHistory()
        {
            if (!this.parent.IsValid)
            {
                throw new AlfrescoNetClientException(Resource.msgNoConnection);
            }
            VersionHistoryDetails[] versionList = null;
            string versionableAspect = Constants.ASPECT_VERSIONABLE;
            // The versionable aspect is required on this object's aspect list; without it the
            // method throws before any server call, and that error is not wrapped.
            if (!HasAspect(versionableAspect))
            {
                throw new AlfrescoNetClientException(Resource.msgVersionableNotallowed);
            }

            try
            {
                VersionHistory history = new VersionHistory();

                AuthoringService aut = WebServiceFactory.getAuthoringService();
                Reference reference = new Reference();
                reference.store = new global::Alfresco.WebServices.Store();
                reference.store.address = "SpacesStore";
                reference.store.scheme = "workspace";
                reference.uuid = base.reference.uuid;

                history = aut.getVersionHistory(reference);
                // One VersionHistoryDetails is produced per server version, in the order the
                // server returns them, with date, creator and label copied across.
                versionList = new VersionHistoryDetails[history.versions.Length];

                for (int i = 0; i < history.versions.Length; i++)
                {
                    versionList[i] = new VersionHistoryDetails();
                    versionList[i].Date = history.versions[i].created;
                    versionList[i].Author = history.versions[i].creator;
                    versionList[i].Version = history.versions[i].label;
                    // Version notes come from the first commentary named description; a version
                    // without one leaves VersionNotes unset by this loop.
                    for (int j = 0; j < history.versions[i].commentaries.Length; j++)
                    {
                        if (history.versions[i].commentaries[j].name.Equals("description"))
                        {
                            versionList[i].VersionNotes = history.versions[i].commentaries[j].value;
                            break;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                throw new AlfrescoNetClientException(Resource.msgGetVersionHistory, ex);
            }
            return versionList;
        }

        /// <summary>
        /// Get reference to version node from verison number
        /// </summary>
        /// <param name="version">Version number</param>
        /// <returns>Version node for specified version</returns>
        public DocumentNode GetNodeFromVersion(String version)
        {
            if (!this.parent.IsValid)
            {
                throw new AlfrescoNetClientException(Resource.msgNoConnection);
            }
            // node stays null when no version has the given label or the matching version has no
            // node-uuid commentary, so callers must handle a null result.
            DocumentNode node = null;
            VersionHistory hist = new VersionHistory();
            try
            {
                AuthoringService aut = WebServiceFactory.getAuthoringService();
                Reference reference = new Reference();
                reference.store = new global::Alfresco.WebServices.Store();
                reference.store.address = "SpacesStore";
                reference.store.scheme = "workspace";
                reference.uuid = base.reference.uuid;

                hist = aut.getVersionHistory(reference);
                string uuid = null;
                for (int i = 0; i < hist.versions.Length; i++)
                {
                    // Labels are compared with exact, case-sensitive string equality, and the
                    // first matching version ends the outer search.
                    if (hist.versions[i].label.Equals(version))
                    {
                        // The inner loop does not stop at the first node-uuid entry, so if several
                        // exist the last one wins.
                        for (int j = 0; j < hist.versions[i].commentaries.Length; j++)
                        {
                            if (hist.versions[i].commentaries[j].name.Equals("node-uuid"))
                            {
                                uuid = hist.versions[i].commentaries[j].value;
                            }
                        }
                        break;
                    }
                }

                if (uuid != null)
                {
                    // The version node is looked up in the version2Store store, not SpacesStore,
                    // by that uuid, with the path set to /app:company_home.
                    Store store = new Store();
                    store.scheme = "workspace";
                    store.address = "version2Store";

                    RepositoryService repositoryService = WebServiceFactory.getRepositoryService();

                    Reference refFromNode = new Reference();
                    refFromNode.store = store;
                    refFromNode.uuid = uuid;
                    refFromNode.path = "/app:company_home";

                    global::Alfresco.WebServices.Predicate p1 = new global::Alfresco.WebServices.Predicate();
                    p1.Items = new object[] { refFromNode };
                    Node[] results = repositoryService.get(p1);

                    // The first node returned is wrapped as a new DocumentNode sharing this
                    // object's connection. An empty result raises an index error, which the catch
                    // reports with the get-node-from-version message.
                    node = new DocumentNode(this.parent, results[0]);
                }
            }
            catch (Exception ex)
            {
                throw new AlfrescoNetClientException(Resource.msgGetNodeFromVersion, ex);
            }

            return node;
        }

        /// <summary>
        /// Get document metadata.
        /// </summary>
        /// <returns>List of document metadata.</returns>
        public MetaData[] GetMetadata()
        {
            if (!this.parent.IsValid)
            {
                throw new AlfrescoNetClientException(Resource.msgNoConnection);
            }
            List<MetaData> metalist = new List<MetaData>();
            try
            {
                global::Alfresco.WebServices.Query queryContent = new global::Alfresco.WebServices.Query();
                queryContent.language = "lucene";
                queryContent.statement = "PATH:\"" + base.reference.path + "\"";
                Store store = new Store();
                store.scheme = "workspace";
                store.address = "SpacesStore";

                RepositoryService repositoryService = WebServiceFactory.getRepositoryService();

                Reference reference = new Reference();
                reference.store = store;
                reference.path = base.reference.path;
                reference.uuid = base.reference.uuid;

                Predicate documents = new Predicate();
                documents.Items = new object[] { reference };
                // Unlike the other readers, this fetches the node from the repository by path and
                // uuid and reads the first returned node's properties, not the ones cached on this
                // object.
                Node[] nodes = repositoryService.get(documents);
                for (int i = 0; i < nodes[0].properties.Length; i++)
                {
                    // Every property except the content property becomes one MetaData entry.
                    if (!nodes[0].properties[i].name.Equals("{http://www.alfresco.org/model/content/1.0}content"))
                    {
                        int position = nodes[0].properties[i].name.LastIndexOf("}");
                        string model = nodes[0].properties[i].name.Substring(0, position + 1);
                        string metaname = nodes[0].properties[i].name.Substring(position + 1);
                        string metadata = "";

                        // Multi-valued properties are joined with a space after each value, so
                        // values a and b become "a b " with a trailing space; single-valued
                        // properties use value as is.
                        if (nodes[0].properties[i].isMultiValue == true)
                        {
                            foreach (String s in nodes[0].properties[i].values)
                            {
                                metadata = metadata + s + " ";
                            }
                        }
                        else
                        {
                            metadata = nodes[0].properties[i].value;
                        }
                        MetaData temp = new MetaData(metaname, metadata, model);
                        metalist.Add(temp);
                    }
                }
            }
            catch (Exception ex)
            {
                throw new AlfrescoNetClientException(Resource.msgGetMetadata, ex);
            }
            return metalist.ToArray();
        }

        /// <summary>
        /// Set document metadata.
        /// </summary>
        /// <param name="metadata">List of metadata to be stored.</param>
        public void SetMetadata(MetaData[] metadata)
        {
            if (!this.parent.IsValid)
            {
                throw new AlfrescoNetClientException(Resource.msgNoConnection);
            }
            try
            {
                Alfresco.WebServices.Store store = new Alfresco.WebServices.Store();
                store.scheme = "workspace";
                store.address = "SpacesStore";

                RepositoryService repositoryService = WebServiceFactory.getRepositoryService();

                Reference reference = new Reference();
                reference.store = store;
                reference.path = base.reference.path;
                reference.uuid = base.reference.uuid;

                Predicate documents = new Predicate();
                documents.Items = new object[] { reference };
                // One single-valued NamedValue is built per input entry, in input order; an empty
                // input array sends an update with no properties.
                global::Alfresco.WebServices.NamedValue[] meta_array = new global::Alfresco.WebServices.NamedValue[metadata.Length];
                for (int i = 0; i < metadata.Length; i++)
                {
                    global::Alfresco.WebServices.NamedValue meta = new global::Alfresco.WebServices.NamedValue();
                    // The property name is the QName built from the entry's Model and Name through
                    // createQNameString.
                    meta.name = Constants.createQNameString(metadata[i].Model, metadata[i].Name);
                    // The runtime type of Value picks the text form. Float, double and decimal use
                    // the invariant culture, so the decimal separator is always a dot: 3.5 is sent
                    // as 3.5 even where the current culture would write 3,5. Other types use their
                    // own ToString. A null Value fails here and is reported with the set-metadata
                    // message.
                    if (metadata[i].Value.GetType() == typeof(float))
                    {
                        float temp = (float)metadata[i].Value;
                        meta.value = temp.ToString(CultureInfo.InvariantCulture);
                    }
                    else if (metadata[i].Value.GetType() == typeof(double))
                    {
                        double temp = (double)metadata[i].Value;
                        meta.value = temp.ToString(CultureInfo.InvariantCulture);
                    }
                    else if (metadata[i].Value.GetType() == typeof(decimal))
                    {
                        decimal temp = (decimal)metadata[i].Value;
                        meta.value = temp.ToString(CultureInfo.InvariantCulture);
                    }    
                    else
                    {
                        meta.value = metadata[i].Value.ToString();

                    }
                    meta.isMultiValue = false;
                    meta_array[i] = meta;
                }

                // The whole array goes in one CMLUpdate aimed at this document, so all given
                // properties are written by a single repository update call.
                CMLUpdate update = new CMLUpdate();
                update.property = meta_array;
                update.where = documents;

                CML cml = new CML();
                cml.update = new CMLUpdate[] { update };

                repositoryService.update(cml);
            }
            catch (Exception ex)
            {
                throw new AlfrescoNetClientException(Resource.msgSetMetadata, ex);
            }
        }

        /// <summary>
        /// Revert document to specific version.
        /// </summary>
        /// <param name="version">Version number to revert to.</param>
        public void RevertVersion(string version)
        {
            if (!this.parent.IsValid)
            {
                throw new AlfrescoNetClientException(Resource.msgNoConnection);
            }
            try
            {
                AuthoringService authoringService = WebServiceFactory.getAuthoringService();

                // The document reference is built from this node's path and uuid in SpacesStore.
                Reference reference = new Reference();
                reference.store = new Alfresco.WebServices.Store();
                reference.store.address = "SpacesStore";
                reference.store.scheme = "workspace";
                reference.uuid = base.reference.uuid;
                reference.path = base.reference.path;

                // The version label is passed unchanged to revertVersion; any server failure is
                // wrapped with the revert-version message.
                authoringService.revertVersion(reference, version);
            }
            catch (Exception ex)
            {
                throw new AlfrescoNetClientException(Resource.msgRevertVersion, ex);
            }
        }

        /// <summary>
        /// Delete version node from repostitory.
        /// </summary>
        /// <param name="version">Version node to be deleted.</param>
        public void DeleteVersionNode(DocumentNode version)
        {
            if (!this.parent.IsValid)
            {
                throw new AlfrescoNetClientException(Resource.msgNoConnection);
            }
            try
            {
                // Deletion targets the version2Store store using the path and uuid of the given
                // version node, such as one returned by GetNodeFromVersion; this document's own
                // reference is not used.
                Store history = new Store();
                history.scheme = "workspace";
                history.address = "version2Store";

                RepositoryService repositoryService = WebServiceFactory.getRepositoryService();

                ParentReference del_ref = new ParentReference();
                del_ref.store = history;
                del_ref.path = version.reference.path;
                del_ref.uuid = version.reference.uuid;
                Predicate del_pred = new Predicate();
                del_pred.Items = new object[] { del_ref };
                CMLDelete del = new CMLDelete();
                del.where = del_pred;

                CML cml = new CML();
                cml.delete = new CMLDelete[] { del };

                repositoryService.update(cml);
            }
            catch (Exception ex)
            {
                throw new AlfrescoNetClientException(Resource.msgDeleteVersion, ex);
            }
        }

        /// <summary>
        /// Add version node for document.
        /// </summary>
        /// <param name="filePath">Path to file containing version content.</param>
        public void AddVersion(string filePath)
        {
            if (!this.parent.IsValid)
            {
                throw new AlfrescoNetClientException(Resource.msgNoConnection);
            }
            try
            {
                // The new content is read whole into memory before any server call, so a missing
                // file fails before the checkout happens.
                FileStream file = new FileStream(filePath, FileMode.Open);
                int size = (int)file.Length;
                byte[] content = new byte[size];
                file.Read(content, 0, size);
                file.Close();

                RepositoryService repositoryService = WebServiceFactory.getRepositoryService();
                AuthoringService authoringService = WebServiceFactory.getAuthoringService();
                ContentService contentService = WebServiceFactory.getContentService();

                Reference reference = new Reference();
                reference.store = new Alfresco.WebServices.Store();
                reference.store.address = "SpacesStore";
                reference.store.scheme = "workspace";
                reference.uuid = base.reference.uuid;

                Predicate workingDocument = new Predicate();
                workingDocument.Items = new object[] { reference };

                // Checkout creates a working copy of this document, and its first returned
                // reference is where the new content goes.
                CheckoutResult result = authoringService.checkout(workingDocument, null);

                Reference copyReference = new Reference();

                copyReference = result.workingCopies[0];

                ContentFormat format = new ContentFormat();
                format.encoding = "UTF-8";

                // The bytes are written to the working copy's content property, declared as UTF-8,
                // not to the original document.
                contentService.write(copyReference, Constants.PROP_CONTENT, content, format);

                Predicate checkinPredicate = new Predicate();
                checkinPredicate.Items = new object[] { copyReference };

                // Checking in the working copy, with this object's stored properties, completes
                // the new version.
                authoringService.checkin(checkinPredicate, base.properties, false);
            }
            catch (Exception ex)
            {
                throw new AlfrescoNetClientException(Resource.msgAddVersion, ex);
            }
        }

        /// <summary>
        /// Check if document has aspect
        /// </summary>
        /// <param name="aspect">Aspect to check</param>
        /// <returns>True if document has specified aspect otherwise False</returns>
        public bool HasAspect(string aspect)
        {
            // Exact string comparison against the aspects held on this object, with no server call
            // and no connection check.
            foreach (string a in base.aspects)
            {
                if (a == aspect)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Check if document has category
        /// </summary>
        /// <param name="category">Category to check</param>
        /// <returns>True if the given category is already assigned to document otherwise False</returns>
        public bool HasCategory(CategoryNode category)
        {
            // Looks at any property whose name contains categories and compares the given
            // category's uuid with the text after the last slash of each stored reference; the
            // first match returns true.
            for (int i = 0; i < base.properties.Length; i++)
            {
                if (base.properties[i].name.Contains("categories"))
                {
                    foreach (string categoryReference in base.properties[i].values)
                    {
                            string uid = categoryReference.Substring(categoryReference.LastIndexOf('/') + 1);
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
        /// Add aspect to document
        /// </summary>
        /// <param name="aspect">Aspect to add</param>
        public void AddAspect(string aspect)
        {
            if (!this.parent.IsValid)
            {
                throw new AlfrescoNetClientException(Resource.msgNoConnection);
            }
            // An aspect already listed on this object is refused with the aspect-exists error
            // before any server call; this error is not wrapped.
            if (HasAspect(aspect))
            {
                throw new AlfrescoNetClientException(Resource.msgDocAspectExist);
            }
            try
            {
                Store parentstore = new Store();
                parentstore.scheme = "workspace";
                parentstore.address = "SpacesStore";

                RepositoryService repositoryService = WebServiceFactory.getRepositoryService();

                ParentReference reference = new ParentReference();
                reference.store = parentstore;
                reference.path = base.reference.path;
                reference.uuid = base.reference.uuid;

                Predicate documents = new Predicate();
                documents.Items = new object[] { reference };

                // A CMLAddAspect with no properties attaches the aspect alone, whereas SetTags
                // uses the same command with a property to add tag values.
                CMLAddAspect aa = new CMLAddAspect();
                aa.aspect = aspect;
                aa.where = documents;

                CML cml = new CML();
                cml.addAspect = new CMLAddAspect[] { aa };

                repositoryService.update(cml);
            }
            catch (Exception ex)
            {
                throw new AlfrescoNetClientException(Resource.msgAddAspect, ex);
            }
        }

        /// <summary>
        /// Delete aspect from node
        /// </summary>
        /// <param name="aspect">Aspect to delete</param>
        public void DeleteAspect(string aspect)
        {
            if (!this.parent.IsValid)
            {
                throw new AlfrescoNetClientException(Resource.msgNoConnection);
            }
            // An aspect not listed on this object is refused with the aspect-not-exist error
            // before any server call.
            if (!HasAspect(aspect))
            {
                throw new AlfrescoNetClientException(Resource.msgDocAspectNotExist);
            }
            try
            {
                Store parentstore = new Store();
                parentstore.scheme = "workspace";
                parentstore.address = "SpacesStore";

                RepositoryService repositoryService = WebServiceFactory.getRepositoryService();

                ParentReference reference = new ParentReference();
                reference.store = parentstore;
                reference.path = base.reference.path;
                reference.uuid = base.reference.uuid;

                Predicate documents = new Predicate();
                documents.Items = new object[] { reference };

                // A single CMLRemoveAspect, aimed at this document by path and uuid, detaches the
                // aspect in one repository update call.
                CMLRemoveAspect ra = new CMLRemoveAspect();
                ra.aspect = aspect;
                ra.where = documents;
                
                CML cml = new CML();
                cml.removeAspect = new CMLRemoveAspect[] { ra };

                repositoryService.update(cml);
            }
            catch (Exception ex)
            {
                throw new AlfrescoNetClientException(Resource.msgDeleteAspect, ex);
            }
        }
    }
}
