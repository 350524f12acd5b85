/*
 * Covers choosing an upload destination in AlfrescoTreeForm, which is opened from the plugin
 * panel's btnDestination button: listing, search, jump, creating a folder, refresh, the folder
 * cache, and a second plugin restored from the saved settings. The checks on each form are
 * registered with Host.WhenOpen before the click that opens it, together with Loaded, which reads
 * the form's private isLoaded flag. Private fields and menu items are reached by reflection
 * through Field. At the end the test reads the stored password from the current user's registry.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Windows.Forms;
using AlfrescoNetClient;
using Microsoft.Win32;
using MSG2AlfrescoAddIn;
using Xunit;
using static StandardPlugin.Tests.Host;

namespace StandardPlugin.Tests
{
    public class TreeFormTests
    {
        [Fact]
        public void Destination_is_chosen_in_the_tree_form_and_offered_again()
        {
            Ui(() =>
            {
                using (Host h = new Host())
                {
                    AlfrescoNet client = h.Client();
                    // Archive/2024/Taken exists beforehand, so creating "Taken" under 2024 later
                    // collides with it.
                    client.GetSpaceRoot().AddSubSpace("Archive", "Archive").AddSubSpace("2024", "2024").AddSubSpace("Taken", "Taken");
                    // Old is deleted later on the server only, to show that the second tree is
                    // built from the cache.
                    SpaceNode old = client.GetSpaceRoot().AddSubSpace("Old", "Old");
                    h.Plugin.ShowUI(h.Panel);
                    string cache = null;
                    h.WhenOpen<AlfrescoTreeForm>(form =>
                    {
                        AlfrescoTree tree = form.AlfrescoTreeView;
                        // Assert.Subset only requires Archive and Old to be among the root's
                        // children, so other spaces on the server do not matter.
                        Assert.Subset(tree.TV.Nodes[0].Nodes.Cast<TreeNode>().Select(n => n.Text).ToHashSet(), new[] { "Archive", "Old" }.ToHashSet());
                        TxtAutoControl auto = (TxtAutoControl)Field(form, "txtAutoControl");
                        TextBox search = Find<TextBox>(auto, "txtSearch");
                        search.Text = "2024";
                        // The private UpdateListBox is invoked by reflection to fill the result
                        // list at once; "2024" must match only Archive/2024 and not
                        // Archive/2024/Taken.
                        typeof(TxtAutoControl).GetMethod("UpdateListBox", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(auto, null);
                        Assert.Equal(new[] { "Archive/2024" }, Find<ListBox>(auto, "listBoxResults").Items.Cast<string>());
                        search.Text = "Archive/2024";
                        // Jump takes the full path typed in the search box and selects the
                        // matching node.
                        Menu(form, "jumpToToolStripMenuItem");
                        Assert.Equal("2024", tree.TV.SelectedNode.Text);

                        h.WhenOpen<AddFolder>(add =>
                        {
                            // "a/b" and "Taken" each leave a message and are not created, so after
                            // this there are two messages and the second names Taken; "Scans" is
                            // created and selected.
                            foreach (string name in new[] { "a/b", "Taken", "Scans" })   // invalid, taken, new
                            {
                                Find<TextBox>(add).Text = name;
                                Find<Button>(add, "btnOK").PerformClick();
                            }
                        });
                        Find<Button>(form, "btnCreateFolder").PerformClick();
                        Assert.Equal("Scans", tree.TV.SelectedNode.Text);
                        Assert.Equal(2, h.Messages.Count);
                        Assert.Contains("Taken", h.Messages[1]);

                        // The subspace is added on the server after the tree has loaded, so only
                        // the refresh can bring it under the selected node.
                        client.SpaceFromPath("Archive/2024/Scans").AddSubSpace("Late", "Late");
                        Menu(form, "refreshToolStripMenuItem");
                        Assert.Equal("Late", tree.TV.SelectedNode.Nodes[0].Text);
                        // Neither open item may add a message, so the count stays at two.
                        Menu(form, "openInIfrescoToolStripMenuItem");   // the browser can't be had here: the space is found, no error
                        Menu(form, "openInAlfrescoToolStripMenuItem");
                        Assert.Equal(2, h.Messages.Count);
                        // Checking chkUseCache before OK is what leads to the cache file that is
                        // asserted to exist after the form closes.
                        Find<CheckBox>(form, "chkUseCache").Checked = true;
                        cache = (string)Field(tree, "cacheDocPath");
                        // This position is checked again when the form reopens.
                        form.Location = new Point(30, 10);
                        Find<Button>(form, "btnOK").PerformClick();
                    }, Loaded);
                    Find<Button>(h.Panel, "btnDestination").PerformClick();
                    h.Raise();
                    // GetDestination reports the chosen space as a slash-separated path.
                    Assert.Equal("Archive/2024/Scans", h.Plugin.GetDestination(null));
                    Assert.True(File.Exists(cache));

                    // The next start offers the path again, and the tree comes from the cache.
                    old.DeleteSpace();
                    h.Plugin.HideUI();
                    StandardPlugin next = new StandardPlugin();
                    // The settings saved by the first plugin are loaded first, then Connect, then
                    // ShowUI.
                    next.LoadSettingsFromXml(h.Settings);
                    next.Connect();
                    next.ShowUI(h.Panel);
                    Assert.Equal("Archive/2024/Scans", next.GetDestination(null));
                    h.WhenOpen<AlfrescoTreeForm>(form =>
                    {
                        // The form reopens where it was closed.
                        Assert.Equal(new Point(30, 10), form.Location);
                        // Old was deleted on the server, so finding it here shows the tree came
                        // from the cache.
                        Assert.Contains("Old", form.AlfrescoTreeView.TV.Nodes[0].Nodes.Cast<TreeNode>().Select(n => n.Text));
                        Assert.Equal("Archive/2024/Scans", Find<TextBox>(form, "txtSearch").Text);
                        Find<Button>(form, "btnCancel").PerformClick();
                    }, Loaded);
                    Find<Button>(h.Panel, "btnDestination").PerformClick();
                    h.Raise();

                    // The closed form kept the password protected for this user only.
                    RegistryKey software = Registry.CurrentUser.OpenSubKey("SOFTWARE");
                    // Searches every HKCU\SOFTWARE\<x>\<y>\Standard\Upload key and takes the first
                    // that exists, since the test does not fix the two key names above Standard.
                    RegistryKey upload = software.GetSubKeyNames().SelectMany(m => software.OpenSubKey(m).GetSubKeyNames().Select(p => software.OpenSubKey(m + @"\" + p + @"\Standard\Upload"))).First(k => k != null);
                    // AlfPass holds DPAPI-protected bytes at CurrentUser scope with no extra
                    // entropy, so only this Windows user can unprotect it.
                    Assert.Equal("admin", Encoding.UTF8.GetString(ProtectedData.Unprotect((byte[])upload.GetValue("AlfPass"), null, DataProtectionScope.CurrentUser)));
                }
            });
        }

        /// <summary>
        /// The predicate passed to WhenOpen, reading the form's private isLoaded flag.
        /// </summary>
        static bool Loaded(AlfrescoTreeForm form)
        {
            return (bool)Field(form, "isLoaded");
        }

        /// <summary>
        /// Menu items are private fields of the form; each is fetched by reflection and clicked.
        /// </summary>
        static void Menu(Form form, string item)
        {
            ((ToolStripMenuItem)Field(form, item)).PerformClick();
        }
    }
}
