/*
 * Shows an Alfresco repository's folder tree in a WinForms control and keeps an XML copy of every
 * folder it has seen in a cache file under the user's documents folder. SetAlfrescoTools must run
 * first: it stores the client, builds the cache path from PluginName and the endpoint, and fills
 * the tree from the cache (when CacheDataTree is set) or from the server root. A server load goes
 * BeforeExpand, then ItemsNeededAsync on a new thread, then LoadNodes back on the UI thread
 * through Invoke, which adds the children and appends them to the cache. The shared isExpanding
 * flag is cleared when a load ends; callers set it and spin on Sleep plus DoEvents to wait for it.
 * Folder nodes carry an AlfNode tag with uuid and NodeStatus, the state image doubles as the
 * expand arrow, and hosts hear about choices through the Selected and EnableUpload events.
 */
using System;
using System.Collections.Generic;
using System.Drawing.Imaging;
using System.Windows.Forms;
using System.Diagnostics;
using System.IO;
using System.Xml;
using System.Threading;
using System.Web;
using AlfrescoNetClient;
using StandardPlugin.Properties;

namespace MSG2AlfrescoAddIn
{
    public partial class AlfrescoTree : UserControl
    {
        private delegate void BeforeExpandDelegate(TreeNode node);
        /// <summary>
        /// Signature of EnableUpload, raised with true whenever a node is selected after a
        /// selection change or a new folder.
        /// </summary>
        public delegate void EnableUploadDelegate(EnableUploadParams e);
        /// <summary>
        /// Lets the worker thread in ItemsNeededAsync hand its result to LoadNodes on the UI thread
        /// through Invoke.
        /// </summary>
        public delegate void LoadNodesDelegate(TreeNode node, SpaceNode[] nodes);
        private delegate void SelectNodeDelegate(TreeNode node);
        public delegate void SelectedDelegate(SelectedParams e);
        
        /// <summary>
        /// Backing field of the EnableUpload event; its accessors swap it lock-free, and null means
        /// no listener, which the raising code checks each time.
        /// </summary>
        private EnableUploadDelegate enableUploadHandler;
        /// <summary>
        /// Backing field of the Selected event; tv_MouseClick and tv_MouseDoubleClick raise it only
        /// when this and enableUploadHandler are both non-null.
        /// </summary>
        private SelectedDelegate selectedHandler;

        /// <summary>
        /// When true and the cache file exists, clicks and path navigation read children from the
        /// XML cache and go to the server only when the cache has none or lacks the wanted name.
        /// </summary>
        private bool cacheDataTree;
        /// <summary>
        /// Set by newFolder_Click just before SetSelectedChildOfSelectedNode, so that an expanded
        /// node is searched for the new folder instead of being collapsed; that method clears it
        /// again at its end.
        /// </summary>
        private bool addNewFolder;

        /// <summary>
        /// The setter swaps only this field; the control added to Controls in InitializeComponent
        /// and the handlers wired there stay on the original instance.
        /// </summary>
        public IalfTreeView TV
        {
            get { return tv; }
            set { tv = value; }
        }

        /// <summary>
        /// Must be set before SetAlfrescoTools, which decides once between the cache and the server
        /// when building the tree.
        /// </summary>
        public bool CacheDataTree
        {
            get { return cacheDataTree; }
            set { cacheDataTree = value; }
        }
        
        /// <summary>
        /// True while a load is in flight; waiting loops in this class spin until a load path sets
        /// it false.
        /// </summary>
        public bool IsExpanding
        {
            get { return this.isExpanding; }
            set { this.isExpanding = value; }
        }

        public bool AddNewFolder { get => addNewFolder; set => addNewFolder = value; }
        /// <summary>
        /// Only used to join ancestor names into the path string handed to SubitemsNeeded in
        /// BeforeExpand.
        /// </summary>
        public char PathSeparator { get => pathSeparator; set => pathSeparator = value; }
        /// <summary>
        /// Becomes a subfolder of the cache path, so it must be set before SetAlfrescoTools
        /// composes that path.
        /// </summary>
        public string PluginName { get => pluginName; set => pluginName = value; }

        Dictionary<TreeNode, Boolean> searchState =
                    new Dictionary<TreeNode, Boolean>();
        
        /// <summary>
        /// Server client assigned in SetAlfrescoTools; every uuid lookup goes through it, so the
        /// tree's methods cannot work before that call.
        /// </summary>
        AlfrescoNet alf;
        /// <summary>
        /// unloaded means the children were never fetched, loaded that they were, and loading1
        /// marks a fetch in flight; clicks and menu commands act only on loaded or unloaded nodes,
        /// so a node being fetched ignores them.
        /// </summary>
        public enum NodeStatus
        {
            loading1,
            loading2,
            loading3,
            loading4,
            loading5,
            loading6,
            loading7,
            loading8,
            unloaded,
            loaded,
            empty
        }

        /// <summary>
        /// SetAlfrescoTools appends plugin name and endpoint file name with +=, so the full cache
        /// path exists only after that call and a second call would append again.
        /// </summary>
        string cacheDocPath = Environment.GetFolderPath(Environment.SpecialFolder.Personal) + @"\";
        string pluginName = "";
        /// <summary>
        /// Starts true so a caller waiting on IsExpanding blocks until the first tree build
        /// finishes or fails and clears it.
        /// </summary>
        bool isExpanding = true;
        char pathSeparator = '/';
        /// <summary>
        /// Kept so the menu from the previous right click can be disposed before a new one is
        /// built.
        /// </summary>
        ContextMenuStrip contextMenuStrip;

        /// <summary>
        /// Any exception from InitCredentials is swallowed so the control can still be created.
        /// </summary>
        public AlfrescoTree()
        {
            this.InitializeComponent();
            try
            {
                InitCredentials();
            }
            catch
            { }
        }

        /// <summary>
        /// XORs each character of text with the key character at the same position modulo the key
        /// length, so applying it twice with the same key returns the original text; with key "ab"
        /// the third character pairs with 'a' again.
        /// </summary>
        internal static string Crypt(string text, string key)
        {
            String res = "";

            int keyLenght = key.Length;

            for (int i = 0; i < text.Length; ++i)
                res += ((char)(text[i] ^ key[i % keyLenght]));

            return res;
        }

        private void InitCredentials()
        {
            string currentCulture = Thread.CurrentThread.CurrentCulture.ToString();
        }

