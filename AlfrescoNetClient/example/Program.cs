// Example for the client library: connect, create a space, upload a file, find it by path, read its metadata, list the space.
// Example.exe <endpoint, e.g. http://localhost:8080/alfresco> <user> <password> [file]
using System;
using System.IO;
using System.Web;

namespace AlfrescoNetClient.Example
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length < 3)
            {
                Console.Error.WriteLine("usage: Example.exe <endpoint> <user> <password> [file]");
                return 2;
            }
            // With no fourth argument, a note in the temp folder is uploaded instead. Writing it
            // on every run replaces the note from any earlier run.
            string file = args.Length > 3 ? args[3] : Path.Combine(Path.GetTempPath(), "example note.txt");
            if (args.Length < 4) File.WriteAllText(file, "Hello from the AlfrescoNetClient example.");
            using (AlfrescoNet net = new AlfrescoNet())
            {
                net.Connect(args[0], args[1], args[2]);
                // A timestamp down to the second gives each run its own space. Two runs started in
                // the same second would ask for the same name.
                string spaceName = "Example " + DateTime.Now.ToString("yyyy-MM-dd HH-mm-ss");
                SpaceNode space = net.GetSpaceRoot().AddSubSpace(spaceName, "Made by the example");
                Console.WriteLine("Space:    " + space.GetFolderPath());

                // The MIME type comes from the file's extension. For example, the default note's
                // ".txt" gives "text/plain".
                space.RESTUpload(file, MimeMapping.GetMimeMapping(file), "en-us");
                // The space sits directly under the space root, so the path is its name followed
                // by the file name. Finding the document this way relies on the upload keeping the
                // local file name.
                DocumentNode doc = net.DocumentFromPath(spaceName + "/" + Path.GetFileName(file));
                Console.WriteLine("Found:    " + doc + " (" + doc.reference.uuid + ")");
                foreach (MetaData meta in doc.GetMetadata())
                    Console.WriteLine("  " + meta.Name + " = " + meta.Value);

                Console.WriteLine("In " + space + ":");
                foreach (DocumentNode d in space.GetDocuments())
                    Console.WriteLine("  " + d);
            }
            // This is reached only when no call threw. An error from the client is not caught here
            // and ends the program.
            return 0;
        }
    }
}
