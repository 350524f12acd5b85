// Stand-in for the document repository server: versions. Adding cm:versionable starts a node's history at 1.0;
// each version is a frozen copy of the node (content and properties) in version2Store, under a version history
// node named after the original's uuid. AuthoringService checkout/checkin, getVersionHistory and revertVersion;
// a REST upload with updatenoderef stores a new version (see Rest.cs). Deleting a frozen node drops that version.
using System;
using System.Collections.Generic;
using System.Linq;
using Alfresco;
using Alfresco.WebServices;

namespace RepositoryServer
{
    public partial class Server
    {
        readonly string VersionLabel = Q("cm:versionLabel"), WorkingCopy = Q("cm:workingcopy"),
            FrozenFrom = Q("ver2:frozenNodeRef"), CopiedFrom = Q("cm:original");

        partial void OnAspectAdded(RepoNode node, string aspect)
        {
            if (aspect == Constants.ASPECT_VERSIONABLE && node.Store == "SpacesStore") Freeze(node, "1.0", true, null);
        }

        partial void OnNewVersion(RepoNode node, bool major, string description)
        {
            if (!node.Aspects.Contains(Constants.ASPECT_VERSIONABLE)) AddAspect(node, Constants.ASPECT_VERSIONABLE, null);
            else NextVersion(node, major, description);
        }

        /// <summary>The version history node of an original in version2Store (made when asked).</summary>
        RepoNode History(RepoNode node, bool create)
        {
            RepoNode root = storeRoots["version2Store"], history = root.Children.FirstOrDefault(c => c.AssocName == Q("ver2:" + node.Uuid));
            if (history == null && create)
                history = CreateNode(root, Q("ver2:versionHistory"), Q("ver2:" + node.Uuid), Q("ver2:versionHistory"), null);
            return history;
        }

        /// <summary>The versions of a node, newest first.</summary>
        List<RepoNode> Versions(RepoNode node)
        {
            RepoNode history = History(node, false);
            return history == null ? new List<RepoNode>() : Enumerable.Reverse(history.Children).ToList();
        }

        void NextVersion(RepoNode node, bool major, string description)
        {
            string[] label = (node.Get(VersionLabel) ?? "0.0").Split('.');
            int high = int.Parse(label[0]), low = int.Parse(label[1]);
            Freeze(node, major ? (high + 1) + ".0" : high + "." + (low + 1), major, description);
        }

        /// <summary>Labels the node and keeps a frozen copy of its content and properties as that version.</summary>
        void Freeze(RepoNode node, string label, bool major, string description)
        {
            node.Set(VersionLabel, label);
            RepoNode history = History(node, true);
            RepoNode frozen = new RepoNode
            {
                Parent = history, Store = history.Store, Type = node.Type, AssocType = Q("ver2:version"),
                AssocName = Q("ver2:version-" + label), Content = node.Content, Mimetype = node.Mimetype,
            };
            foreach (NamedValue p in node.Properties) frozen.Set(p);
            frozen.Aspects.AddRange(node.Aspects);
            frozen.Set(Q("sys:node-uuid"), frozen.Uuid);
            frozen.Set(FrozenFrom, NodeRef(node));
            frozen.Set(Q("ver2:versionLabel"), label);
            frozen.Set(Q("ver2:versionType"), major ? "MAJOR" : "MINOR");
            frozen.Set(Q("ver2:versionDescription"), description);
            frozen.Set(Q("ver2:frozenCreated"), DateTime.Now.ToString("o"));
            frozen.Set(Q("ver2:frozenCreator"), currentUser ?? "System");
            history.Children.Add(frozen);
            nodes[frozen.Uuid] = frozen;
        }

        /// <summary>Copies content and properties (but identity, name, version label and version data) from one node to another.</summary>
        void CopyState(RepoNode from, RepoNode to)
        {
            string[] keep = { Q("sys:node-uuid"), Constants.PROP_NAME, VersionLabel, CopiedFrom, Q("cm:workingCopyOwner"), Q("cm:created"), Q("cm:creator") };
            foreach (NamedValue p in from.Properties.Where(p => !keep.Contains(p.name) && !p.name.StartsWith("{" + Namespaces["ver2"])))
                to.Set(p);
            to.Content = from.Content;
            to.Mimetype = from.Mimetype;
        }

