// Stand-in for the document repository server: the in-memory node store, its content model and the node operations.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using Alfresco;
using Alfresco.WebServices;

namespace RepositoryServer
{
    /// <summary>A repository node: the child of its parent by an association (type and QName).</summary>
    public class RepoNode
    {
        public string Uuid = Guid.NewGuid().ToString();
        public string Store, Type, AssocType, AssocName;
        public RepoNode Parent;
        public readonly List<RepoNode> Children = new List<RepoNode>();
        public readonly List<NamedValue> Properties = new List<NamedValue>();
        public readonly List<string> Aspects = new List<string>();
        public byte[] Content;
        public string Mimetype;

        public NamedValue Prop(string qname) { return Properties.Find(p => p.name == qname); }
        public string Get(string qname) { NamedValue p = Prop(qname); return p == null ? null : p.value; }
        public string Name { get { return Get(Server.Q("cm:name")); } }

        public void Set(NamedValue value)
        {
            NamedValue copy = new NamedValue { name = value.name, isMultiValue = value.isMultiValue, value = value.value, values = value.values };
            int i = Properties.FindIndex(p => p.name == value.name);
            if (i >= 0) Properties[i] = copy; else Properties.Add(copy);
        }

        public void Set(string qname, string value) { Set(new NamedValue { name = qname, value = value }); }
    }

    public partial class Server
    {
        /// <summary>
        /// Only these five prefixes, plus d inside Q, resolve here, and any other prefix makes Q
        /// throw KeyNotFoundException; Alfresco's namespace service knows the prefix of every
        /// registered model.
        /// </summary>
        static readonly Dictionary<string, string> Namespaces = new Dictionary<string, string>
        {
            { "cm", Constants.NAMESPACE_CONTENT_MODEL },
            { "app", "http://www.alfresco.org/model/application/1.0" },
            { "sys", "http://www.alfresco.org/model/system/1.0" },
            { "st", "http://www.alfresco.org/model/site/1.0" },
            { "ver2", "http://www.alfresco.org/model/versionstore/2.0" },
        };

        /// <summary>The content model: "type|aspect name property[=default] ...".</summary>
        static readonly ClassDefinition[] Model = new[]
        {
            "type cm:cmobject cm:name", "type cm:folder cm:name", "type cm:content cm:name cm:content",
            "type cm:category cm:name", "type cm:category_root cm:name", "type cm:person cm:userName cm:firstName cm:lastName cm:email",
            "aspect cm:titled cm:title cm:description", "aspect cm:author cm:author",
            "aspect cm:auditable cm:created cm:creator cm:modified cm:modifier cm:accessed",
            "aspect cm:versionable cm:versionLabel cm:initialVersion=true cm:autoVersion=true cm:autoVersionOnUpdateProps=false",
            "aspect cm:generalclassifiable cm:categories", "aspect cm:taggable cm:taggable",
            "aspect cm:dublincore cm:publisher cm:contributor cm:type cm:identifier cm:dcsource cm:coverage cm:rights cm:subject",
            "aspect cm:emailed cm:originator cm:addressee cm:addressees cm:subjectline cm:sentdate",
            "aspect cm:workingcopy cm:workingCopyOwner", "aspect sys:referenceable sys:store-protocol sys:store-identifier sys:node-uuid",
        }.Select(line => line.Split(' ')).Select(f => new ClassDefinition
        {
            isAspect = f[0] == "aspect", name = Q(f[1]), title = f[1].Substring(f[1].IndexOf(':') + 1),
            properties = f.Skip(2).Select(p => p.Split('=')).Select(p => new PropertyDefinition
            { name = Q(p[0]), dataType = Q("d:text"), defaultValue = p.Length > 1 ? p[1] : null }).ToArray()
        }).ToArray();

        /// <summary>"cm:name" to "{namespace}name"; a name already in braces stays.</summary>
        public static string Q(string name)
        {
            if (name.StartsWith("{")) return name;
            int i = name.IndexOf(':');
            string ns = name.Substring(0, i) == "d" ? "http://www.alfresco.org/model/dictionary/1.0" : Namespaces[name.Substring(0, i)];
            return "{" + ns + "}" + name.Substring(i + 1);
        }