        /// <summary>
        /// Builds one TreeNode per cache element, named from its name attribute, with the uuid
        /// taken from the tag name minus its "uuid" prefix; every node starts unloaded with the
        /// collapsed arrow (image 0), so a later click decides whether to read the cache or the
        /// server.
        /// </summary>
        private static System.Windows.Forms.TreeNode LoadTreeRecursive(XmlElement root)
        {
            TreeNode newNode = new TreeNode(root.Attributes["name"].Value);
            AlfNode n = new AlfNode();
            n.Status = NodeStatus.unloaded;
            n.Uuid = root.Name.Replace("uuid", "");
            newNode.Tag = n;
            newNode.StateImageIndex = 0;         
            if (root.ChildNodes.Count > 0)
            {
                foreach (XmlElement child in root.ChildNodes)
                {
                    newNode.Nodes.Add(LoadTreeRecursive(child)); 
                }
            }
            return newNode;
        }

        /// <summary>
        /// The cache document is rootTree &gt; root folder element &gt; children, so FirstChild is
        /// the repository root. A failure goes to the caller, which drops the cache file and
        /// builds the tree from the server.
        /// </summary>
        private void LoadTreeFromCacheXML(XmlElement rootTree)
        {
            // The cache tree is built synchronously, so isExpanding is cleared right here rather
            // than by a worker thread.
            this.tv.Nodes.Clear();
            XmlElement rootNodeTree = (XmlElement)rootTree.FirstChild;          
            this.tv.Nodes.Add(LoadTreeRecursive(rootNodeTree));
            isExpanding = false;
            // Expanding the root shows the cached first level; nothing is fetched, since Expand
            // does not call this class's BeforeExpand.
            if (this.tv.Nodes[0] != null)
                tv.Nodes[0].Expand();
        }

        /// <summary>
        /// Adds nodeToSave as a child element of the first element tagged "uuid" plus uuidToSearch,
        /// then writes the whole file back. If the file does not exist, it first snapshots the
        /// current tree view into a new file and calls itself once more, so the second pass takes
        /// the first branch.
        /// </summary>
        public void SaveChildForNode(string uuidToSearch, TreeNode nodeToSave)
        {
            if (File.Exists(this.cacheDocPath))
            {
                XmlDocument xd = new XmlDocument();
                xd.XmlResolver = null;
                xd.Load(this.cacheDocPath);
                // Tags are "uuid" followed by the node's uuid, so a parent with uuid abc is found
                // as element uuidabc anywhere in the document.
                XmlNodeList listParents = xd.GetElementsByTagName("uuid" + uuidToSearch);
                if (listParents[0] != null)
                {
                    // GetElementsByTagName searches every descendant, so a child already recorded
                    // anywhere below the parent is not added again and the file is left unwritten.
                    XmlNodeList listSonsCheck = ((XmlElement)listParents[0]).GetElementsByTagName("uuid" + ((AlfNode)nodeToSave.Tag).Uuid);
                    if (listSonsCheck.Count == 0)
                    {
                        XmlElement rootSonTree = xd.CreateElement("uuid" + ((AlfNode)nodeToSave.Tag).Uuid);
                        XmlAttribute attr = xd.CreateAttribute("name");
                        attr.Value = nodeToSave.Text;
                        rootSonTree.Attributes.Append(attr);
                        // If the parent has no element yet, nothing is written and the child stays
                        // out of the cache.
                        listParents[0].AppendChild(rootSonTree);

                        if (!Directory.Exists(Path.GetDirectoryName(this.cacheDocPath)))
                            Directory.CreateDirectory(Path.GetDirectoryName(this.cacheDocPath));

                        xd.Save(this.cacheDocPath);
                    }
                }

            }

            else
            {
                // The snapshot below writes the tree as shown now, which usually already contains
                // nodeToSave, so the recursive call then finds it and saves nothing more.
                if (!Directory.Exists(Path.GetDirectoryName(this.cacheDocPath)))
                    Directory.CreateDirectory(Path.GetDirectoryName(this.cacheDocPath));

                XmlDocument xd = new XmlDocument();
                XmlElement rootTree = xd.CreateElement("rootTree");
                SaveTreeFromCacheXML(xd, rootTree);
                xd.Save(this.cacheDocPath);
                //nodo da salvare sotto la root.
                SaveChildForNode(uuidToSearch, nodeToSave);
            }
        }

        /// <summary>
        /// Deletes the cache element for a node together with all its descendants and saves the
        /// file; the tree view itself is left to the caller. The file is loaded without an
        /// existence check, so with no cache file xd.Load throws to the caller.
        /// </summary>
        public void RemoveNodeAndChilds(TreeNode nodeToRemove)
        {

            if (!Directory.Exists(Path.GetDirectoryName(this.cacheDocPath)))
                Directory.CreateDirectory(Path.GetDirectoryName(this.cacheDocPath));

            XmlDocument xd = new XmlDocument();
            xd.XmlResolver = null;
            xd.Load(this.cacheDocPath);
            if (nodeToRemove != null)
            {
                // Only the first element with that tag is removed, matching the first-match rule
                // used when saving.
                XmlNodeList listNode = xd.GetElementsByTagName("uuid" + ((AlfNode)nodeToRemove.Tag).Uuid);
                if (listNode[0] != null)
                {
                    XmlNode par = ((XmlElement)listNode[0]).ParentNode;
                    // The repository root's element sits directly under rootTree, so this test
                    // keeps the root in the cache whatever happens.
                    if (par != xd.DocumentElement)
                    {
                        par.RemoveChild(listNode[0]);
                        xd.Save(this.cacheDocPath);
                    }
                }
            }
        }

        /// <summary>
        /// Writes the current tree view into xd as rootTree, then the root folder, then its
        /// descendants; the rootTree argument is replaced by a new element. Any exception, for
        /// example an empty tree or a child with a null Tag such as the Loading placeholder, ends
        /// the walk silently with what was appended so far.
        /// </summary>
        public void SaveTreeFromCacheXML(XmlDocument xd, XmlElement rootTree)
        {
            try
            {
                rootTree = xd.CreateElement("rootTree");
                xd.AppendChild(rootTree);

                //fromo la root
                string uuid = this.tv.Nodes[0].Tag.ToString();
                if (this.tv.Nodes[0].Tag is AlfNode)
                    uuid = ((AlfNode)this.tv.Nodes[0].Tag).Uuid;
                // A tag that is not an AlfNode falls back to its ToString text as the id.
                XmlElement rootNodeTree = xd.CreateElement("uuid" + uuid);
                XmlAttribute attrRootNode = xd.CreateAttribute("name");
                attrRootNode.Value = this.tv.Nodes[0].Text;
                rootNodeTree.Attributes.Append(attrRootNode);
                rootTree.AppendChild(rootNodeTree);
                SaveTreeRecursive(xd, rootNodeTree, this.tv.Nodes[0]);
            }
            catch
            { }
        }

