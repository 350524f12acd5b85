// Stand-in for the document repository server: the web-service methods for sessions, nodes, content, the dictionary and users.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using Alfresco;
using Alfresco.WebServices;

namespace RepositoryServer
{
    public partial class Server
    {
        [WebMethod("AuthenticationService")]
        AuthenticationResult startSession(string username, string password)
        {
            User user;
            if (username == null || !users.TryGetValue(username, out user) || user.Password != password)
                throw new UnauthorizedAccessException("Authentication failed for user " + username);
            string ticket = "TICKET_" + Guid.NewGuid().ToString("N");
            tickets[ticket] = username;
            return new AuthenticationResult { username = username, ticket = ticket, sessionid = ticket };
        }

        [WebMethod("AuthenticationService")]
        void endSession(string ticket)
        {
            tickets.Remove(ticket);
        }

        [WebMethod("RepositoryService")]
        Node[] get(Predicate where)
        {
            return Select(where).Select(ToNode).ToArray();
        }

        [WebMethod("RepositoryService")]
        QueryResult query(Store store, Query query, bool includeMetaData)
        {
            return Rows(RunQuery(store, query));
        }

        [WebMethod("RepositoryService")]
        QueryResult queryChildren(Reference node)
        {
            return Rows(Resolve(node).Children);
        }

        [WebMethod("RepositoryService")]
        QueryResult queryParents(Reference node)
        {
            RepoNode parent = Resolve(node).Parent;
            return Rows(parent == null ? new RepoNode[0] : new[] { parent });
        }

        /// <summary>Runs the statements in this order: create, addAspect, removeAspect, update, delete, move, copy.</summary>
        [WebMethod("RepositoryService")]
        UpdateResult[] update(CML cml)
        {
            List<UpdateResult> results = new List<UpdateResult>();
            Action<string, RepoNode, RepoNode> result = (statement, source, destination) => results.Add(new UpdateResult
            { statement = statement, source = source == null ? null : Ref(source), destination = destination == null ? null : Ref(destination) });
            foreach (CMLCreate c in cml.create ?? new CMLCreate[0])
                result("create", null, CreateNode(Resolve(c.parent), c.parent.associationType, c.parent.childName, c.type, c.property));
            foreach (CMLAddAspect a in cml.addAspect ?? new CMLAddAspect[0])
                foreach (RepoNode n in Select(a.where)) { AddAspect(n, a.aspect, a.property); result("addAspect", n, n); }
            foreach (CMLRemoveAspect r in cml.removeAspect ?? new CMLRemoveAspect[0])
                foreach (RepoNode n in Select(r.where)) { RemoveAspect(n, r.aspect); result("removeAspect", n, n); }
            foreach (CMLUpdate u in cml.update ?? new CMLUpdate[0])
                foreach (RepoNode n in Select(u.where)) { SetProperties(n, u.property); result("update", n, n); }
            foreach (CMLDelete d in cml.delete ?? new CMLDelete[0])
                foreach (RepoNode n in Select(d.where)) { result("delete", n, null); Delete(n); }
            foreach (CMLMove m in cml.move ?? new CMLMove[0])
                foreach (RepoNode n in Select(m.where)) { Move(n, Resolve(m.to), m.to.associationType, m.to.childName); result("move", n, n); }
            foreach (CMLCopy c in cml.copy ?? new CMLCopy[0])
                foreach (RepoNode n in Select(c.where)) result("copy", n, Copy(n, Resolve(c.to), c.to.associationType, c.to.childName));
            return results.ToArray();
        }

        /// <summary>
        /// The property argument is ignored and each item's cm:content is returned, whereas
        /// Alfresco's ContentService reads the content property it is given.
        /// </summary>
        [WebMethod("ContentService")]
        Content[] read(Predicate items, string property)
        {
            return Select(items).Select(ContentOf).ToArray();
        }

        [WebMethod("ContentService")]
        Content write(Reference node, string property, byte[] content, ContentFormat format)
        {
            RepoNode n = Resolve(node);
            WriteContent(n, content, format == null ? null : format.mimetype);
            return ContentOf(n);
        }

        public void WriteContent(RepoNode node, byte[] content, string mimetype)
        {
            node.Content = content ?? new byte[0];
            node.Mimetype = mimetype == null || mimetype == "application/unknown" ? MimeMapping.GetMimeMapping(node.Name) : mimetype;
            SetProperties(node, null);
        }

        /// <summary>The content's download URL on this server; it needs ?ticket=.</summary>
        Content ContentOf(RepoNode n)
        {
            return new Content
            {
                node = Ref(n), property = Constants.PROP_CONTENT, length = n.Content == null ? 0 : n.Content.Length,
                format = new ContentFormat { mimetype = n.Mimetype, encoding = "UTF-8" },
                url = BaseUrl + "download/direct/workspace/" + n.Store + "/" + n.Uuid + "/" + Uri.EscapeDataString(n.Name),
            };
        }

        /// <summary>
        /// Both predicates are ignored and the whole model is returned, whereas Alfresco's
        /// DictionaryService returns only the classes the predicates select.
        /// </summary>
        [WebMethod("DictionaryService")]
        ClassDefinition[] getClasses(ClassPredicate types, ClassPredicate aspects)
        {
            return Model;
        }

        [WebMethod("AdministrationService")]
        UserQueryResults queryUsers(UserFilter filter)
        {
            string start = filter == null || filter.userName == null ? "" : filter.userName;
            return new UserQueryResults
            {
                userDetails = users.Values.Where(u => u.Name.StartsWith(start)).Select(u => new UserDetails
                {
                    userName = u.Name,
                    properties = new[] { Q("cm:userName") + "=" + u.Name, Q("cm:name") + "=" + u.Uuid, Q("cm:firstName") + "=" + u.FirstName,
                        Q("cm:lastName") + "=" + u.LastName, Q("cm:email") + "=" + u.Email }
                        .Select(p => new NamedValue { name = p.Substring(0, p.IndexOf('=')), value = p.Substring(p.IndexOf('=') + 1) }).ToArray()
                }).ToArray()
            };
        }
    }
}
