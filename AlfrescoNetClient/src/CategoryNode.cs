using System;
using System.Collections.Generic;
using AlfrescoNetClient.Properties;
using Alfresco;
using Alfresco.WebServices;
using System.Net;
using System.IO;

namespace AlfrescoNetClient
{
    /// <summary>
    /// This is the same as a space but we can add categories
    /// </summary>
    public class CategoryNode:AlfrescoNode
    {
        /// <summary>
        /// internal ctor used to construct the space node
        /// </summary>
        /// <param name="parent"></param>
        /// <param name="node"></param>
        internal CategoryNode(AlfrescoNet parent, Node node)
            : base(parent, node)
        {

        }

        /// <summary>
        /// Add a sub category to this category, using the REST api
        /// Categories for 1.4 and previous servers do not accept lower case category names
        /// </summary>
        /// <param name="newCategoryName">The name of the sub category</param>
        /// <param name="newCategoryDescription">The description of the sub category</param>
        /// <returns>The new categolry</returns>
        public CategoryNode AddSubCategoryREST(string newCategoryName, string newCategoryDescription)
        {
            // The connection check comes first so no request is built or sent without a valid
            // session; the ticket is read from AuthenticationUtils and passed in the query string.
            if (!parent.IsValid) throw new AlfrescoNetClientException(Resource.msgNoConnection);
            //Create the REST URI
            string uri = parent.EndPoint + "/service/api/category/" + 
                this.reference.store.scheme + "/" + this.reference.store.address + "/" + 
                this.reference.uuid + "?alf_ticket=" + Alfresco.WebServices.AuthenticationUtils.Ticket;

            // Starts empty so a failed read leaves no stale reply; newSubCategory stays null
            // unless a node ref is parsed from the reply.
            string reply = "";
            CategoryNode newSubCategory=null;

            try
            {
                //Create the web request for the given uri
                HttpWebRequest request = WebRequest.Create(uri) as HttpWebRequest;
                //specify the method HttpWebRequestMethod.Post
                request.Method = "POST";
                //Set the Keep Alive to false as it causes a "307 Temporary Redirect" when set to true
                request.KeepAlive = false;
                //make sure the Timeout is set
                request.Timeout = parent.Timeout;
                //set the accepted language to English
                request.Headers.Add("Accept-Language", "en-us");
                //Set the ContentType to JSON with UTF-8 character encoding.
                request.ContentType = "application/json; charset=UTF-8";

                //Line break placed around the request body
                string postData = "\r\n";
                //Append the json string data with the name of the new category
                postData = postData + "{ \"name\" : " + Newtonsoft.Json.JsonConvert.ToString(newCategoryName) + "}" + postData;
                //Convert the request to a byte array
                byte[] data = System.Text.Encoding.UTF8.GetBytes(postData);
                //set the content length of the request
                request.ContentLength = data.Length;
                //Create the byte array for the request stream
                byte[] bytes = new byte[request.ContentLength];
                //Start the copy index at 0.
                int index = 0;
                // bytes is sized from ContentLength, which equals data.Length, so this copies the
                // whole body and index ends at data.Length.
                Array.Copy(data, 0, bytes, index, data.Length);
                index += data.Length;
                //Write the request content to the http request
                Stream stream = request.GetRequestStream();
                // The body is written before GetResponse; ContentLength must match the bytes
                // written or the request fails.
                stream.Write(bytes, 0, bytes.Length);
                stream.Flush();
                stream.Close();

                //Get the response from the request
                Stream szReadStream = request.GetResponse().GetResponseStream();
                // StreamReader decodes with UTF-8 by default, matching the charset sent in
                // ContentType.
                StreamReader sr = new StreamReader(szReadStream);
                //Get the reply as a string
                reply = sr.ReadToEnd();
                sr.Close();

                //try to find the node ref inside the results
                int index1 = reply.IndexOf("Node Ref:");
                // A reply without "Node Ref:" leaves the result null, and the method then returns
                // null rather than throwing.
                if (index1 >= 0)
                {
                    // Skips the nine characters of "Node Ref:" plus the one that follows it, so the
                    // value starts right after that separator.
                    string uuid = reply.Substring(index1 + 10);
                    // The ref ends at the next double quote; with no quote, nothing is parsed and
                    // null is returned.
                    int index2 = uuid.IndexOf('\"');
                    if (index2 >= 0)
                    {
                        //Get the uuid from the string
                        uuid = uuid.Substring(0, index2);
                        //split data to get the uuid of the css
                        string[] uuidParts = uuid.Split(new char[] { '/' });
                        if (uuidParts.Length > 0)
                        {
                            //get the subcategory from the uuid
                            string refUuid = uuidParts[uuidParts.Length - 1];
                            // The REST body carries only the name, so the description is set by a
                            // second call once the node is found.
                            newSubCategory = parent.CategoryFromUuid(refUuid);
                        }
                    }
                }

                //if we succeeded in creating a new category set the description also
                if (newSubCategory != null)
                {
                    // A failure here is wrapped like a creation failure, even though the category
                    // already exists on the server.
                    newSubCategory.SetDescription(newCategoryDescription);
                }
            }
            catch (Exception ex)
            {
                // Every failure, including a failed description update, is reported with the
                // category name appended to the message.
                throw new AlfrescoNetClientException(Resource.msgAddCategory + " " + newCategoryName, ex);
            }
            return newSubCategory;
        }