        /// <summary>
        /// Depth-first copy of the node's children under root. A child whose tag already appears
        /// anywhere under root is skipped together with its subtree, so a duplicate uuid is written
        /// once.
        /// </summary>
        private void SaveTreeRecursive(XmlDocument xd, XmlElement root, TreeNode node)
        {
            if (node.Nodes.Count > 0)
            {
                foreach (TreeNode child in node.Nodes)
                {
                    string uuid = child.Tag.ToString();
                    if (child.Tag is AlfNode)
                        uuid = ((AlfNode)child.Tag).Uuid;
                    XmlNodeList listSonsCheck = root.GetElementsByTagName("uuid" + uuid);
                    if (listSonsCheck.Count == 0)
                    {
                        XmlElement son = xd.CreateElement("uuid" + uuid);
                        XmlAttribute attr = xd.CreateAttribute("name");
                        attr.Value = child.Text;
                        son.Attributes.Append(attr);
                        root.AppendChild(son);
                        SaveTreeRecursive(xd, son, child);
                    }
                }
            }
        }

        /// <summary>
        /// Walks the subtree depth first and checks each folder against the server. Folders that
        /// are gone leave both the cache and the tree, and selection moves to the root. The walk
        /// goes over a copy of selNode.Nodes, since removing a child changes the collection.
        /// </summary>
        private void RefreshNodeInXML(TreeNode selNode)
        {
            SpaceNode sn = null;
            if (selNode.Tag != null)
            {
                // A null result means the folder is gone on the server; a null Tag also leaves sn
                // null and sends the node to removal below.
                sn = alf.SpaceFromUuid(((AlfNode)selNode.Tag).Uuid);

                if (selNode.Nodes.Count > 0)
                {
                    // Children are checked before the parent is judged, so deleted folders deep in
                    // the subtree are pruned first.
                    foreach (TreeNode child in new System.Collections.ArrayList(selNode.Nodes))
                    {
                        RefreshNodeInXML(child);
                    }
                }
            }

            if (sn == null)
            {
                RemoveNodeAndChilds(selNode);
                selNode.Remove();
                // After a folder is A with children B (deleted) and C, B is removed and the root
                // selected, then C selects itself, then A does, so the last selection is the
                // folder the refresh started from if it still exists.
                tv.SelectedNode = tv.Nodes[0];               
            }
            else
                tv.SelectedNode = selNode; 

        }

        /// <summary>
        /// Splits on backslashes, dropping empty parts, so "Projects\Alpha" gives two names walked
        /// from the root's children downward; an empty path leaves no parts and the index below
        /// throws. Returns the last matched node, which is the root or an ancestor when a name is
        /// missing.
        /// </summary>
        public TreeNode FindNodeByPath(string nodePath)
        {
            string[] folderPath = nodePath.Split(new char[] { '\\' }, StringSplitOptions.RemoveEmptyEntries);
            string lastFolder = folderPath[folderPath.Length - 1];
            TreeNode node = tv.Nodes[0];       
            // Focuses the tree and selects the root, the node SetSelectedChildOfSelectedNode
            // starts from.
            SelectNode(node); // viene espansa la radice          
            // SetSelectedChildOfSelectedNode sets 13 when the cache, even after a reload, has no
            // child with the wanted name; the loop then stops.
            int exit = 0;
            if (folderPath.Length == 1)
            {
                if (node.Nodes.Count > 0)
                {
                    foreach (TreeNode child in node.Nodes)
                    {
                        if (child.Text == folderPath[0])
                        {
                            node = child; //così esce perchè si tratta della radice!
                            break;
                        }
                    }
                }
            }
            else if (folderPath.Length > 1)
            {
                for (int i = 0; i <= folderPath.Length - 1; i++)
                {                 
                    // Each step expands the currently selected node and moves the selection to the
                    // child with this name, so the selection walks down the path.
                    SetSelectedChildOfSelectedNode(folderPath[i], out exit);                 
                    if (exit == 13)
                    {
                        break;
                    }
                    // DoEvents keeps the UI thread pumping so the worker's Invoke of LoadNodes can
                    // run; a plain sleep would block that Invoke and the flag would never clear.
                    while (isExpanding)
                    {
                        Thread.Sleep(100);
                        System.Windows.Forms.Application.DoEvents();
                    }

                    // node follows the selection separately and stays at the last match when a
                    // name is not among the children.
                    if (node.Nodes.Count > 0)
                    {
                        foreach (TreeNode child in node.Nodes)
                        {
                            if (child.Text == folderPath[i])
                            {
                                node = child;
                                break;
                            }
                        }
                    }
                }
            }

            // For a single folder the final call selects it and raises Selected for it; a longer
            // path's loop has already done so.
            if (folderPath.Length == 1)
                SetSelectedChildOfSelectedNode(lastFolder, out exit);

            return node;
        }

        /// <summary>
        /// Asks the server for the selected folder; returns null when nothing is selected, the tag
        /// is null, the folder no longer exists, or the lookup throws, in which last case the error
        /// is shown first.
        /// </summary>
        public SpaceNode GetSelectedNode()
        {
            if (tv.SelectedNode == null)
                return null;

            SpaceNode sp = null;
            try
            {
                if (tv.SelectedNode.Tag != null)
                    sp = alf.SpaceFromUuid(((AlfNode)tv.SelectedNode.Tag).Uuid);         
            }
            catch (Exception ex)
            {
                Utils.DisplayError("", ex);
                return null;
            }

            return sp;
        }

        public string GetSelectedNodeText()
        {
            if (tv.SelectedNode == null)
            {
                return null;
            }

            return tv.SelectedNode.Text;
        }

        /// <summary>
        /// Espande il nodo selezionato
        /// </summary>
        public void ExpandSelectedNode()
        {
            // Passing true makes BeforeExpand fetch again even when the node is already loaded,
            // which is how a refresh picks up new folders.
            BeforeExpand(tv.SelectedNode, true);
            tv.SelectedNode.Expand();
        }

