// Stand-in for the document repository server: tags. A tag is a cm:category node under cm:taggable; a node's
// cm:taggable property holds the node refs of its tags. REST: list and create tags, a node's tag names.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Alfresco;
using Alfresco.WebServices;
using Newtonsoft.Json;

namespace RepositoryServer
{
    public partial class Server
    {
        RepoNode TagRoot { get { return Resolve(new Reference { path = "/cm:categoryRoot/cm:taggable" }); } }

        /// <summary>All tags: [{"name": .., "nodeRef": ..}], sorted by name.</summary>
        [Rest("GET", @"^service/api/tags/workspace/SpacesStore$")]
        string Tags(Call call, Match match)
        {
            return JsonConvert.SerializeObject(TagRoot.Children.OrderBy(t => t.Name, StringComparer.OrdinalIgnoreCase).Select(t => new { name = t.Name, nodeRef = NodeRef(t) }));
        }

        /// <summary>Creates the tag (or finds the one of that name, case aside); replies with its name and nodeRef.</summary>
        [Rest("POST", @"^service/api/tags/workspace/SpacesStore$")]
        string CreateTag(Call call, Match match)
        {
            string name = PostedName(call);
            RepoNode root = TagRoot;
            RepoNode tag = ChildNamed(root, name) ?? CreateNamed(root, Constants.SUBCATEGORIES, Q("cm:category"), name);
            return JsonConvert.SerializeObject(new { name = tag.Name, nodeRef = NodeRef(tag) });
        }

        /// <summary>The names of the node's tags as a JSON list.</summary>
        [Rest("GET", @"^service/api/node/workspace/SpacesStore/([^/]+)/tags$")]
        string NodeTags(Call call, Match match)
        {
            NamedValue tags = Resolve(new Reference { uuid = match.Groups[1].Value }).Prop(Q("cm:taggable"));
            IEnumerable<string> refs = tags == null ? new string[0] : tags.values ?? new[] { tags.value };
            return JsonConvert.SerializeObject(refs.Select(Find).Where(t => t != null).Select(t => t.Name));
        }
    }
}