        /// <summary>
        /// Add a sub category to this category
        /// </summary>
        /// <param name="newCategoryName">The name of the sub category</param>
        /// <param name="newCategoryDescription">The description of the sub category</param>
        /// <returns>The new categolry</returns>
        public CategoryNode AddSubCategory(string newCategoryName, string newCategoryDescription)
        {
            // Unlike the REST variant, this path sends name and description together in one CML
            // create.
            if (!parent.IsValid) throw new AlfrescoNetClientException(Resource.msgNoConnection);
            CategoryNode newSubCategory=null;

            try
            {
                Store store = new Store();
                store.scheme = "workspace";
                store.address = "SpacesStore";

                RepositoryService repositoryService = WebServiceFactory.getRepositoryService();

                //Create the location of the new category

                Alfresco.WebServices.ParentReference newCategoryLocation = new ParentReference();

                newCategoryLocation.store=store;
                newCategoryLocation.associationType=Constants.SUBCATEGORIES;
                // The child association name is the category name qualified with the content model
                // namespace.
                newCategoryLocation.childName = Constants.createQNameString(Constants.NAMESPACE_CONTENT_MODEL, newCategoryName);
                //the parent is this
                newCategoryLocation.path = reference.path;
                newCategoryLocation.uuid = reference.uuid;

                //Add the valid cm:name and the description
                NamedValue newName=new NamedValue();
                newName.name = Constants.PROP_NAME;
                newName.value= newCategoryName;
                newName.isMultiValue= false;

                NamedValue newDescr=new NamedValue();
                newDescr.name = Constants.PROP_DESCRIPTION;
                newDescr.value= newCategoryDescription;
                newDescr.isMultiValue= false;

                NamedValue[] properties = new NamedValue[]{newName, newDescr};

                //Create the new category as a cm:subcategory of this category
                CMLCreate create = new CMLCreate();
                create.parent = newCategoryLocation;

                // The id only labels this create inside the CML batch; it holds one create, so "1"
                // is enough.
                create.id = "1";

                create.type = Constants.createQNameString(Constants.NAMESPACE_CONTENT_MODEL, "category");
                create.property = properties;

                CML cml = new CML();
                cml.create = new CMLCreate[] { create };

                //Apply the CML
                UpdateResult[] result = repositoryService.update(cml);

                //Create the new category object
                if (result[0] != null)
                {
                    Alfresco.WebServices.Reference referenceSpace=new Alfresco.WebServices.Reference();
                    referenceSpace.store = store;
                    // The new node is reread by the uuid returned in the update result so the
                    // returned object holds the server's properties.
                    referenceSpace.uuid = result[0].destination.uuid;
                    referenceSpace.path = "/cm:categoryRoot/cm:generalclassifiable";

                    Alfresco.WebServices.Predicate predicateSpace = new Alfresco.WebServices.Predicate();
                    predicateSpace.Items = new object[] { referenceSpace };

                    // Only the first returned node is used; an empty result throws here and is
                    // wrapped as an add failure.
                    Node[] nodes = repositoryService.get(predicateSpace);

                    newSubCategory = new CategoryNode(parent, nodes[0]);
                }
            }
            catch (Exception ex)
            {
                throw new AlfrescoNetClientException(Resource.msgAddCategory + " " + newCategoryName, ex);
            }
            return newSubCategory;
        }