        [WebMethod("AuthoringService")]
        CheckoutResult checkout(Predicate items, ParentReference destination)
        {
            List<RepoNode> originals = Select(items), copies = new List<RepoNode>();
            foreach (RepoNode original in originals)
            {
                if (original.Aspects.Contains(WorkingCopy) || nodes.Values.Any(n => n.Get(CopiedFrom) == NodeRef(original) && n.Store == "SpacesStore"))
                    throw new InvalidOperationException("Node is already checked out: " + original.Name);
                string name = System.IO.Path.GetFileNameWithoutExtension(original.Name) + " (Working Copy)" + System.IO.Path.GetExtension(original.Name);
                RepoNode copy = CreateNamed(destination == null ? original.Parent : Resolve(destination), original.AssocType, original.Type, name);
                CopyState(original, copy);
                copy.Aspects.AddRange(original.Aspects.Except(copy.Aspects));
                copy.Set(CopiedFrom, NodeRef(original));
                AddAspect(copy, WorkingCopy, new[] { new NamedValue { name = Q("cm:workingCopyOwner"), value = currentUser } });
                copies.Add(copy);
            }
            return new CheckoutResult { originals = originals.Select(Ref).ToArray(), workingCopies = copies.Select(Ref).ToArray() };
        }

        /// <summary>Folds each working copy back into its original as the next version; the comments "description" and "versionType" (MAJOR) count.</summary>
        [WebMethod("AuthoringService")]
        CheckinResult checkin(Predicate items, NamedValue[] comments, bool keepCheckedOut)
        {
            Func<string, string> comment = name => (comments ?? new NamedValue[0]).Where(c => c.name == name).Select(c => c.value).FirstOrDefault();
            List<RepoNode> originals = new List<RepoNode>(), copies = Select(items);
            foreach (RepoNode copy in copies)
            {
                if (!copy.Aspects.Contains(WorkingCopy)) throw new InvalidOperationException("Node is not a working copy: " + copy.Name);
                RepoNode original = Resolve(new Reference { uuid = UuidOf(copy.Get(CopiedFrom)) });
                if (!original.Aspects.Contains(Constants.ASPECT_VERSIONABLE)) AddAspect(original, Constants.ASPECT_VERSIONABLE, null);
                CopyState(copy, original);
                original.Aspects.AddRange(copy.Aspects.Except(original.Aspects).Where(a => a != WorkingCopy));
                SetProperties(original, null);
                NextVersion(original, comment("versionType") == "MAJOR", comment("description"));
                if (!keepCheckedOut) Delete(copy);
                originals.Add(original);
            }
            return new CheckinResult { checkedIn = originals.Select(Ref).ToArray(), workingCopies = keepCheckedOut ? copies.Select(Ref).ToArray() : new Reference[0] };
        }

        [WebMethod("AuthoringService")]
        VersionHistory getVersionHistory(Reference node)
        {
            RepoNode original = Resolve(node);
            if (!original.Aspects.Contains(Constants.ASPECT_VERSIONABLE)) throw new InvalidOperationException("Node is not versionable: " + original.Name);
            return new VersionHistory
            {
                versions = Versions(original).Select(v => new Alfresco.WebServices.Version
                {
                    id = Ref(v), label = v.Get(Q("ver2:versionLabel")), major = v.Get(Q("ver2:versionType")) == "MAJOR",
                    created = DateTime.Parse(v.Get(Q("ver2:frozenCreated")), null, System.Globalization.DateTimeStyles.RoundtripKind),
                    creator = v.Get(Q("ver2:frozenCreator")),
                    commentaries = new[]
                    {
                        new NamedValue { name = "description", value = v.Get(Q("ver2:versionDescription")) },
                        new NamedValue { name = "node-uuid", value = v.Uuid },
                    }
                }).ToArray()
            };
        }

        [WebMethod("AuthoringService")]
        void revertVersion(Reference node, string versionLabel)
        {
            RepoNode original = Resolve(node);
            RepoNode version = Versions(original).FirstOrDefault(v => v.Get(Q("ver2:versionLabel")) == versionLabel);
            if (version == null) throw new KeyNotFoundException("No version " + versionLabel + " of " + original.Name);
            CopyState(version, original);
            SetProperties(original, null);
        }
    }
}
