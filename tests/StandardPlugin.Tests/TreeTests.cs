/*
 * Tests AlfrescoTree on its own in the host panel against the test server: refresh after
 * deletions, jumping to a path that the cache lacks, falling back from a corrupt cache file, a
 * fetch that fails partway through, and loading when the server is already gone. The Tree helper
 * builds and loads a tree as the form does. IsExpanding is set before each load or expansion, and
 * Wait polls it while pumping the message loop until the tree clears it, failing after 20 s.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using AlfrescoNetClient;
using MSG2AlfrescoAddIn;
using Xunit;
using static StandardPlugin.Tests.Host;

namespace StandardPlugin.Tests
{
    /// <summary>The folder tree (AlfrescoTree) on its own, in the host's panel.</summary>
    public class TreeTests
    {
        [Fact]
        public void Refresh_drops_each_deleted_subfolder()
        {
            Ui(() =>
            {
                using (Host h = new Host())
                {
                    SpaceNode archive = h.Client().GetSpaceRoot().AddSubSpace("Archive", "Archive");
                    SpaceNode a = archive.AddSubSpace("A", "A");
                    SpaceNode b = archive.AddSubSpace("B", "B");
                    archive.AddSubSpace("C", "C");
                    AlfrescoTree tree = Tree(h);
                    TreeNode node = Child(tree.TV.Nodes[0], "Archive");
                    tree.TV.SelectedNode = node;
                    // IsExpanding is set before ExpandSelectedNode, as Tree does before loading,
                    // so that Wait waits for this expansion.
                    tree.IsExpanding = true;
                    tree.ExpandSelectedNode();
                    Wait(tree);
                    a.DeleteSpace();
                    b.DeleteSpace();
                    // The private refreshItem_Click handler is invoked directly with a null
                    // sender. After the refresh only C may remain, no message may appear, and the
                    // cache file must hold C but neither A nor B, even though this tree was built
                    // with CacheDataTree off.
                    typeof(AlfrescoTree).GetMethod("refreshItem_Click", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(tree, new object[] { null, EventArgs.Empty });
                    Assert.Empty(h.Messages);
                    Assert.Equal(new[] { "C" }, node.Nodes.Cast<TreeNode>().Select(n => n.Text));
                    string cache = File.ReadAllText((string)Field(tree, "cacheDocPath"));
                    Assert.Contains("name=\"C\"", cache);
                    Assert.DoesNotContain("name=\"A\"", cache);
                    Assert.DoesNotContain("name=\"B\"", cache);
                }
            });
        }

        [Fact]
        public void Jump_reaches_a_subfolder_the_cache_lacks()
        {
            Ui(() =>
            {
                using (Host h = new Host())
                {
                    SpaceNode archive = h.Client().GetSpaceRoot().AddSubSpace("Archive", "Archive");
                    archive.AddSubSpace("Old", "Old");
                    // The first tree has the cache on, and expanding Archive stores Archive/Old in
                    // it.
                    AlfrescoTree first = Tree(h, true);
                    first.TV.SelectedNode = Child(first.TV.Nodes[0], "Archive");
                    first.IsExpanding = true;
                    first.ExpandSelectedNode();   // the cache now holds Archive/Old
                    Wait(first);
                    // New is added after the cache was written, so the second tree's cache lacks
                    // it.
                    archive.AddSubSpace("New", "New");

                    AlfrescoTree tree = Tree(h, true);
                    // Old is present straight after loading, before any expansion, so it came from
                    // the cache.
                    Assert.Equal("Old", Child(Child(tree.TV.Nodes[0], "Archive"), "Old").Text);   // from the cache
                    // FindNodeByPath takes a backslash-separated path; it must reach New from the
                    // server and also select it.
                    Assert.Equal("New", tree.FindNodeByPath(@"Archive\New").Text);
                    Assert.Equal("New", tree.TV.SelectedNode.Text);
                }
            });
        }

        [Fact]
        public void Corrupt_cache_loads_the_tree_from_the_server()
        {
            Ui(() =>
            {
                using (Host h = new Host())
                {
                    h.Client().GetSpaceRoot().AddSubSpace("Archive", "Archive");
                    h.Client().GetSpaceRoot().AddSubSpace("Bills", "Bills");
                    // The first tree only supplies the cache path; truncated XML is written there,
                    // and the second tree must still show both spaces.
                    string cache = (string)Field(Tree(h, true), "cacheDocPath");
                    File.WriteAllText(cache, "<rootTree><uuid");
                    AlfrescoTree tree = Tree(h, true);
                    Assert.Subset(tree.TV.Nodes[0].Nodes.Cast<TreeNode>().Select(n => n.Text).ToHashSet(), new[] { "Archive", "Bills" }.ToHashSet());
                }
            });
        }

        [Fact]
        public void Failed_fetch_leaves_the_folder_to_be_expanded_again()
        {
            Ui(() =>
            {
                using (Host h = new Host())
                {
                    SpaceNode archive = h.Client().GetSpaceRoot().AddSubSpace("Archive", "Archive");
                    // Twenty subfolders give the expansion work to fetch after the folder itself
                    // is found.
                    for (int i = 0; i < 20; i++)
                        archive.AddSubSpace("F" + i, "F" + i);
                    AlfrescoTree tree = Tree(h);
                    TreeNode node = Child(tree.TV.Nodes[0], "Archive");
                    tree.TV.SelectedNode = node;
                    tree.IsExpanding = true;
                    tree.ExpandSelectedNode();   // the folder is found, then its subfolders are fetched apart
                    // The server is disposed right after ExpandSelectedNode returns and before
                    // Wait lets the expansion finish; the node must stay unloaded so that it can
                    // be expanded again.
                    h.Server.Dispose();
                    Wait(tree);
                    Assert.Equal(AlfrescoTree.NodeStatus.unloaded, ((AlfNode)node.Tag).Status);
                }
            });
        }

        [Fact]
        public void Tree_waits_no_longer_when_the_server_is_gone()
        {
            Ui(() =>
            {
                using (Host h = new Host())
                {
                    // The client is made while the server still runs; loading with it after
                    // disposal must end before Wait's deadline and leave exactly one message.
                    AlfrescoNet alf = h.Client();
                    h.Server.Dispose();
                    Tree(h, false, alf);
                    Assert.Single(h.Messages);
                }
            });
        }

        /// <summary>An AlfrescoTree in the host's panel, loaded as the tree form loads it.</summary>
        static AlfrescoTree Tree(Host h, bool cache = false, AlfrescoNet alf = null)
        {
            AlfrescoTree tree = new AlfrescoTree { Dock = DockStyle.Fill, PluginName = "TreeTests", CacheDataTree = cache };
            // Clearing the panel means each call replaces the previous tree, so a test holds only
            // one tree in the panel at a time.
            h.Panel.Controls.Clear();
            h.Panel.Controls.Add(tree);
            tree.IsExpanding = true;
            tree.SetAlfrescoTools(alf ?? h.Client());
            Wait(tree);
            return tree;
        }

        /// <summary>Waits, as the tree form does, while the tree loads; fails after 20 s.</summary>
        static void Wait(AlfrescoTree tree)
        {
            // The loop sleeps 100 ms between DoEvents calls until IsExpanding clears or 20 s pass;
            // the assert then fails if it is still set.
            DateTime end = DateTime.Now.AddSeconds(20);
            while (tree.IsExpanding && DateTime.Now < end)
            {
                Thread.Sleep(100);
                Application.DoEvents();
            }
            Assert.False(tree.IsExpanding, "the tree still waits");
        }

        static TreeNode Child(TreeNode node, string text)
        {
            // Single throws, failing the test, if no child or more than one child has that text.
            return node.Nodes.Cast<TreeNode>().Single(n => n.Text == text);
        }
    }
}
