// Stand-in for the document repository server: the REST services for upload, the class list and content download.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Alfresco;
using Newtonsoft.Json;

namespace RepositoryServer
{
    public partial class Server
    {
        [Rest("GET", @"^service/api/classes$")]
        string Classes(Call call, Match match)
        {
            // Each class gives only its name, its title (the local name as written) and isAspect;
            // Alfresco's classes service gives a display title, a description, the parent,
            // properties and associations.
            return JsonConvert.SerializeObject(Model.Select(c => new { name = Prefixed(c.name), title = c.title, isAspect = c.isAspect }));
        }

        [Rest("GET", @"^download/direct/workspace/\w+/([^/]+)/")]
        byte[] Download(Call call, Match match)
        {
            RepoNode node;
            if (!nodes.TryGetValue(match.Groups[1].Value, out node)) throw new KeyNotFoundException("Node does not exist: " + match.Groups[1].Value);
            call.ContentType = node.Mimetype ?? "application/octet-stream";
            return node.Content ?? new byte[0];
        }

        /// <summary>
        /// Multipart fields filename, contenttype, filedata and destination (a new file there, or its content
        /// replaced when overwrite is "true"), or updatenoderef (new content of that node, see OnNewVersion).
        /// </summary>
        [Rest("POST", @"^service/api/upload$")]
        string Upload(Call call, Match match)
        {
            byte[] file;
            Dictionary<string, string> form = ParseMultipart(call, out file);
            string value;
            Func<string, string> field = name => form.TryGetValue(name, out value) ? value : null;
            if (file == null) throw new ArgumentException("filedata missing");
            RepoNode node;
            if (field("updatenoderef") != null)
            {
                node = Resolve(new Alfresco.WebServices.Reference { uuid = UuidOf(field("updatenoderef")) });
                WriteContent(node, file, field("contenttype"));
                OnNewVersion(node, field("majorVersion") == "true", field("description"));
            }
            else
            {
                string destination = field("destination") ?? throw new ArgumentException("destination missing");
                RepoNode parent = Resolve(new Alfresco.WebServices.Reference { uuid = UuidOf(destination) });
                string name = field("filename");
                node = ChildNamed(parent, name);
                if (node != null && field("overwrite") != "true") throw new InvalidOperationException("File exists: " + name);
                if (node == null)
                    node = CreateNamed(parent, Constants.ASSOC_CONTAINS, Constants.TYPE_CONTENT, name);
                WriteContent(node, file, field("contenttype"));
            }
            return JsonConvert.SerializeObject(new
            {
                nodeRef = NodeRef(node), fileName = node.Name,
                status = new { code = 200, name = "OK", description = "File uploaded successfully" }
            });
        }

        /// <summary>Hook for additions (versions): an upload with updatenoderef stored new content.</summary>
        partial void OnNewVersion(RepoNode node, bool major, string description);

        /// <summary>The text fields and the bytes of the filedata part of a multipart/form-data body.</summary>
        static Dictionary<string, string> ParseMultipart(Call call, out byte[] file)
        {
            Encoding latin1 = Encoding.GetEncoding(28591);
            string boundary = Regex.Match(call.Request.ContentType ?? "", "boundary=\"?([^\";]+)").Groups[1].Value;
            if (boundary == "") throw new ArgumentException("multipart/form-data body expected");
            Dictionary<string, string> fields = new Dictionary<string, string>();
            file = null;
            foreach (string part in latin1.GetString(call.Body).Split(new[] { "--" + boundary }, StringSplitOptions.None).Skip(1))
            {
                int headerEnd = part.IndexOf("\r\n\r\n");
                if (part.StartsWith("--") || headerEnd < 0) continue;
                string headers = part.Substring(0, headerEnd), data = part.Substring(headerEnd + 4);
                if (data.EndsWith("\r\n")) data = data.Substring(0, data.Length - 2);
                string name = Regex.Match(headers, "name=\"([^\"]*)\"").Groups[1].Value;
                if (name == "filedata") file = latin1.GetBytes(data);
                else fields[name] = Encoding.UTF8.GetString(latin1.GetBytes(data)).TrimEnd('\r', '\n');
            }
            return fields;
        }
    }
}