        /// <summary>
        /// Get all the sub categories that belong to this category
        /// </summary>
        /// <returns></returns>
        public CategoryNode[] GetSubCategories()
        {
            if (!parent.IsValid) throw new AlfrescoNetClientException(Resource.msgNoConnection);
            List<CategoryNode> subcategories = new List<CategoryNode>();

            try
            {
                Store store = new Store();
                store.scheme = "workspace";
                store.address = "SpacesStore";

                RepositoryService repositoryService = WebServiceFactory.getRepositoryService();
                ContentService contentService = WebServiceFactory.getContentService();
                AuthoringService authoringService = WebServiceFactory.getAuthoringService();

                Alfresco.WebServices.Reference reference = new Alfresco.WebServices.Reference();
                reference.store = store;
                reference.uuid = this.reference.uuid;
                reference.path = this.reference.path;

                QueryResult queryResult = repositoryService.queryChildren(reference);
                // A null rows array means no children, and an empty array is returned.
                if (queryResult.resultSet.rows != null)
                {
                    foreach (ResultSetRow row in queryResult.resultSet.rows)
                    {
                        //Only get categories
                        if (row.node.type.Contains("category"))
                        {
                            Alfresco.WebServices.Reference referenceSubspace=new Alfresco.WebServices.Reference();
                            referenceSubspace.store = store;
                            referenceSubspace.uuid = row.node.id;
                            // The node is fetched by uuid, with this fixed path set beside it on
                            // the reference.
                            referenceSubspace.path = "/app:company_home";

                            Alfresco.WebServices.Predicate predicateSubspace = new Alfresco.WebServices.Predicate();
                            predicateSubspace.Items = new object[] { referenceSubspace };

                            Node[] nodes = repositoryService.get(predicateSubspace);

                            // One extra get runs per matching child, so the cost grows with the
                            // number of sub-categories.
                            subcategories.Add(new CategoryNode(parent, nodes[0]));
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                throw new AlfrescoNetClientException(Resource.msgGetSubCategories, ex);
            }
            return subcategories.ToArray();
        }

        /// <summary>
        /// Sets the description for this category
        /// </summary>
        /// <param name="newDescription"></param>
        public void SetDescription(string newDescription)
        {
            // Only cm:description is sent; other properties are left as they are.
            if (!parent.IsValid) throw new AlfrescoNetClientException(Resource.msgNoConnection);
            Store store = new Store();
            store.scheme = "workspace";
            store.address = "SpacesStore";

            RepositoryService repositoryService = WebServiceFactory.getRepositoryService();
            try
            {
                Alfresco.WebServices.Reference reference = new Alfresco.WebServices.Reference();
                reference.store = store;
                reference.uuid = this.reference.uuid;
                reference.path = this.reference.path;

                Predicate predicate = new Predicate();
                predicate.Items = new object[] { reference };

                NamedValue[] properties = new NamedValue[1];
                NamedValue newDescr = new NamedValue();
                newDescr.name = Constants.PROP_DESCRIPTION;
                newDescr.value = newDescription;
                newDescr.isMultiValue = false;
                properties[0] = newDescr;

                CMLUpdate updateCategory = new CMLUpdate();
                updateCategory.property = properties;
                updateCategory.where = predicate;

                CML updateSpaceCML = new CML();
                updateSpaceCML.update = new CMLUpdate[] { updateCategory };

                repositoryService.update(updateSpaceCML);
            }
            catch (Exception ex)
            {
                throw new AlfrescoNetClientException(Resource.msgSetCategoryDescription, ex);
            }
        }

        /// <summary>
        /// Get the structure path for this category
        /// </summary>
        /// <returns></returns>
        public string GetStructurePath()
        {
            string structurePath = "";
            string marker = "/cm:categoryRoot/cm:generalclassifiable";
            // The path after the general classifiable root and its trailing slash is kept; for
            // ".../cm:generalclassifiable/cm:A/cm:B" that gives "cm:A/cm:B". The root itself gives "".
            string decodedPath = reference.path == marker ? "" : reference.path.Substring(reference.path.IndexOf(marker) + marker.Length + 1);
            string[] splitPath = decodedPath.Split(new Char[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
            if (splitPath.Length > 0)
            {
                //Add the Name of each path part
                foreach (string part in splitPath)
                {
                    // Drops the three-character prefix such as "cm:" and decodes ISO 9075 escapes,
                    // so "cm:My_x0020_Cat" becomes "My Cat".
                    string decoded = ISO9075.decode(part.Substring(3));
                    structurePath = structurePath + decoded + '/';
                }
            }

            // This path is built from local data, but the connection check still throws when the
            // session is invalid.
            if (!parent.IsValid) throw new AlfrescoNetClientException(Resource.msgNoConnection);
            //return the structure path
            return structurePath.TrimEnd(new Char[] { '/' });
        }

        /// <summary>
        /// Get the ui description set for this category
        /// </summary>
        /// <returns>the description</returns>
        public string GetDescription()
        {
            if (!parent.IsValid) throw new AlfrescoNetClientException(Resource.msgNoConnection);
            string desc = "";
            if (!parent.IsValid) throw new AlfrescoNetClientException(Resource.msgNoConnection);
            // Reads the properties cached on this node, with no server call; if the description
            // appears more than once, the last match wins.
            foreach (NamedValue property in this.properties)
            {
                if (property.name == Constants.PROP_DESCRIPTION)
                {
                    desc = property.value;
                }
            }
            return desc;
        }

        /// <summary>
        /// Find documents and spaces that are assigned to this category
        /// </summary>
        /// <returns></returns>
        public object[] GetDocumentsSpaces()
        {
            if (!parent.IsValid) throw new AlfrescoNetClientException(Resource.msgNoConnection);
            List<object> documents = new List<object>();

            try
            {
                Store store = new Store();
                store.scheme = "workspace";
                store.address = "SpacesStore";

                RepositoryService repositoryService = WebServiceFactory.getRepositoryService();
                ContentService contentService = WebServiceFactory.getContentService();
                AuthoringService authoringService = WebServiceFactory.getAuthoringService();


                Query query = new Query();
                query.language = Constants.QUERY_LANG_LUCENE;
                // Lucene PATH query for the members filed under this category's path.
                query.statement = "PATH:\"" + reference.path + "/member\"";

                QueryResult queryResult = repositoryService.query(store, query, false);
                if (queryResult.resultSet.rows != null)
                {
                    foreach (ResultSetRow row in queryResult.resultSet.rows)
                    {
                        Alfresco.WebServices.Reference referenceSubspace=new Alfresco.WebServices.Reference();
                        referenceSubspace.store = store;
                        referenceSubspace.uuid = row.node.id;
                        referenceSubspace.path = "/app:company_home";

                        Alfresco.WebServices.Predicate predicateSubspace = new Alfresco.WebServices.Predicate();
                        predicateSubspace.Items = new object[] { referenceSubspace };

                        Node[] nodes = repositoryService.get(predicateSubspace);


                        // Folder and system folder rows become SpaceNode objects and all others
                        // become DocumentNode, so the array holds mixed types.
                        if ((!row.node.type.Contains("folder")) && (!row.node.type.Contains("systemfolder")))
                        {
                            documents.Add(new DocumentNode(parent, nodes[0]));
                        }
                        else
                        {
                            documents.Add(new SpaceNode(parent, nodes[0]));
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                throw new AlfrescoNetClientException(Resource.msgGetDocumentesSpaces, ex);
            }
            return documents.ToArray();
        }

        /// <summary>
        /// Delete the category node and all its sub categories
        /// </summary>
        public void DeleteCategory()
        {
            if (!parent.IsValid) throw new AlfrescoNetClientException(Resource.msgNoConnection);

            try
            {
                Store store = new Store();
                store.scheme = "workspace";
                store.address = "SpacesStore";

                RepositoryService repositoryService = WebServiceFactory.getRepositoryService();

                ParentReference deleteReference = new ParentReference();
                deleteReference.store = store;
                deleteReference.path = reference.path;
                deleteReference.uuid = reference.uuid;

                Predicate removePredicate = new Predicate();
                removePredicate.Items = new object[] { deleteReference };
                //Delete the node
                CMLDelete delete = new CMLDelete();
                delete.where = removePredicate;

                //actually run the update
                CML removeCML = new CML();
                removeCML.delete = new CMLDelete[] { delete };
                // One CML delete on this node; the summary says its sub-categories go with it, and
                // nothing here removes them one by one.
                repositoryService.update(removeCML);
            }
            catch (Exception ex)
            {
                throw new AlfrescoNetClientException(Resource.msgDeleteCategory, ex);
            }
        }
    }
}
