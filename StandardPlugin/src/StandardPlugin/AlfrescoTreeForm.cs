/*
 * A dialog for choosing a destination folder in an Alfresco repository, either by picking a node
 * in the tree control or by typing a path into the auto-complete search box. The tree's selection
 * events and the search box's text changes both update DestinationFolder, and EnableButtons then
 * enables or disables the OK button, the create-folder button and the menu items to match. Window
 * size, position and the cache option are read from the per-plugin Upload registry key when the
 * form is built and written back when it closes. An application-wide message filter adds keyboard
 * shortcuts for the tree actions. Loading the tree is deferred until after OnLoad; isLoaded keeps
 * the buttons untouched until that work is done.
 */
using AlfrescoNetClient;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using PluginInterface;

namespace StandardPlugin
{
    public partial class AlfrescoTreeForm : MSG2AlfrescoAddIn.BasicDialogFrm,IMessageFilter
    {
        /// <summary>
        /// Replaced by the instance passed to the constructor, so this initial object is only used
        /// if no instance is passed.
        /// </summary>
        AlfrescoNet alf = new AlfrescoNetClient.AlfrescoNet();
        private MSG2AlfrescoAddIn.TxtAutoControl txtAutoControl;
        private MSG2AlfrescoAddIn.AlfrescoTree alfrescoTree;
        private Button btnCreateFolder;
        private CheckBox chkUseCache;
        private string alfUrl = "";
        private string alfUser = "";
        private string alfPass = "";
        private MenuStrip menuStrip;
        private ToolStripMenuItem addToolStripMenuItem;
        private ToolStripMenuItem refreshToolStripMenuItem;
        private ToolStripMenuItem openInIfrescoToolStripMenuItem;
        private ToolStripMenuItem openInAlfrescoToolStripMenuItem;
        private ToolStripMenuItem jumpToToolStripMenuItem;
        private string alfrescoPath = "";
        private string selectedFolderName = "";
        /// <summary>
        /// Holds the currently chosen folder. It is set from tree selection, from resolving the
        /// typed path, by OnOK and after creating a folder, and it is null while nothing valid is
        /// chosen.
        /// </summary>
        public SpaceNode DestinationFolder;
        private SplitRenPluginInterface plugin;
        /// <summary>
        /// Stays false until the deferred load in OnLoad finishes, whether or not that load
        /// succeeds.
        /// </summary>
        private bool isLoaded;
        /// <summary>
        /// Primary monitor size, captured once when the form is created and used to keep the
        /// restored window on screen.
        /// </summary>
        private int widthMonitor = SystemInformation.PrimaryMonitorSize.Width;
        private int heightMonitor = SystemInformation.PrimaryMonitorSize.Height;
        public AlfrescoTreeForm(AlfrescoNet alf, string alfUrl, string alfUser, string alfPass, string destinationPath,SplitRenPluginInterface plugin)
        {
            InitializeComponent();
            this.plugin = plugin;
            alfrescoTree.PluginName = plugin.PluginName;
            // Registers PreFilterMessage for the whole application, so it sees messages for every
            // window, not just this form.
            Application.AddMessageFilter(this);

            // CreateSubKey opens the key, creating it if it is absent, so on a first run every
            // GetValue below falls back to its default.
            RegistryKey key = Registry.CurrentUser.CreateSubKey(@"SOFTWARE\GalviVel\ifresco Profiler\" + alfrescoTree.PluginName + "\\Upload");
            try
            {
                Width = (int)key.GetValue("Width", 510);
                Height =  (int)key.GetValue("Height", 458);
                // The value is compared as the text "True" because FormClosing writes a bool,
                // which the registry stores as its string form.
                if ((string)key.GetValue("UseCache", "False") == "True") chkUseCache.Checked = true; else chkUseCache.Checked = false;
                // A position of -1 means no saved position, so the form falls back to being
                // centered on its parent.
                Point loc = new Point((int)key.GetValue("PosX", -1), (int)key.GetValue("PosY", -1));
                if (loc.X >= 0 && loc.Y >= 0)
                {
                    // Pulls the form back onto the monitor if it would overflow. For example, with
                    // a monitor width of 1920, a form width of 510 and a saved X of 1600, the
                    // overflow is 510-1920+1600 = 190, so X becomes 1410.
                    if (((Width-widthMonitor) + loc.X)>0) loc.X = widthMonitor - Width;
                    if (((Height - heightMonitor) + loc.Y)>0) loc.Y = heightMonitor - Height;
                }
                Location = loc;
                // Centering only happens when both coordinates are negative; otherwise the loaded
                // location is used as it is.
                if (loc.Y < 0 && loc.X < 0) StartPosition = FormStartPosition.CenterParent;

                key.Close();

            }
            finally
            {
                if (key != null) key.Dispose(); 
            }
            // With no accept button, Enter does not trigger OK; Return in the search box is
            // handled by AlfrescoTreeForm_KeyDown instead.
            AcceptButton = null;
            MSG2AlfrescoAddIn.Utils.AppTitle = global::StandardPlugin.Properties.Resources.treeform;
            this.alf = alf;
            this.alfUrl = alfUrl;
            this.alfUser = alfUser;
            this.alfPass = alfPass;
            this.alfrescoPath = destinationPath;
            // Subscribes only after the connection fields are assigned, because the handler
            // resolves paths through alf.
            txtAutoControl.TextChanged += new MSG2AlfrescoAddIn.TxtAutoControl.TextChangedDelegate(txtAutoControl_TextChanged);
            txtAutoControl.Focus();
        }
       /// <summary>
       /// Does nothing before loading finishes. After that, every folder action depends on
       /// DestinationFolder being non-null, while jump-to only needs non-empty search text.
       /// </summary>
       private void EnableButtons()
        {
            if (!isLoaded) return;
            btnOK.Enabled = DestinationFolder != null;
            btnCreateFolder.Enabled = DestinationFolder != null;
            refreshToolStripMenuItem.Enabled = DestinationFolder != null;
            addToolStripMenuItem.Enabled = DestinationFolder!= null;
            openInIfrescoToolStripMenuItem.Enabled = DestinationFolder!=null;
            openInAlfrescoToolStripMenuItem.Enabled = DestinationFolder!=null;
            jumpToToolStripMenuItem.Enabled = !(txtAutoControl.txtSearch.Text=="");
            
        }
        /// <summary>
        /// Turns the typed path into a folder. Any failure, such as a path that does not exist,
        /// clears DestinationFolder so OK is disabled. Empty text leaves the previous
        /// DestinationFolder as it was.
        /// </summary>
        private void txtAutoControl_TextChanged(EventArgs e)
        {
            if (txtAutoControl.txtSearch.Text!="")
            {
                try
                {

                    DestinationFolder = alf.SpaceFromPath(txtAutoControl.txtSearch.Text);
                }
                catch { DestinationFolder = null; }
            }
            EnableButtons();
        }
        /// <summary>
        /// The tree is filled inside ABitLater.Execute rather than directly in OnLoad. The finally
        /// block marks the form as loaded even if the connection is invalid or loading throws, so
        /// the buttons still get their states.
        /// </summary>
        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            ABitLater.Execute((a, b) =>
            {
                try
                {
                    if (alf.IsValid)
                    {
                        // The flag is set before SetAlfrescoTools so that the wait loop below
                        // cannot exit before the tree has started expanding.
                        alfrescoTree.IsExpanding = true;
                        alfrescoTree.SetAlfrescoTools(alf);
                        // Waits for the tree to clear IsExpanding, calling DoEvents every 100 ms
                        // so the UI keeps processing messages meanwhile.
                        while (alfrescoTree.IsExpanding) {
                            Thread.Sleep(100);
                            Application.DoEvents();
                        }
                        // Filling the search box with the starting path fires TextChanged, which
                        // resolves it into DestinationFolder.
                        txtAutoControl.txtSearch.Text= alfrescoPath;
                        txtAutoControl.Alf = alf;
                        EnableButtons();
                    }
                }
                finally
                {
                    isLoaded = true;
                    EnableButtons();
                }
            }, 200, true, this);
        }
        /// <summary>
        /// Returns true to accept the dialog. If alf is null it accepts without changing anything.
        /// Any exception shows an error and keeps the dialog open.
        /// </summary>
        protected override bool OnOK()
        {
            try
            {
                if (alf != null)
                {
                    this.Cursor = Cursors.WaitCursor;
                    SpaceNode node = alfrescoTree.GetSelectedNode();
                    if (node != null)
                    {
                        DestinationFolder = alfrescoTree.GetSelectedNode();
                        if (txtAutoControl.txtSearch.Text!="")
                        {
                            // The folder name is the last segment of the typed path, so
                            // "/Sites/Team/Docs" gives "Docs". Without typed text, the tree node's
                            // text is used.
                            var ar = txtAutoControl.txtSearch.Text.Split('/');
                            selectedFolderName =ar[ar.Length-1];
                        }
                        else selectedFolderName = alfrescoTree.GetSelectedNodeText();
                    }
                    else
                    {
                        // No tree node is selected, so acceptance depends only on whether a typed
                        // path has already resolved to a folder.
                        if (alfrescoTree.TV.SelectedNode == null)
                        {
                            this.Cursor = Cursors.Default;
                            return DestinationFolder != null;
                        }
                        // A selected tree node that no longer resolves to a folder is removed with
                        // its children, the first root node is selected, and OK is refused.
                        alfrescoTree.RemoveNodeAndChilds(alfrescoTree.TV.SelectedNode);
                        alfrescoTree.TV.SelectedNode.Remove();
                        alfrescoTree.TV.SelectedNode = alfrescoTree.TV.Nodes[0];
                        this.Cursor = Cursors.Default;
                        return false;
                    }
                    this.Cursor = Cursors.Default;
                }
            }
            catch (Exception ex)
            {
                this.Cursor = Cursors.Default;
                MSG2AlfrescoAddIn.Utils.DisplayError("", ex);
                return false;
            }
            EnableButtons();
            return true;
        }
        /// <summary>
        /// Creates a subfolder under DestinationFolder through the AddFolder dialog and then
        /// selects it in the tree. A stale selected node is first removed in the same way as in
        /// OnOK.
        /// </summary>
        private void AddNewFolder()
        {
            if (alfrescoTree.TV.SelectedNode == null) return;
            if (alfrescoTree.GetSelectedNode() == null)
            {
                alfrescoTree.RemoveNodeAndChilds(alfrescoTree.TV.SelectedNode);
                alfrescoTree.TV.SelectedNode.Remove();
                alfrescoTree.TV.SelectedNode = alfrescoTree.TV.Nodes[0];
                this.Cursor = Cursors.Default;
                return;
            }
            // DestinationFolder is passed to AddFolder, so it must be in step with the tree
            // selection before this point.
            using (MSG2AlfrescoAddIn.AddFolder frm = new MSG2AlfrescoAddIn.AddFolder(alf, DestinationFolder, this))
            {
                if (frm.ShowDialog() == DialogResult.OK)
                {
                    SpaceNode folderCreated = frm.FolderCreated;
                    if (folderCreated != null)
                    {
                        // Re-expands the selected node so that the new folder appears as a child.
                        // The method waits for the expansion before looking up the child by name.
                        alfrescoTree.IsExpanding = true;
                        alfrescoTree.ExpandSelectedNode();
                        alfrescoTree.AddNewFolder = true;
                        while (alfrescoTree.IsExpanding) { Thread.Sleep(100); Application.DoEvents(); }
                        int nidx = 0;
                        alfrescoTree.SetSelectedChildOfSelectedNode(frm.FolderName, out nidx);
                        TreeNode selectedTN = alfrescoTree.TV.SelectedNode;
                        if (selectedTN != null)
                        {
                            try
                            {
                                // Re-reads the new node from the server by the Uuid stored in the
                                // tree node's Tag. It is then routed through alfrescoTree_Selected
                                // so that the search text and DestinationFolder are both updated.
                                SpaceNode n = alf.SpaceFromUuid(((MSG2AlfrescoAddIn.AlfNode)selectedTN.Tag).Uuid);
                                this.alfrescoTree_Selected(new MSG2AlfrescoAddIn.SelectedParams(n));
                                EnableButtons();
                            }
                            catch (Exception ex)
                            {
                                MSG2AlfrescoAddIn.Utils.DisplayError("", ex);
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Errors from AddNewFolder are swallowed here, so a failed folder creation closes
        /// silently.
        /// </summary>
        private void btnNew_Click(object sender, EventArgs e)
        {
            try
            {
                AddNewFolder();
            }
            catch { }
        }
      

        /// <summary>
        /// When Return is pressed while the search box or its result list has focus, the
        /// highlighted suggestion is copied into the search box and resolved. This only happens if
        /// the list is visible and an item is selected.
        /// </summary>
        private void AlfrescoTreeForm_KeyDown(object sender, KeyEventArgs e)
        {
            bool isListFocused = (txtAutoControl.listBoxResults != null && txtAutoControl.listBoxResults.Focused);
            
            if (txtAutoControl.txtSearch.Focused || isListFocused)
            {
                if (e.KeyCode == Keys.Return)
                {
                    if (txtAutoControl.listBoxResults.Visible)
                     if (txtAutoControl.listBoxResults.SelectedIndex >= 0)
                     {
                         txtAutoControl.txtSearch.Text=txtAutoControl.listBoxResults.SelectedItem.ToString();
                         txtAutoControl.HideListBox();
                         txtAutoControl_TextChanged(e);
                     }
                   
                }
            }
        }

        /// <summary>
        /// Raised by the tree when its selection can be uploaded to. It takes the folder and name
        /// by the same rules as OnOK.
        /// </summary>
        private void alfrescoTree_EnableUpload(MSG2AlfrescoAddIn.EnableUploadParams e)
        {
            DestinationFolder = alfrescoTree.GetSelectedNode();
            if (txtAutoControl.txtSearch.Text != "")
            {
                var ar = txtAutoControl.txtSearch.Text.Split('/');
                selectedFolderName = ar[ar.Length - 1];
            }
            else selectedFolderName = alfrescoTree.GetSelectedNodeText();
            EnableButtons();
        }

        private void btnCancel_Click(object sender, EventArgs e)
        {

        }
        /// <summary>
        /// XORs each character with the key character at i modulo the key length, so a 5-character
        /// text with a 2-character key uses key positions 0,1,0,1,0. Applying it again with the
        /// same key restores the text. The key must not be empty, or the modulo divides by zero.
        /// </summary>
        internal static string Crypt(string text, string key)
        {
            string res = "";
            int klen = key.Length;
            for (int i = 0; i < text.Length; ++i)
            {
                res += (char)(text[i] ^ key[i % klen]);
            }
            return res;
        }

        /// <summary>
        /// Saves settings back to the key the constructor read. Any registry error is ignored so
        /// that closing is never blocked.
        /// </summary>
        private void AlfrescoTreeForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(@"SOFTWARE\GalviVel\ifresco Profiler\" + alfrescoTree.PluginName + "\\Upload"))
            {
                try
                {
                    // The bool is stored as the text "True" or "False", which is the form the
                    // constructor compares against.
                    key.SetValue("UseCache", chkUseCache.Checked);
                    key.SetValue("AlfServer", alfUrl);
                    key.SetValue("AlfUser", alfUser);
                    // The password is encrypted with DPAPI for the current Windows user and stored
                    // as binary, so it can only be decrypted under that user's account.
                    key.SetValue("AlfPass", ProtectedData.Protect(Encoding.UTF8.GetBytes(alfPass), null, DataProtectionScope.CurrentUser));
                    key.SetValue("PosX", Location.X);
                    key.SetValue("PosY", Location.Y);
                    key.SetValue("Width", Size.Width);
                    key.SetValue("Height", Size.Height);
                    // The destination path is saved only when the tree selection resolves to a
                    // folder.
                    if (alfrescoTree.GetSelectedNode() != null)
                        key.SetValue("AlfrescoDestination", alfrescoTree.GetSelectedNode().GetFolderPath());
                    
                    key.Close();
                }
                catch
                {
                }
            }
           
        }
        /// <summary>
        /// Keeps the search box and DestinationFolder in step with the tree. A null node is
        /// ignored. Setting the text also fires TextChanged, which resolves the same path again.
        /// </summary>
        private void alfrescoTree_Selected(MSG2AlfrescoAddIn.SelectedParams e)
        {
            var node = e.SelectedNode;
            if (node!=null)
            {
                txtAutoControl.txtSearch.Text = node.GetFolderPath();
                DestinationFolder = node;
            }
        }

        /// <summary>
        /// Forwards the check box state to the tree's CacheDataTree option; the state is also saved
        /// when the form closes.
        /// </summary>
        private void chkUseCache_CheckedChanged(object sender, EventArgs e)
        {
            alfrescoTree.CacheDataTree = chkUseCache.Checked;
        }

        private void addToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (alfrescoTree.TV.SelectedNode==null)
            {
                addToolStripMenuItem.Enabled = false;
                return;
            }
            try
            {
                AddNewFolder();
            }
            catch { }
        }
        /// <summary>
        /// Re-checks the selected node against the server. A node with no Tag, or one whose Uuid no
        /// longer resolves, is removed and the selection goes back to the first root node.
        /// </summary>
        private void RefreshFolder()
        {
            if (alfrescoTree.TV.SelectedNode == null)
            {
                refreshToolStripMenuItem.Enabled = false;
                return;
            }
            SpaceNode node = null;
            if (alfrescoTree.TV.SelectedNode.Tag != null)
            {
                node = alf.SpaceFromUuid(((MSG2AlfrescoAddIn.AlfNode)alfrescoTree.TV.SelectedNode.Tag).Uuid);
            }
            if (node == null)
            {
                alfrescoTree.RemoveNodeAndChilds(alfrescoTree.TV.SelectedNode);
                alfrescoTree.TV.SelectedNode.Remove();
                alfrescoTree.TV.SelectedNode = alfrescoTree.TV.Nodes[0];
                return;
            }
            // Only nodes whose status is loaded or unloaded are considered for re-expansion.
            if (((MSG2AlfrescoAddIn.AlfNode)alfrescoTree.TV.SelectedNode.Tag).Status==MSG2AlfrescoAddIn.AlfrescoTree.NodeStatus.loaded || 
                        ((MSG2AlfrescoAddIn.AlfNode)alfrescoTree.TV.SelectedNode.Tag).Status==MSG2AlfrescoAddIn.AlfrescoTree.NodeStatus.unloaded )
            {
                // Hit-tests a point 10 pixels left of the node and 7 pixels down. The node is
                // re-expanded, and the method waits for that to finish, only when this point lands
                // on the node's state image.
                TreeViewHitTestInfo info = alfrescoTree.TV.HitTest(new Point(alfrescoTree.TV.SelectedNode.Bounds.X - 10, alfrescoTree.TV.SelectedNode.Bounds.Y + 7));
                if (info.Location == TreeViewHitTestLocations.StateImage)
                {
                    alfrescoTree.IsExpanding = true;
                    alfrescoTree.ExpandSelectedNode();
                    while (alfrescoTree.IsExpanding) { Thread.Sleep(100); Application.DoEvents(); }
                }
            }
        }
        private void refreshToolStripMenuItem_Click(object sender, EventArgs e)
        {
            RefreshFolder();
        }

        private void openInIfrescoToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (alfrescoTree.TV.SelectedNode == null)
            {
                openInIfrescoToolStripMenuItem.Enabled = false;
                return;
            }
            alfrescoTree.OpenInIfresco();
           
        }

        private void openInAlfrescoToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (alfrescoTree.TV.SelectedNode == null)
            {
                openInAlfrescoToolStripMenuItem.Enabled = false;
                return;
            }
           alfrescoTree.OpenInShare();
        
        }

        /// <summary>
        /// Selects the tree node that matches the typed path. If no node matches, nothing changes.
        /// </summary>
        private void jumpToToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (txtAutoControl.txtSearch.Text == "")
            {
                jumpToToolStripMenuItem.Enabled = false;
                return;
            }
            string lastPathFull = txtAutoControl.txtSearch.Text;
            TreeNode tNode = null;
            if (lastPathFull != "")
            {
                // Converts to the tree's lookup form, for example "/Sites/Team" becomes
                // "Sites\Team".
                lastPathFull = lastPathFull.Replace('/', '\\').TrimStart('\\');
                tNode = alfrescoTree.FindNodeByPath(lastPathFull);
                if (tNode != null) alfrescoTree.SelectNode(tNode);
            }
            
        }

        /// <summary>
        /// Searches depth-first through c and all its descendants for a control with handle h.
        /// Exceptions during the walk are swallowed and count as not found.
        /// </summary>
        private bool IsChild(Control c, IntPtr h)
        {
            try
            {
                if (c.Handle == h)
                    return true;

                foreach (Control child in c.Controls)
                    if (IsChild(child, h))
                        return true;
            }
            catch { }

            return false;
        }


        /// <summary>
        /// Handles keyboard shortcuts for controls inside this form. Returning true consumes the
        /// message; returning false lets normal processing continue.
        /// </summary>
        bool IMessageFilter.PreFilterMessage(ref Message m)
        {
            try
            {
                Control c = Control.FromHandle(m.HWnd);
                if (c != null)
                {
                    // Messages for windows outside this form are ignored, because the filter
                    // receives messages for the whole application.
                    if (IsChild(this, c.Handle))
                    {
                        bool ctrlKeyDown = (ModifierKeys & Keys.Control) == Keys.Control;
                       
                            if (c != null)
                            {
                                    string s = c.GetType().ToString().ToLower();
                                // Controls whose type name contains "textbox" are skipped, so
                                // typing in text fields is never intercepted.
                                if (!s.Contains("textbox"))
                                    if (m.Msg == 0x0100)//WM_KEYDOWN
                                    {
                                        if (ctrlKeyDown)
                                        {
                                            if (m.WParam == (IntPtr)Keys.I)
                                            {
                                                if (alfrescoTree.TV.SelectedNode == null)
                                                {
                                                    openInIfrescoToolStripMenuItem.Enabled = false;
                                                    return false;
                                                }
                                                alfrescoTree.OpenInIfresco();
                                                return true;
                                            }
                                            if (m.WParam == (IntPtr)Keys.S)
                                            {
                                                if (alfrescoTree.TV.SelectedNode == null)
                                                {
                                                    openInAlfrescoToolStripMenuItem.Enabled = false;
                                                    return false;
                                                }
                                                alfrescoTree.OpenInShare();
                                                return true;
                                            }
                                        }
                                        // Insert creates a folder and F2 refreshes. These keys are
                                        // still passed on afterwards, and Ctrl with these keys
                                        // also reaches them.
                                        if (m.WParam == (IntPtr)Keys.Insert)
                                        {
                                            try
                                            {
                                                AddNewFolder();
                                            }
                                            catch { }
                                        }
                                        if (m.WParam == (IntPtr)Keys.F2)
                                        {
                                            try
                                            {
                                                RefreshFolder();
                                            }
                                            catch { }
                                        }
                                    }

                            }
                    }
                }
                }

            
            catch { }
            // Every path that does not return earlier lets the message through, including one
            // where an exception was swallowed.
            return false;
        }
       
    }

}