        /// <summary>"{namespace}name" to "cm:name" (the local name as it is).</summary>
        public static string Prefixed(string qname)
        {
            int i = qname.IndexOf('}');
            if (!qname.StartsWith("{") || i < 0) return qname;
            string ns = qname.Substring(1, i - 1);
            return Namespaces.FirstOrDefault(kv => kv.Value == ns).Key + ":" + qname.Substring(i + 1);
        }

        readonly Dictionary<string, RepoNode> nodes = new Dictionary<string, RepoNode>();
        readonly Dictionary<string, RepoNode> storeRoots = new Dictionary<string, RepoNode>();

        void InitRepository()
        {
            foreach (string store in new[] { "SpacesStore", "version2Store" })
                storeRoots[store] = new RepoNode { Store = store, Type = Q("sys:store_root") };
            RepoNode root = storeRoots["SpacesStore"];
            RepoNode home = AddSystemNode(root, "app:company_home", "cm:folder", "Company Home");
            AddSystemNode(home, "app:dictionary", "cm:folder", "Data Dictionary");
            AddSystemNode(home, "app:guest_home", "cm:folder", "Guest Home");
            AddSystemNode(home, "app:user_homes", "cm:folder", "User Homes");
            AddSystemNode(home, "app:sites", "cm:folder", "Sites");
            RepoNode categories = AddSystemNode(root, "cm:categoryRoot", "cm:category_root", "categories");
            AddSystemNode(categories, "cm:generalclassifiable", "cm:category", "General");
            AddSystemNode(categories, "cm:taggable", "cm:category", "Tags");
        }

        RepoNode AddSystemNode(RepoNode parent, string assocName, string type, string name)
        {
            return CreateNode(parent, Q("sys:children"), Q(assocName), Q(type), new[] { new NamedValue { name = Q("cm:name"), value = name } });
        }

        /// <summary>The node's path: prefixed association names, the local names ISO 9075 encoded.</summary>
        public static string Path(RepoNode node)
        {
            return "/" + string.Join("/", Segments(node).Select(s => s.Substring(0, s.IndexOf(':') + 1) + XmlConvert.EncodeLocalName(s.Substring(s.IndexOf(':') + 1))));
        }

        /// <summary>The prefixed association names from the store root down to the node, local names not encoded.</summary>
        static List<string> Segments(RepoNode node)
        {
            List<string> segments = new List<string>();
            for (RepoNode n = node; n.Parent != null; n = n.Parent) segments.Insert(0, Prefixed(n.AssocName));
            return segments;
        }

        /// <summary>"workspace://&lt;store&gt;/&lt;uuid&gt;"</summary>
        public static string NodeRef(RepoNode node) { return "workspace://" + node.Store + "/" + node.Uuid; }

        /// <summary>The uuid at the end of a node ref.</summary>
        public static string UuidOf(string nodeRef) { return nodeRef.Substring(nodeRef.LastIndexOf('/') + 1); }

        public Reference Ref(RepoNode node)
        {
            return new Reference { store = new Store { scheme = "workspace", address = node.Store }, uuid = node.Uuid, path = Path(node) };
        }

        public Node ToNode(RepoNode node)
        {
            List<NamedValue> properties = new List<NamedValue>(node.Properties);
            // The content property always names UTF-8 and en_US and builds its URL from the uuid;
            // Alfresco records the encoding and locale the content was written with, and a URL
            // into its content store.
            if (node.Content != null)
                properties.Add(new NamedValue
                {
                    name = Constants.PROP_CONTENT,
                    value = "contentUrl=store://" + node.Uuid + "|mimetype=" + node.Mimetype + "|size=" + node.Content.Length + "|encoding=UTF-8|locale=en_US_"
                });
            return new Node { reference = Ref(node), type = node.Type, aspects = node.Aspects.ToArray(), properties = properties.ToArray() };
        }