        /// <summary>
        /// Il nodo selezionato viene espanso e viene impostato come selezionato il nodo figlio indicato dinamicamente
        /// </summary>
        /// <param name="childName">Stringa del nodo figlio</param>
        public void SetSelectedChildOfSelectedNode(string childName, out int exit)
        {
            // exit stays 0 unless the cache branch cannot find childName after a reload; then it
            // is 13 and the method returns before selecting anything or raising Selected.
            exit = 0;
            if (tv.SelectedNode == null || childName == null)
                return;

            // Equal to having no cache in use: either caching is off or the file does not exist,
            // so children come from the server.
            if (!cacheDataTree || (cacheDataTree && !File.Exists(cacheDocPath)))
            {
                NodeStatus st = ((AlfNode)tv.SelectedNode.Tag).Status;
                if (st == NodeStatus.loaded || st == NodeStatus.unloaded)
                {
                    // Probes the point 10 pixels left of the label and 7 down, where the state
                    // image of a node drawn there lies; the expansion runs only when the hit test
                    // reports the state image at that point.
                    var hitTestInfo = tv.HitTest(new System.Drawing.Point(tv.SelectedNode.Bounds.X - 10, tv.SelectedNode.Bounds.Y + 7));
                    if (hitTestInfo.Location == TreeViewHitTestLocations.StateImage)
                    {
                        // Set before the call so the wait below cannot end before the worker
                        // thread has even started.
                        isExpanding = true;
                        ExpandSelectedNode();
                        while (isExpanding)
                        {
                            Thread.Sleep(100);
                            Application.DoEvents();
                        }
                    }
                }

            }
            else
            {
                // Any exception in the cache branch is swallowed and the method goes on to select
                // by name among the current children.
                try
                {
                    if (File.Exists(cacheDocPath))
                    {
                        XmlDocument xd = new XmlDocument();
                        xd.XmlResolver = null;
                        xd.Load(cacheDocPath);
                        XmlNodeList listNode = xd.GetElementsByTagName("uuid" + ((AlfNode)tv.SelectedNode.Tag).Uuid);

                        // Acts as a toggle: an expanded node collapses, unless a new folder is
                        // being looked for, and the name search further down still runs over the
                        // collapsed node's children.
                        if (tv.SelectedNode.IsExpanded && !addNewFolder)
                        {
                            tv.SelectedNode.Collapse(true);
                            // Image 11 is the empty arrow and marks a node known to have no
                            // children; it is kept so the node does not look expandable again.
                            if (tv.SelectedNode.StateImageIndex != 11)
                                tv.SelectedNode.StateImageIndex = 0;
                        }
                        else if (listNode.Count > 0)
                        {
                            if (listNode[0].ChildNodes.Count > 0)
                            {
                                // The children are rebuilt from the XML each time, so the tree
                                // mirrors the cache file for this node.
                                tv.SelectedNode.Nodes.Clear();
                                if (listNode[0].ChildNodes.Count > 0)
                                {                                    
                                    bool trovato = false;
                                    foreach (XmlElement xEl in listNode[0].ChildNodes)
                                    {
                                        TreeNode child = new TreeNode(xEl.Attributes["name"].Value);
                                        AlfNode n = new AlfNode();
                                        n.Uuid = xEl.Name.Replace("uuid", "");
                                        n.Status = NodeStatus.unloaded;
                                        child.Tag = n;
                                        child.StateImageIndex = 0;
                                        tv.SelectedNode.Nodes.Add(child);
                                        tv.SelectedNode.Expand();

                                        if (xEl.Attributes["name"].Value == childName)
                                        {
                                            trovato = true;
                                        }
                                    }
                                    // BeforeExpand fetches only while this node is still unloaded;
                                    // otherwise it just clears isExpanding and the file is reread
                                    // unchanged.
                                    if (!trovato)
                                    {
                                        isExpanding = true;
                                        BeforeExpand(tv.SelectedNode);
                                        tv.SelectedNode.Expand();
                                        while (isExpanding)
                                        {
                                            Thread.Sleep(100);
                                            Application.DoEvents();
                                        }
                                        // The reload saves to disk, not into this document, so the
                                        // cache file is read again.
                                        xd.Load(cacheDocPath);
                                        listNode = xd.GetElementsByTagName("uuid" + ((AlfNode)tv.SelectedNode.Tag).Uuid);
                                    }
                                    // Checks the children again, as the cache file now holds them.
                                    trovato = false;
                                    foreach (XmlElement xEl in listNode[0].ChildNodes)
                                    {
                                        if (xEl.Attributes["name"].Value == childName)
                                        {
                                            trovato = true;
                                        }
                                    }
                                    // The name is absent even after the reload, so the walk in
                                    // FindNodeByPath is told to stop.
                                    if (!trovato)
                                    {
                                        isExpanding = false;
                                        exit = 13;
                                        return;
                                    }
                                    ((AlfNode)tv.SelectedNode.Tag).Status = NodeStatus.loaded;
                                }
                            }
                            else
                            {
                                // No cached children yet, so the first level is fetched from the
                                // server and written to the cache by LoadNodes.
                                isExpanding = true;
                                BeforeExpand(tv.SelectedNode);
                                tv.SelectedNode.Expand();
                                while (isExpanding)
                                {
                                    Thread.Sleep(100);
                                    Application.DoEvents();
                                }
                            }
                        }
                    }
                }
                catch
                { }
            }

            // Image 1 is the open arrow for a node with children and 11 the empty arrow; the
            // selection moves only when a child's text equals childName exactly.
            if (childName != null && childName != "")
            {
                TreeNodeCollection nodes = tv.SelectedNode.Nodes;
                if (nodes.Count > 0)
                {
                    tv.SelectedNode.StateImageIndex = 1;
                    foreach (TreeNode child in nodes)
                    {
                        if (child.Text == childName)
                        {
                            tv.SelectedNode = child;
                            break;
                        }
                    }
                }
                else
                {
                    tv.SelectedNode.StateImageIndex = 11;
                }
            }
            // Cleared on every run that gets this far, so the flag applies to one call only.
            addNewFolder = false;

            // Listeners get the server's folder for whatever is selected now, which is the parent
            // when no child matched.
            if (selectedHandler != null)
            {
                try
                {
                    if (tv.SelectedNode != null)
                    {
                        SpaceNode nd = alf.SpaceFromUuid(((AlfNode)tv.SelectedNode.Tag).Uuid);
                        selectedHandler(new SelectedParams(nd));
                    }
                }
                catch (Exception ex)
                {
                    Utils.DisplayError("", ex);
                }
            }
        }

        #region tree setup
        /// <summary>
        /// Remove Invalids Characters from file name.
        /// </summary>
        public static string ReplaceInvalidChars(string systemFileName)
        {
            // Each character the platform forbids in file names becomes an underscore; for example
            // "server:8080/alfresco" becomes "server_8080_alfresco".
            if (systemFileName != "")
            {
                char[] invalids = System.IO.Path.GetInvalidFileNameChars();
                foreach (char c in invalids)
                {
                    systemFileName = systemFileName.Replace(c.ToString(), "_");
                }
            }
            return systemFileName;
        }

