/*
 * Gives each test a fresh repository server, a client logged in to it as admin and its own temp
 * folder. The constructor connects only after the server and the folder exist. Dispose releases
 * the client, then the server, then the folder, and ignores any error from the client. Test
 * parallelization is off for the whole assembly, so these fixtures run one at a time.
 */
using System;
using System.IO;
using AlfrescoNetClient;
using RepositoryServer;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace AlfrescoNetClient.Tests
{
    /// <summary>A repository stand-in on a free localhost port, a connected library and a scratch folder.</summary>
    public sealed class Repo : IDisposable
    {
        public readonly Server Server;
        public readonly string Endpoint;
        public readonly AlfrescoNet Net = new AlfrescoNet();
        public readonly string Dir = Path.Combine(Path.GetTempPath(), "alfnet-" + Guid.NewGuid().ToString("N")) + "/";

        public Repo(string usersFile = null)
        {
            string prefix = Server.FreePrefix();
            Server = new Server(prefix, usersFile);
            // The server prefix ends in a slash, and the client endpoint is the same address
            // without it.
            Endpoint = prefix.TrimEnd('/');
            Directory.CreateDirectory(Dir);
            Net.Connect(Endpoint, "admin", "admin");
        }

        public string File(string name, string text)
        {
            System.IO.File.WriteAllText(Dir + name, text);
            return Dir + name;
        }

        public SpaceNode Space(string name)
        {
            return Net.GetSpaceRoot().AddSubSpace(name, name + " title");
        }

        public void Dispose()
        {
            try { Net.Dispose(); } catch (Exception) { }
            Server.Dispose();
            Directory.Delete(Dir, true);
        }
    }
}