        public QueryResult Rows(IEnumerable<RepoNode> found)
        {
            // Each row carries only the node's id, type and aspects, with no columns or score, and
            // all rows come back at once; Alfresco puts the node's properties in the row columns
            // and can return results in batches through a query session.
            ResultSetRow[] rows = found.Select((n, i) => new ResultSetRow
            { rowIndex = i, node = new ResultSetRowNode { id = n.Uuid, type = n.Type, aspects = n.Aspects.ToArray() } }).ToArray();
            return new QueryResult { resultSet = new ResultSet { rows = rows, totalRowCount = rows.Length } };
        }

        /// <summary>A node by its uuid (which wins), else by its exact path; a missing node throws.</summary>
        public RepoNode Resolve(Reference reference)
        {
            RepoNode node;
            // When a uuid is given, the store the reference names is not checked, so a uuid finds
            // its node in any store; Alfresco looks the uuid up in the named store.
            if (!string.IsNullOrEmpty(reference.uuid))
            {
                if (nodes.TryGetValue(reference.uuid, out node)) return node;
                throw new KeyNotFoundException("Node does not exist: " + reference.uuid);
            }
            string store = reference.store == null || reference.store.address == null ? "SpacesStore" : reference.store.address;
            Func<RepoNode, bool> match = PathMatcher(reference.path ?? "");
            node = nodes.Values.FirstOrDefault(n => n.Store == store && match(n));
            if (node == null) throw new KeyNotFoundException("Path does not exist: " + reference.path);
            return node;
        }

        /// <summary>The nodes a predicate names: its references, or the result of its query in its store.</summary>
        public List<RepoNode> Select(Predicate predicate)
        {
            List<RepoNode> result = new List<RepoNode>();
            Store store = predicate.Items.OfType<Store>().FirstOrDefault();
            foreach (object item in predicate.Items)
                if (item is Reference) result.Add(Resolve((Reference)item));
                else if (item is Query) result.AddRange(RunQuery(store, (Query)item));
            return result;
        }

        /// <summary>A node by its node ref, or null when there is none.</summary>
        RepoNode Find(string nodeRef)
        {
            RepoNode node;
            return nodeRef != null && nodes.TryGetValue(UuidOf(nodeRef), out node) ? node : null;
        }