        public void SetAlfrescoTools(AlfrescoNet alfresco)
        {
            this.alf = alfresco;
            try
            {
                string endpoint = alfresco.EndPoint;
                if (endpoint.StartsWith("http://"))
                    endpoint = endpoint.Substring(7);
                endpoint = ReplaceInvalidChars(endpoint);
                this.cacheDocPath += pluginName + @"\" + endpoint + ".xml";

                if (File.Exists(cacheDocPath))
                {
                    if (cacheDataTree)
                    {
                        try
                        {
                            XmlDocument xd = new XmlDocument();
                            xd.XmlResolver = null;
                            xd.Load(cacheDocPath);
                            LoadTreeFromCacheXML(xd.DocumentElement);
                        }
                        catch
                        {
                            // An unreadable or malformed cache file is dropped; the tree comes from
                            // the server, which writes the file anew.
                            File.Delete(cacheDocPath);
                            InitTree(alfresco);
                        }

                    }
                    else
                        InitTree(alfresco);
                }
                else if (!File.Exists(cacheDocPath) || (File.Exists(cacheDocPath) && !cacheDataTree))
                   InitTree(alfresco);

            }
            catch 
            {
                // Any failure here clears isExpanding so code waiting for the first load does not
                // spin forever.
                this.isExpanding = false;
            }
        }

        /// <summary>
        /// Builds the tree from the server root and starts loading its children. A failed root
        /// lookup shows the error, leaves the tree empty and clears isExpanding.
        /// </summary>
        private void InitTree(AlfrescoNet alfresco)
        {
            // Uses this.alf below, which SetAlfrescoTools set to the same client just before
            // calling this.
            this.tv.Nodes.Clear();

            SpaceNode sn = null;
            try
            {
               sn = this.alf.GetSpaceRoot();
            }
            catch (Exception ex)
            {
                Utils.DisplayError("", ex);
                this.isExpanding = false;
                return;
            }

            if (sn != null)
            {
                TreeNode node = new TreeNode(sn.ToString());
                AlfNode n = new AlfNode();
                n.Uuid = sn.reference.uuid;
                n.Status = NodeStatus.unloaded;
                node.Tag = n;
                node.StateImageIndex = 0;
                this.tv.Nodes.Add(node);
                // Starts the asynchronous fetch of the root's children; isExpanding is cleared
                // when that load finishes or fails.
                BeforeExpand(node);
                node.Expand();
            }
        }

        #endregion

        #region context menu commands

        /// <summary>
        /// Opens the URL with the shell's default handler; any failure to start it is ignored.
        /// </summary>
        void gotoSite(string url)
        {
            try
            {
                ProcessStartInfo sInfo = new ProcessStartInfo(url);
                Process.Start(sInfo);
            }
            catch { }
        }

        public void OpenInIfresco()
        {
            SpaceNode sp;
            try
            {
                sp = null;
                if (tv.SelectedNode.Tag != null)
                {
                    sp = alf.SpaceFromUuid(((AlfNode)tv.SelectedNode.Tag).Uuid);
                }
                if (sp == null)
                {
                    RemoveNodeAndChilds(tv.SelectedNode);
                    tv.SelectedNode.Remove();
                    tv.SelectedNode = tv.Nodes[0];
                    return;
                }
            }
            catch (Exception ex)
            {
                Utils.DisplayError("", ex);
                return;
            }

            // Scheme, host and port of the endpoint, without its path.
            string site = new Uri(alf.EndPoint).GetLeftPart(UriPartial.Authority);
            string url = site + "/#folder/workspace://SpacesStore/";

            NodeStatus st = ((AlfNode)tv.SelectedNode.Tag).Status;
            if (st == NodeStatus.loaded || st == NodeStatus.unloaded)
            {
                var hitTestInfo = tv.HitTest(new System.Drawing.Point(tv.SelectedNode.Bounds.X - 10, tv.SelectedNode.Bounds.Y + 7));
                if (hitTestInfo.Location == TreeViewHitTestLocations.StateImage)
                {
                    url += ((AlfNode)tv.SelectedNode.Tag).Uuid;
                    this.gotoSite(url);         
                }
            }
        }

        /// <summary>
        /// Same existence check as OpenInIfresco, then opens the repository page of the /share web
        /// path filtered to the selected folder's path.
        /// </summary>
        public void OpenInShare()
        {
            SpaceNode sp;
            try
            {
                sp = null;
                if (tv.SelectedNode.Tag != null)
                {
                    sp = alf.SpaceFromUuid(((AlfNode)tv.SelectedNode.Tag).Uuid);
                }
                if (sp == null)
                {
                    RemoveNodeAndChilds(tv.SelectedNode);
                    tv.SelectedNode.Remove();
                    tv.SelectedNode = tv.Nodes[0];
                    return;
                }
            }
            catch (Exception ex)
            {
                Utils.DisplayError("", ex);
                return;
            }
            string url = alf.EndPoint.Replace("/alfresco", "/share") + @"/page/repository#filter=path|";
            
            NodeStatus st = ((AlfNode)tv.SelectedNode.Tag).Status;
            if (st == NodeStatus.loaded || st == NodeStatus.unloaded)
            {
                var hitTestInfo = tv.HitTest(new System.Drawing.Point(tv.SelectedNode.Bounds.X - 10, tv.SelectedNode.Bounds.Y + 7));
                if (hitTestInfo.Location == TreeViewHitTestLocations.StateImage)
                {
                    SpaceNode repositoryNode = alf.GetSpaceRoot();
                    // For the repository root no path is appended, which opens the repository page
                    // unfiltered; this costs one more server call for the root.
                    if (((AlfNode)tv.SelectedNode.Tag).Uuid != repositoryNode.reference.uuid)
                    {
                        // FullPath joins node texts with the tree's separator; the root's text is
                        // removed and slashes trimmed, so Root\Projects\A B becomes Projects/A B
                        // and is encoded as Projects/A%20B.
                        string path = tv.SelectedNode.FullPath.Replace("\\", "/").Replace(tv.Nodes[0].Text, "").Trim(new char[] { '/' });
                        url += HttpUtility.UrlPathEncode(path);
                    }
                    gotoSite(url);
                }
            }
        }

        void openInIfresco_Click(object sender, EventArgs e)
        {
            OpenInIfresco();
        }

        void openInShare_Click(object sender, EventArgs e)
        {
            OpenInShare();
        }

