// Stand-in for the document repository server: the bulk filesystem import services. Folder suggestions (spaces
// whose name holds the query, with their "/Company Home/..." paths) and the import of a local folder's files and
// folders into a target space given by such a path.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Web;
using Alfresco;
using Alfresco.WebServices;
using Newtonsoft.Json;

namespace RepositoryServer
{
    public partial class Server
    {
        /// <summary>The names from the store root down: "/Company Home/Reports".</summary>
        static string DisplayPath(RepoNode node)
        {
            string path = "";
            for (RepoNode n = node; n.Parent != null; n = n.Parent) path = "/" + n.Name + path;
            return path;
        }

        /// <summary>{"data": [{"path": .., "nodeRef": ..}]}: the folders in Company Home (itself too) whose name holds the query.</summary>
        [Rest("GET", @"^service/bulkfsimport/ajax/suggest/spaces\.json$")]
        string SuggestSpaces(Call call, Match match)
        {
            string query = call.Query("query") ?? "";
            RepoNode home = Resolve(new Reference { path = "/app:company_home" });
            var found = nodes.Values.Where(n => n.Type == Constants.TYPE_FOLDER && (n == home || Segments(n)[0] == "app:company_home")
                    && n.Name.IndexOf(query, StringComparison.OrdinalIgnoreCase) >= 0)
                .Select(n => new { path = DisplayPath(n), nodeRef = NodeRef(n) }).OrderBy(f => f.path, StringComparer.Ordinal);
            return JsonConvert.SerializeObject(new { data = found });
        }

        /// <summary>
        /// The body holds "sourceDirectory" (a local folder) and "targetPath" ("/Company Home/..."), as JSON pairs in
        /// one or more objects; imports the folder's files and subfolders there (a folder of the same name is merged,
        /// an existing file is left as it is).
        /// </summary>
        [Rest("POST", @"^service/bulkfsimport/initiate$")]
        string BulkImport(Call call, Match match)
        {
            Dictionary<string, string> fields = Regex.Matches(call.Text, @"""(\w+)""\s*:\s*""((?:[^""\\]|\\.)*)""").Cast<Match>()
                .ToDictionary(m => m.Groups[1].Value, m => Regex.Unescape(m.Groups[2].Value));
            string source, target;
            if (!fields.TryGetValue("sourceDirectory", out source) || !Directory.Exists(source))
                throw new DirectoryNotFoundException("Source directory does not exist: " + source);
            if (!fields.TryGetValue("targetPath", out target)) throw new ArgumentException("targetPath missing");
            RepoNode space = Descend(storeRoots["SpacesStore"], target, Constants.TYPE_FOLDER, "Target space does not exist: ");
            int count = Import(new DirectoryInfo(source), space);
            call.ContentType = "text/html; charset=utf-8";
            return "<html><body>Bulk import of " + HttpUtility.HtmlEncode(source) + " into " + HttpUtility.HtmlEncode(target)
                + " completed: " + count + " nodes imported.</body></html>";
        }

        int Import(DirectoryInfo folder, RepoNode space)
        {
            int count = 0;
            foreach (DirectoryInfo sub in folder.GetDirectories().OrderBy(d => d.Name, StringComparer.Ordinal))
            {
                RepoNode child = ChildNamed(space, sub.Name);
                if (child == null)
                {
                    child = CreateNamed(space, Constants.ASSOC_CONTAINS, Constants.TYPE_FOLDER, sub.Name);
                    count++;
                }
                if (child.Type != Constants.TYPE_FOLDER) throw new InvalidOperationException("A file holds the folder's name: " + sub.Name);
                count += Import(sub, child);
            }
            foreach (FileInfo file in folder.GetFiles().OrderBy(f => f.Name, StringComparer.Ordinal).Where(f => ChildNamed(space, f.Name) == null))
            {
                RepoNode node = CreateNamed(space, Constants.ASSOC_CONTAINS, Constants.TYPE_CONTENT, file.Name);
                WriteContent(node, File.ReadAllBytes(file.FullName), null);
                count++;
            }
            return count;
        }
    }
}