        /// <summary>The child of that name (case aside), or null.</summary>
        static RepoNode ChildNamed(RepoNode parent, string name)
        {
            return parent.Children.FirstOrDefault(c => string.Equals(c.Name, name, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>The node reached by the '/'-separated names, each a child of the given type; a missing one throws.</summary>
        static RepoNode Descend(RepoNode node, string path, string type, string missing)
        {
            foreach (string name in path.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries))
                node = node.Children.FirstOrDefault(c => c.Type == type && c.Name == name) ?? throw new KeyNotFoundException(missing + path);
            return node;
        }

        static void CheckUnique(RepoNode parent, string name, RepoNode except)
        {
            if (parent.Children.Any(c => c != except && string.Equals(c.Name, name, StringComparison.OrdinalIgnoreCase)))
                throw new InvalidOperationException("Duplicate child name not allowed: " + name);
        }

        public RepoNode CreateNode(RepoNode parent, string assocType, string assocName, string type, IEnumerable<NamedValue> properties)
        {
            RepoNode node = new RepoNode { Parent = parent, Store = parent.Store, Type = type, AssocType = assocType, AssocName = assocName };
            foreach (NamedValue p in properties ?? new NamedValue[0]) node.Set(p);
            if (node.Name == null) node.Set(Q("cm:name"), assocName.Substring(assocName.IndexOf('}') + 1));
            CheckUnique(parent, node.Name, null);
            // Of the referenceable properties, only sys:node-uuid is set here, not
            // sys:store-protocol or sys:store-identifier, which Alfresco reports for every node.
            node.Aspects.Add(Q("sys:referenceable"));
            node.Set(Q("sys:node-uuid"), node.Uuid);
            node.Aspects.Add(Q("cm:auditable"));
            string now = DateTime.Now.ToString("o");
            foreach (string p in new[] { "cm:created", "cm:modified" }) node.Set(Q(p), now);
            foreach (string p in new[] { "cm:creator", "cm:modifier" }) node.Set(Q(p), currentUser ?? "System");
            // Only cm:titled is added because of the given properties; Alfresco adds the aspect of
            // any aspect property a new node is given.
            if (node.Prop(Constants.PROP_TITLE) != null || node.Prop(Constants.PROP_DESCRIPTION) != null) node.Aspects.Add(Q("cm:titled"));
            parent.Children.Add(node);
            nodes[node.Uuid] = node;
            return node;
        }

        /// <summary>A node named as its cm: association name.</summary>
        RepoNode CreateNamed(RepoNode parent, string assocType, string type, string name)
        {
            return CreateNode(parent, assocType, Constants.createQNameString(Constants.NAMESPACE_CONTENT_MODEL, name), type,
                new[] { new NamedValue { name = Constants.PROP_NAME, value = name } });
        }

        public void SetProperties(RepoNode node, IEnumerable<NamedValue> properties)
        {
            foreach (NamedValue p in properties ?? new NamedValue[0])
            {
                if (p.name == Constants.PROP_NAME) CheckUnique(node.Parent, p.value, node);
                node.Set(p);
            }
            node.Set(Q("cm:modified"), DateTime.Now.ToString("o"));
            node.Set(Q("cm:modifier"), currentUser ?? "System");
        }

        /// <summary>Adds the aspect with its model defaults, then the given properties.</summary>
        public void AddAspect(RepoNode node, string aspect, IEnumerable<NamedValue> properties)
        {
            if (!node.Aspects.Contains(aspect))
            {
                node.Aspects.Add(aspect);
                ClassDefinition definition = Model.FirstOrDefault(c => c.name == aspect);
                if (definition != null)
                    foreach (PropertyDefinition p in definition.properties.Where(p => p.defaultValue != null && node.Prop(p.name) == null))
                        node.Set(p.name, p.defaultValue);
                OnAspectAdded(node, aspect);
            }
            SetProperties(node, properties);
        }

        /// <summary>Hook for additions (e.g. versions) that act when an aspect is added.</summary>
        partial void OnAspectAdded(RepoNode node, string aspect);

        public void RemoveAspect(RepoNode node, string aspect)
        {
            node.Aspects.Remove(aspect);
            ClassDefinition definition = Model.FirstOrDefault(c => c.name == aspect);
            if (definition != null) node.Properties.RemoveAll(p => definition.properties.Any(d => d.name == p.name));
        }

        public void Delete(RepoNode node)
        {
            // A deleted node and its subtree are simply gone here; by default Alfresco moves a
            // deleted node to the archive store, from which it can be restored.
            if (node.Parent != null) node.Parent.Children.Remove(node);
            foreach (RepoNode child in node.Children.ToList()) Delete(child);
            nodes.Remove(node.Uuid);
        }

        public void Move(RepoNode node, RepoNode parent, string assocType, string assocName)
        {
            for (RepoNode n = parent; n != null; n = n.Parent)
                if (n == node) throw new InvalidOperationException("Cannot move a node below itself");
            CheckUnique(parent, node.Name, node);
            node.Parent.Children.Remove(node);
            node.Parent = parent;
            node.AssocType = assocType ?? node.AssocType;
            node.AssocName = assocName ?? node.AssocName;
            parent.Children.Add(node);
        }

        public RepoNode Copy(RepoNode source, RepoNode parent, string assocType, string assocName)
        {
            RepoNode copy = CreateNode(parent, assocType ?? source.AssocType, assocName ?? source.AssocName, source.Type,
                source.Properties.Where(p => p.name != Q("sys:node-uuid")));
            copy.Aspects.AddRange(source.Aspects.Except(copy.Aspects));
            copy.Content = source.Content;
            copy.Mimetype = source.Mimetype;
            // Every descendant is always copied here; Alfresco's copy takes the children only when
            // asked to.
            foreach (RepoNode child in source.Children.ToList()) Copy(child, copy, null, null);
            return copy;
        }
    }
}