        /// <summary>
        /// Prunes folders deleted on the server from the selected subtree, then refetches the
        /// surviving selection from the server and waits until that load ends.
        /// </summary>
        void refreshItem_Click(object sender, EventArgs e)
        {
            try
            {
                RefreshNodeInXML(this.tv.SelectedNode);
                // RefreshNodeInXML leaves the refreshed folder selected, or the root when it was
                // deleted, so the refetch acts on that node.
                NodeStatus st = ((AlfNode)tv.SelectedNode.Tag).Status;                
                if (st == NodeStatus.loaded || st == NodeStatus.unloaded)
                {
                    var hitTestInfo = tv.HitTest(new System.Drawing.Point(tv.SelectedNode.Bounds.X - 10, tv.SelectedNode.Bounds.Y + 7));
                    if (hitTestInfo.Location == TreeViewHitTestLocations.StateImage)
                    {
                        isExpanding = true;
                        ExpandSelectedNode();
                        while (isExpanding)
                        {
                            Thread.Sleep(100);
                            Application.DoEvents();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Utils.DisplayError("", ex);
            }
            
        }

        /// <summary>
        /// Checks that the selected folder still exists, shows the AddFolder dialog for it, and on
        /// success refetches the parent, selects the new folder by name and notifies listeners.
        /// </summary>
        void newFolder_Click(object sender, EventArgs e)
        {
            SpaceNode sp = GetSelectedNode();           
            if (sp == null)
            {
                RemoveNodeAndChilds(tv.SelectedNode);
                tv.SelectedNode.Remove();
                tv.SelectedNode = tv.Nodes[0];
                return;
            }

            try
            {
                // GetSelectedNode asks the server again here, so the dialog gets a fresh folder
                // object.
                using (AddFolder openFolder = new AddFolder(alf, GetSelectedNode(), null))
                {
                    if (openFolder.ShowDialog() == DialogResult.OK)
                    {
                        SpaceNode sn = openFolder.FolderCreated;
                        if (sn != null)
                        {
                            isExpanding = true;
                            ExpandSelectedNode();
                            while (isExpanding)
                            {
                                Thread.Sleep(100);
                                Application.DoEvents();
                            }
                            // Keeps SetSelectedChildOfSelectedNode from collapsing the parent that
                            // the refetch has just expanded.
                            addNewFolder = true;
                            int exit = 0;
                            SetSelectedChildOfSelectedNode(openFolder.FolderName, out exit);

                            // The selection is the new folder when its name was found among the
                            // children, otherwise still the parent.
                            TreeNode node = this.tv.SelectedNode;

                            if (selectedHandler != null)
                            {
                                try
                                {
                                    if (node != null)
                                    {
                                        SpaceNode nd = alf.SpaceFromUuid(((AlfNode)node.Tag).Uuid);
                                        // SetSelectedChildOfSelectedNode already raised Selected
                                        // once, so listeners get the same folder twice.
                                        selectedHandler(new SelectedParams(nd));

                                        if (enableUploadHandler != null)
                                            enableUploadHandler(new EnableUploadParams(this.tv.SelectedNode != null));
                                    }
                                }
                                catch (Exception ex)
                                {
                                    Utils.DisplayError("", ex);
                                }
                            }

                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Utils.DisplayError("", ex);
            }
        }
        #endregion

        #region evento abilitazione upload
        /// <summary>
        /// Adds and removes handlers lock-free: read the field, build the combined delegate, and
        /// store it only if the field still holds what was read, retrying otherwise.
        /// </summary>
        public event EnableUploadDelegate EnableUpload
        {
            add
            {
                EnableUploadDelegate oldHandler;
                EnableUploadDelegate assumedHandler = this.enableUploadHandler;
                do
                {
                    oldHandler = assumedHandler;
                    EnableUploadDelegate newHandler = (EnableUploadDelegate)System.Delegate.Combine(oldHandler, value);
                    // CompareExchange returns the value it found; if another thread changed the
                    // field in between, the loop runs again with that value.
                    assumedHandler = System.Threading.Interlocked.CompareExchange<EnableUploadDelegate>(ref this.enableUploadHandler, newHandler, oldHandler);
                }
                while (assumedHandler != oldHandler);
            }
            remove
            {
                EnableUploadDelegate oldHandler;
                EnableUploadDelegate assumedHandler = this.enableUploadHandler;
                do
                {
                    oldHandler = assumedHandler;
                    EnableUploadDelegate newHandler = (EnableUploadDelegate)System.Delegate.Remove(oldHandler, value);
                    assumedHandler = System.Threading.Interlocked.CompareExchange<EnableUploadDelegate>(ref this.enableUploadHandler, newHandler, oldHandler);
                }
                while (assumedHandler != oldHandler);
            }
        }

        #endregion

        #region selected event

        /// <summary>
        /// Same lock-free add and remove as EnableUpload, applied to the Selected handler field.
        /// </summary>
        public event SelectedDelegate Selected
        {
            add
            {
                SelectedDelegate oldHandler;
                SelectedDelegate assumedHandler = this.selectedHandler;
                do
                {
                    oldHandler = assumedHandler;
                    SelectedDelegate newHandler = (SelectedDelegate)System.Delegate.Combine(oldHandler, value);
                    assumedHandler = System.Threading.Interlocked.CompareExchange<SelectedDelegate>(ref this.selectedHandler, newHandler, oldHandler);
                }
                while (assumedHandler != oldHandler);
            }
            remove
            {
                SelectedDelegate oldHandler;
                SelectedDelegate assumedHandler = this.selectedHandler;
                do
                {
                    oldHandler = assumedHandler;
                    SelectedDelegate newHandler = (SelectedDelegate)System.Delegate.Remove(oldHandler, value);
                    assumedHandler = System.Threading.Interlocked.CompareExchange<SelectedDelegate>(ref this.selectedHandler, newHandler, oldHandler);
                }
                while (assumedHandler != oldHandler);
            }
        }

        #endregion

        #region espansione async

        /// <summary>
        ///  carica i figli nel nodo indicato e lo espande
        /// </summary>
        public void LoadNodes(TreeNode node, SpaceNode[] nodes)
        {
            // Runs on the UI thread, called through Invoke from ItemsNeededAsync. Clearing the
            // children also removes the Loading placeholder added by BeforeExpand.
            node.StateImageIndex = 1;
            ((AlfNode)node.Tag).Status = NodeStatus.loaded;
            node.Nodes.Clear();
            // A null or empty result marks the node with the empty arrow (image 11) instead of
            // expanding it.
            if (nodes != null && nodes.Length > 0)
            {
                // Updates are batched so the tree repaints once after all children are added.
                tv.BeginUpdate();
                foreach (SpaceNode nd in nodes)
                {
                    TreeNode child = new TreeNode(nd.ToString());
                    AlfNode n = new AlfNode();
                    n.Uuid = nd.reference.uuid;
                    n.Status = NodeStatus.unloaded;
                    child.Tag = n;
                    child.StateImageIndex = 0;
                    // Each child is also written to the cache under its parent; SaveChildForNode
                    // reads and rewrites the whole file for every child.
                    node.Nodes.Add(child);
                    //aggiungo al cache file 
                    if (((AlfNode)node.Tag) != null)
                        SaveChildForNode(((AlfNode)node.Tag).Uuid, child);
                }
                tv.EndUpdate();
                node.StateImageIndex = 1;
                node.Expand();
            }
            else
                node.StateImageIndex = 11;
        }

        /// <summary>
        /// Runs on the worker thread started by BeforeExpand. It confirms the folder still exists,
        /// fetches its subfolders, and hands them to LoadNodes on the UI thread; every path ends by
        /// clearing isExpanding.
        /// </summary>
        private void ItemsNeededAsync(object o)
        {
            try
            {
                DateTime before = DateTime.Now;
                SubitemsNeeded sn = (SubitemsNeeded)o;

                SpaceNode sp = null;
                if (sn.Node.Tag != null)
                    sp = alf.SpaceFromUuid(((AlfNode)sn.Node.Tag).Uuid);

                if (sp != null)
                {
                    sp.Tag = NodeStatus.loading1;
                    // The network call that lists the subfolders; its result goes to LoadNodes.
                    sn.Subitems = sp.GetSubSpaces();
                    //Quella parte di codice fa sì che il timer completi un giro :) altrimenti è troppo veloce e fa partire il thread di update degli item
                    //senza aver dato la possibilità all'immagine di animarsi
                    // Pads the load to at least 300 ms so the animated wait image can show before
                    // the children replace it; a 120 ms fetch sleeps 180 ms more.
                    int elapsed = (int)(DateTime.Now - before).TotalMilliseconds;
                    if (elapsed < 300)
                        Thread.Sleep(300 - elapsed);
                    // Called before the children are applied, so the loading animation stops
                    // first.
                    sn.StopTimer();

                    // Invoke blocks this thread until LoadNodes has run on the UI thread, which
                    // needs the UI thread to be pumping messages, as the DoEvents wait loops do.
                    this.Invoke(new LoadNodesDelegate(LoadNodes), sn.Node, sn.Subitems);
                    sn.Dispose();
                }
                else
                {
                    // The lookup returns null when it fails, too; the node is left as after a
                    // failed fetch.
                    sn.StopTimer();
                    sn.Dispose();
                    ((AlfNode)sn.Node.Tag).Status = NodeStatus.unloaded;
                }
                // Clearing this releases any caller waiting in a Sleep and DoEvents loop.
                this.isExpanding = false;
            }
            catch
            {
                // A failed fetch stops the animation and leaves the node unloaded, so the next
                // click fetches it again.
                SubitemsNeeded sn = (SubitemsNeeded)o;
                sn.StopTimer();
                sn.Dispose();
                ((AlfNode)sn.Node.Tag).Status = NodeStatus.unloaded;
                this.isExpanding = false;
            }
        }

        public void SelectNode(TreeNode node)
        {
            this.tv.Focus();
            // Selecting a node does not expand it; expansion comes only from BeforeExpand or the
            // cache branches.
            this.tv.SelectedNode = node;
        }

        /// <summary>
        /// Starts a server fetch of the node's children on a new thread, only when the node is
        /// unloaded, or loaded with expandProgramatically true. In every other case, and on
        /// failure, it clears isExpanding at once so waiters do not hang. A folder missing on the
        /// server is dropped from the cache file but left in the tree.
        /// </summary>
        private void BeforeExpand(TreeNode node, bool expandProgramatically = false)
        {
            SpaceNode sp = null;
            try
            {
                sp = alf.SpaceFromUuid(((AlfNode)node.Tag).Uuid);

                if (sp != null)
                {
                    if (((AlfNode)node.Tag).Status == NodeStatus.unloaded || (expandProgramatically && ((AlfNode)node.Tag).Status == NodeStatus.loaded))
                    {
                        node.EnsureVisible();
                        // Joins ancestor texts with pathSeparator, so Alpha under Projects under
                        // the root gives Root/Projects/Alpha.
                        string path = node.Text;
                        TreeNode parent = node.Parent;
                        while (parent != null)
                        {
                            path = parent.Text + pathSeparator + path;
                            parent = parent.Parent;
                        }

                        // The placeholder child lets the node expand and show it until LoadNodes
                        // clears the children; image 3 is the first wait frame.
                        node.Nodes.Add("Loading...");
                        node.StateImageIndex = 3;
                        ((AlfNode)node.Tag).Status = NodeStatus.loading1;

                        // The status was set to loading1 just before, so further clicks are
                        // ignored until the worker ends.
                        Thread t = new Thread(new ParameterizedThreadStart(ItemsNeededAsync));
                        t.Start(new SubitemsNeeded(path, node));
                    }
                    else
                        this.isExpanding = false;
                }               
                else
                {
                    RemoveNodeAndChilds(node);
                    this.isExpanding = false;
                }
            }
            catch(Exception ex)
            {
                Utils.DisplayError("", ex);
                this.isExpanding = false;
            }
        }
        #endregion

        /// <summary>
        /// A left click on a node's state image toggles it. With a cache file in use, children come
        /// from the XML and the server is asked only when the cache lists none; otherwise a server
        /// fetch starts unless the node is loaded and has no children. A right click selects the
        /// node.
        /// </summary>
        private void tv_NodeMouseClick(object sender, TreeNodeMouseClickEventArgs e)
        {
            if (e.Button == MouseButtons.Left && e.Node.Tag != null)
            {
                if (cacheDataTree && File.Exists(cacheDocPath))
                {
                    var hitTestInfo = tv.HitTest(new System.Drawing.Point(e.X, e.Y));
                    if (hitTestInfo.Location == TreeViewHitTestLocations.StateImage)
                    {
                        XmlDocument xd = new XmlDocument();
                        xd.XmlResolver = null;
                        // Loaded outside the try, so a missing or malformed cache file raises the
                        // exception out of this handler.
                        xd.Load(cacheDocPath);
                        try
                        {
                            XmlNodeList listNode = xd.GetElementsByTagName("uuid" + ((AlfNode)e.Node.Tag).Uuid);   

                            // An expanded node collapses; the empty arrow (image 11) is kept, any
                            // other image returns to the collapsed arrow.
                            if (e.Node.IsExpanded)
                            {
                                e.Node.Collapse(true);
                                if (e.Node.StateImageIndex != 11)
                                    e.Node.StateImageIndex = 0;
                            }

                            else if (listNode.Count > 0)
                            {
                                // A node with no element in the cache falls through both branches,
                                // and the click does nothing.
                                if (listNode[0].ChildNodes.Count > 0)
                                {
                                    e.Node.StateImageIndex = 1;
                                    if (listNode[0].ChildNodes.Count > 0)
                                    {
                                        foreach (XmlElement xEl in listNode[0].ChildNodes)
                                        {
                                            TreeNode child = new TreeNode(xEl.Attributes["name"].Value);
                                            AlfNode n = new AlfNode();
                                            n.Uuid = xEl.Name.Replace("uuid", "");
                                            n.Status = NodeStatus.unloaded;
                                            child.Tag = n;
                                            child.StateImageIndex = 0;

                                            bool exists = false;
                                            // Matches by text, so children already in the tree are
                                            // not added twice when the node is reopened.
                                            foreach (TreeNode t in e.Node.Nodes)
                                            {
                                                if (t.Text == xEl.Attributes["name"].Value)
                                                {
                                                    exists = true;
                                                    break;
                                                }
                                            }
                                            if (!exists)
                                                e.Node.Nodes.Add(child);
                                            e.Node.Expand();
                                        }
                                        ((AlfNode)e.Node.Tag).Status = NodeStatus.loaded;
                                    }
                                }
                                else
                                {
                                    // The cache lists no children yet, so they are fetched from
                                    // the server, which also writes them to the cache.
                                    BeforeExpand(e.Node);
                                    e.Node.Expand();
                                }
                            }
                        }
                        catch
                        { }
                    }
                }
                else
                {                      
                    NodeStatus st = ((AlfNode)e.Node.Tag).Status;
                    if (st == NodeStatus.loaded || st == NodeStatus.unloaded)
                    {
                        var hitTestInfo = tv.HitTest(new System.Drawing.Point(e.X, e.Y));
                        if (hitTestInfo.Location == TreeViewHitTestLocations.StateImage)
                        {
                            // Skips a loaded node without children, i.e. an empty folder, so
                            // clicking it does nothing.
                            if (e.Node.Nodes.Count != 0 || ((AlfNode)e.Node.Tag).Status != NodeStatus.loaded)
                            {
                                if (e.Node.IsExpanded)
                                {
                                    e.Node.Collapse(true);
                                    if (e.Node.StateImageIndex != 11)
                                        e.Node.StateImageIndex = 0;
                                }
                                else
                                {
                                    BeforeExpand(e.Node);
                                    e.Node.Expand();
                                }
                            }
                        }
                    }              
                }
            }

            // Selecting on right click makes the context menu commands act on the clicked node.
            if (e.Button == MouseButtons.Right)
            {
                this.tv.SelectedNode = e.Node;
            }
        }

        /// <summary>
        /// Every mouse release moves selection to the node under the pointer, or clears it on empty
        /// space. A new context menu is built for each right click, and the previous one disposed.
        /// </summary>
        private void tv_MouseUp(object sender, MouseEventArgs e)
        {
            this.tv.SelectedNode = this.tv.GetNodeAt(e.X, e.Y);
            
            if (e.Button == MouseButtons.Right && this.tv.SelectedNode != null)
            {
                if (contextMenuStrip != null)
                    contextMenuStrip.Dispose();
                contextMenuStrip = new ContextMenuStrip();     

                // Images 1, 0, 2 and 3 of rightmenuList are the refresh, add folder, alfresco and
                // ifresco icons named in InitializeComponent.
                ToolStripMenuItem refreshItem = new ToolStripMenuItem(Resources.refresh + " ( F2 )");
                refreshItem.Image = rightmenuList.Images[1];
                contextMenuStrip.Items.Add(refreshItem);
                refreshItem.Enabled = true;
                refreshItem.Click += new EventHandler(this.refreshItem_Click);

                ToolStripMenuItem addFolder = new ToolStripMenuItem(Resources.addFolder + " ( " + Resources.insert + " ) ");
                addFolder.Image = rightmenuList.Images[0];
                contextMenuStrip.Items.Add(addFolder);
                addFolder.Enabled = true;
                addFolder.Click += new EventHandler(this.newFolder_Click);

                ToolStripSeparator toolStripSeparator = new ToolStripSeparator();
                contextMenuStrip.Items.Add(toolStripSeparator);
                toolStripSeparator.Enabled = true;

                ToolStripMenuItem shareItem = new ToolStripMenuItem(Resources.openAlfresco + " ( " + Resources.ctrl + " + S )");
                shareItem.Image = rightmenuList.Images[2];
                contextMenuStrip.Items.Add(shareItem);
                shareItem.Enabled = true;
                shareItem.Click += new EventHandler(openInShare_Click);

                ToolStripMenuItem ifrescoItem = new ToolStripMenuItem(Resources.openIfresco + " ( " + Resources.ctrl + " + I )");               
                ifrescoItem.Image = rightmenuList.Images[3];
                contextMenuStrip.Items.Add(ifrescoItem);
                ifrescoItem.Enabled = true;
                ifrescoItem.Click += new EventHandler(openInIfresco_Click);

                // The menu opens at the pointer, inside the tree view's coordinates.
                contextMenuStrip.Show(this.tv, e.Location);
            }
        }

        /// <summary>
        /// A left double-click raises Selected with the server's folder for the selected node, only
        /// when both the Selected and EnableUpload handlers are attached.
        /// </summary>
        private void tv_MouseDoubleClick(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left && enableUploadHandler != null && selectedHandler != null)
            {
                try
                {
                    if (tv.SelectedNode != null)
                    {
                        SpaceNode nd = alf.SpaceFromUuid(((AlfNode)tv.SelectedNode.Tag).Uuid);
                        selectedHandler(new SelectedParams(nd));
                    }
                }
                catch (Exception ex)
                {
                    Utils.DisplayError("", ex);
                }
            }
        }

        /// <summary>
        /// Listeners get true whenever a node is selected and false when the selection was cleared,
        /// for example by a click on empty space.
        /// </summary>
        private void tv_AfterSelect(object sender, TreeViewEventArgs e)
        {
            if (enableUploadHandler != null)
            {
                enableUploadHandler(new EnableUploadParams(this.tv.SelectedNode != null));
            }
        }

        /// <summary>
        /// Raises Selected for the node under the pointer, found by hit test, which can differ from
        /// the selection at that moment; it needs both handlers attached, and lookup errors are
        /// shown, not thrown.
        /// </summary>
        private void tv_MouseClick(object sender, MouseEventArgs e)
        {
            TreeNode hoveredOver = this.tv.HitTest(e.Location).Node;

            if (e.Button == MouseButtons.Left && enableUploadHandler != null && selectedHandler != null)
            {
                try
                {
                    if (hoveredOver != null)
                    {
                        SpaceNode nd = alf.SpaceFromUuid(((AlfNode)hoveredOver.Tag).Uuid);
                        selectedHandler(new SelectedParams(nd));
                    }
                }
                catch (Exception ex)
                {
                    Utils.DisplayError("", ex);
                }
            }
        }

    }  
}
