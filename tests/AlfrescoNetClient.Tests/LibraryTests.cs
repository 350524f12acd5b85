/*
 * Drives the AlfrescoNet client end to end against the RepositoryServer, each xUnit test opening
 * its own Repo fixture in a using block so that it is disposed when the test ends. The tests cover
 * sessions, browsing and path lookup, creating and renaming spaces, three upload routes, search
 * and download, moving and copying documents, metadata and aspects, user listing and ISO 9075 name
 * encoding. Many assertions compare the client's error messages word for word, so rewording an
 * exception text in the client breaks them. Spaces are made through r.Space, which, as the
 * assertions show, titles each new space "<name> title".
 */
using System;
using System.IO;
using System.Linq;
using Alfresco;
using Alfresco.WebServices;
using Xunit;

namespace AlfrescoNetClient.Tests
{
    public class LibraryTests
    {
        /// <summary>
        /// Text the client is expected to raise when a call is made with no open session; it must
        /// match the client's message exactly.
        /// </summary>
        const string NoConnection = "WebService Authentication is not known. Please make cnnection first!";

        /// <summary>
        /// AuthenticationUtils.IsSessionValid is read through the type, so it is one flag shared by
        /// every AlfrescoNet instance; the last lines rely on that when a second client is used.
        /// </summary>
        [Fact]
        public void SessionConnectsRefusesWrongPasswordAndEnds()
        {
            using (Repo r = new Repo())
            {
                Assert.True(r.Net.IsValid);
                Assert.True(AuthenticationUtils.IsSessionValid);
                // A second client with a bad password must fail, and the server's own failure text
                // reaches the caller as the InnerException of the client's exception.
                Exception wrong = Assert.Throws<AlfrescoNetClientException>(() => new AlfrescoNet().Connect(r.Endpoint, "admin", "nope"));
                Assert.Contains("Authentication failed", wrong.InnerException.Message);

                // After a fresh Connect, Disconnect must clear both the shared flag and this
                // instance's IsValid, after which any call raises the NoConnection text.
                r.Net.Connect(r.Endpoint, "admin", "admin");
                r.Net.Disconnect();
                Assert.False(AuthenticationUtils.IsSessionValid);
                Assert.False(r.Net.IsValid);
                Assert.Equal(NoConnection, Assert.Throws<AlfrescoNetClientException>(() => r.Net.GetSpaceRoot()).Message);
                // Connect logs in again after Disconnect, and Dispose after Disconnect ends nothing.
                Assert.True(r.Net.Connect(r.Endpoint, "admin", "admin"));
                Assert.NotNull(r.Net.GetSpaceRoot());
                r.Net.Disconnect();
                // Dispose after an explicit Disconnect is expected not to throw.
                r.Net.Dispose();

                // Connect on a new client sets the shared flag again, and its Dispose must clear
                // it, so Dispose ends a live session, unlike the call at 325, where none was open.
                AlfrescoNet other = new AlfrescoNet();
                other.Connect(r.Endpoint, "admin", "admin");
                other.Dispose();
                Assert.False(AuthenticationUtils.IsSessionValid);
            }
        }

        [Fact]
        public void BrowseSpaces()
        {
            using (Repo r = new Repo())
            {
                SpaceNode root = r.Net.GetSpaceRoot();
                Assert.Equal("Company Home", root.GetProperty(Constants.PROP_NAME));
                Assert.Equal("/app:company_home", root.reference.path);
                SpaceNode reports = r.Space("Reports");
                // The second argument of AddSubSpace is the title, as read back at 362.
                SpaceNode sub = reports.AddSubSpace("My Year 2020", "t");
                // Path segments are ISO 9075 encoded under the cm: prefix: each space becomes
                // _x0020_, while digits are left alone unless they start the name (in the last
                // test, "2020" alone becomes "_x0032_020").
                Assert.Equal("/app:company_home/cm:Reports/cm:My_x0020_Year_x0020_2020", sub.reference.path);
                // GetFolderPath is relative to Company Home with no leading slash, yet the root
                // itself answers with its own name.
                Assert.Equal("Reports/My Year 2020", sub.GetFolderPath());
                Assert.Equal("Company Home", root.GetFolderPath());
                // Upload takes a name without its extension and appends the file's extension, so
                // "a" becomes a.txt.
                reports.Upload(r.File("a.txt", "alpha"), "a");

                // The expected order is by name, with Reports sitting among the prebuilt spaces
                // although it was made last; Data Dictionary is left out of this list yet is found
                // by path at 354.
                Assert.Equal(new[] { "Guest Home", "Reports", "Sites", "User Homes" }, root.GetSubSpaces().Select(s => s.ToString()));
                Assert.Equal(new[] { "My Year 2020" }, reports.GetSubSpaces().Select(s => s.ToString()));
                Assert.Equal(new[] { "a.txt" }, reports.GetDocuments().Select(d => d.ToString()));
                Assert.Equal(sub.reference.uuid, r.Net.SpaceFromPath("Reports/My Year 2020").reference.uuid);
                Assert.Equal("Sites", r.Net.SpaceFromPath("Sites").GetFolderPath());
                Assert.Equal("Data Dictionary", r.Net.SpaceFromPath("Data Dictionary").GetFolderPath());
                // An empty path resolves to the root, while an unknown path or uuid gives null
                // rather than an exception, unlike DocumentFromUuid in a later test.
                Assert.Equal(root.reference.uuid, r.Net.SpaceFromPath("").reference.uuid);
                Assert.Null(r.Net.SpaceFromPath("Missing"));
                Assert.Equal("Reports", r.Net.SpaceFromUuid(reports.reference.uuid).ToString());
                Assert.Null(r.Net.SpaceFromUuid("no-such-uuid"));
                Assert.Equal("My Year 2020", r.Net.FromReference(sub.reference).ToString());
                Assert.Equal(reports.reference.uuid, sub.GetParent().reference.uuid);
                // The root is expected to report itself as its own parent.
                Assert.Equal(root.reference.uuid, root.GetParent().reference.uuid);
                Assert.Equal("t", sub.GetProperty("title"));
                // AddSubSpace gives the space the titled aspect, and aspects are compared in their
                // full {namespace}local form.
                Assert.Contains("{http://www.alfresco.org/model/content/1.0}titled", sub.GetAspects());
                Assert.True(sub.HasAspect("{http://www.alfresco.org/model/system/1.0}referenceable"));
                Assert.False(sub.HasAspect(Constants.ASPECT_VERSIONABLE));
            }
        }

        [Fact]
        public void SpacesAreAddedRenamedChangedAndDeleted()
        {
            using (Repo r = new Repo())
            {
                SpaceNode space = r.Space("Projects");
                Assert.Equal("Projects title", space.GetProperty("title"));
                // A second space of the same name under the root must fail with this exact
                // message.
                Assert.Equal("The foldername 'Projects' already exist", Assert.Throws<AlfrescoNetClientException>(() => r.Space("Projects")).Message);

                // Renaming keeps the node's uuid but changes both its name and its encoded path,
                // so the old path no longer resolves.
                space.RenameSpace("Plans");
                SpaceNode plans = r.Net.SpaceFromPath("Plans");
                Assert.Equal(space.reference.uuid, plans.reference.uuid);
                Assert.Equal("/app:company_home/cm:Plans", plans.reference.path);
                Assert.Null(r.Net.SpaceFromPath("Projects"));
                r.Space("Other");
                // A rename onto a sibling's name fails, and the message names the parent's encoded
                // path.
                Assert.Equal("The name 'Other' already exist in path '/app:company_home'", Assert.Throws<AlfrescoNetClientException>(() => plans.RenameSpace("Other")).Message);

                // A double value is stored and read back as its text "3.5".
                plans.SetMetadata(new[] { new MetaData("description", 3.5, Constants.NAMESPACE_CONTENT_MODEL) });
                plans.AddAspect(Constants.ASPECT_VERSIONABLE);
                // The space is fetched again by path so the checks read the server's state rather
                // than what the earlier object held.
                plans = r.Net.SpaceFromPath("Plans");
                Assert.Equal("3.5", plans.GetProperty("description"));
                Assert.True(plans.HasAspect(Constants.ASPECT_VERSIONABLE));
                // Adding an aspect the space already has is expected to pass silently, whereas
                // DocumentNode.AddAspect throws in that case (see MetadataAndAspects).
                plans.AddAspect(Constants.ASPECT_VERSIONABLE);

                plans.DeleteSpace();
                Assert.Null(r.Net.SpaceFromPath("Plans"));
                // Deleting the same space twice must throw on the second call.
                Assert.Throws<AlfrescoNetClientException>(() => plans.DeleteSpace());
            }
        }

        [Fact]
        public void UploadsThreeWays()
        {
            using (Repo r = new Repo())
            {
                SpaceNode space = r.Space("In");
                // Upload names the document from the given name plus the file's extension, while
                // the path's association name comes from the file name, so the two differ here.
                DocumentNode byService = space.Upload(r.File("scan.txt", "one"), "Scan 1");
                Assert.Equal("Scan 1.txt", byService.GetProperty(Constants.PROP_NAME));
                Assert.Equal("/app:company_home/cm:In/cm:scan.txt", byService.reference.path);
                DocumentNode atRoot = r.Net.GetSpaceRoot().Upload(r.File("top.txt", "top"), "top");
                Assert.Equal("/app:company_home/cm:top.txt", atRoot.reference.path);
                // A file another program holds open for reading is uploaded too.
                using (new FileStream(r.File("held.txt", "held"), FileMode.Open, FileAccess.Read, FileShare.Read))
                    Assert.Equal("held.txt", r.Net.GetSpaceRoot().Upload(r.Dir + "held.txt", "held").GetProperty(Constants.PROP_NAME));

                // RESTUpload keeps the file's own name, spaces included; its arguments after the
                // path are the mimetype and a locale.
                DocumentNode byRest = space.RESTUpload(r.File("rest file.txt", "two"), "text/plain", "en-us");
                Assert.Equal("rest file.txt", byRest.ToString());
                // Uploading a file of the same name again must land on the same node rather than
                // add a document; the count of two at 421 is byService plus byRest.
                DocumentNode again = space.RESTUpload(r.File("rest file.txt", "three"), "text/plain", "en-us", "doclib");
                Assert.Equal(byRest.reference.uuid, again.reference.uuid);

                Assert.Equal(byRest.reference.uuid, space.GetDocumentNode("rest file.txt").reference.uuid);
                // A name with no document in the space gives null.
                Assert.Null(space.GetDocumentNode("missing.txt"));
                Assert.Equal(2, space.GetDocuments().Length);
            }
        }

        [Fact]
        public void FindAndFetchDocuments()
        {
            using (Repo r = new Repo())
            {
                SpaceNode space = r.Space("Archive");
                DocumentNode doc = space.RESTUpload(r.File("invoice 7.txt", "total amount due"), "text/plain", "en-us");
                space.AddSubSpace("Deep", "").RESTUpload(r.File("memo.txt", "nothing"), "text/plain", "en-us");

                Assert.Equal(doc.reference.uuid, r.Net.DocumentFromPath("Archive/invoice 7.txt").reference.uuid);
                Assert.Null(r.Net.DocumentFromPath("Archive/none.txt"));
                Assert.Equal("invoice 7.txt", r.Net.DocumentFromUuid(doc.reference.uuid).ToString());

                // Searching from the root for a word found only in the content must find the
                // invoice; uuids are mapped to a label so that a mismatch shows as "?".
                Assert.Equal(new[] { "invoice 7.txt" }, r.Net.SearchNodes(r.Net.GetSpaceRoot(), "amount", "ALL").Select(n => n.reference.uuid == doc.reference.uuid ? "invoice 7.txt" : "?"));
                // The search reaches into sub-spaces, since memo.txt lies in Deep, and "txt"
                // matches both names.
                Assert.Single(r.Net.SearchNodes(space, "memo", "ALL"));
                Assert.Equal(2, r.Net.SearchNodes(space, "txt", "ALL").Length);
                // A search on the cm:name field finds the invoice from its own space but not from
                // Deep, below it, so results are limited to the given space and what lies under
                // it.
                Assert.Single(r.Net.SearchNodes(space, "invoice 7.txt", "cm:name"));
                Assert.Empty(r.Net.SearchNodes(r.Net.SpaceFromPath("Archive/Deep"), "invoice 7.txt", "cm:name"));
                // Empty search text is refused, and the server's message is carried as the
                // InnerException.
                Exception empty = Assert.Throws<AlfrescoNetClientException>(() => r.Net.SearchNodes(space, "", "ALL"));
                Assert.Equal("No search text", empty.InnerException.Message);

                // Downloading into a folder that does not exist fails; once the folder exists, the
                // file is written there under the document's name.
                Assert.Equal("The path '{0}' is not a folder", Assert.Throws<AlfrescoNetClientException>(() => r.Net.DownloadDoc(doc, r.Dir + "out/")).Message);
                Directory.CreateDirectory(r.Dir + "out");
                r.Net.DownloadDoc(doc, r.Dir + "out/");
                Assert.Equal("total amount due", File.ReadAllText(r.Dir + "out/invoice 7.txt"));
            }
        }

        [Fact]
        public void DocumentsAreOverwrittenMovedCopiedAndDeleted()
        {
            using (Repo r = new Repo())
            {
                SpaceNode a = r.Space("A"), b = r.Space("B");
                DocumentNode doc = a.RESTUpload(r.File("d.txt", "old"), "text/plain", "en-us");
                // Overwrite replaces the content but keeps the document's name, so the download is
                // d.txt holding "new".
                doc.Overwrite(r.File("new.txt", "new"));
                r.Net.DownloadDoc(doc, r.Dir);
                Assert.Equal("new", File.ReadAllText(r.Dir + "d.txt"));

                // The first copy into B is named Copy_of_d.txt, and a second copy into the same
                // space is expected to throw.
                doc.CopyTo(b);
                Assert.Throws<AlfrescoNetClientException>(() => doc.CopyTo(b));
                // Moving keeps the uuid, so the document is found again by uuid with B as its
                // parent.
                doc.MoveTo(b);
                Assert.Empty(a.GetDocuments());
                Assert.Equal(new[] { "Copy_of_d.txt", "d.txt" }, b.GetDocuments().Select(d => d.ToString()).OrderBy(s => s));
                DocumentNode moved = r.Net.DocumentFromUuid(doc.reference.uuid);
                Assert.Equal(b.reference.uuid, moved.GetParent().reference.uuid);

                moved.MoveTo(a);
                Assert.Equal("Copy_of_d.txt", a.GetDocuments().Single().ToString());
                // A document uploaded at the root has Company Home as its parent.
                Assert.Equal("Company Home", r.Net.GetSpaceRoot().Upload(r.File("r.txt", "r"), "r").GetParent().ToString());

                moved.DeleteDocument();
                Assert.Empty(a.GetDocuments());
                // DocumentFromUuid on a deleted node throws, with the server's "does not exist"
                // text inside, unlike SpaceFromUuid, which gives null.
                Assert.Contains("does not exist", Assert.Throws<AlfrescoNetClientException>(() => r.Net.DocumentFromUuid(doc.reference.uuid)).InnerException.Message);
            }
        }

        [Fact]
        public void MetadataAndAspects()
        {
            using (Repo r = new Repo())
            {
                DocumentNode doc = r.Space("M").RESTUpload(r.File("m.txt", "m"), "text/plain", "en-us");
                // Values of any type are sent as text, so the int 12 reads back as "12".
                doc.SetMetadata(new[] { new MetaData("title", "Budget", Constants.NAMESPACE_CONTENT_MODEL), new MetaData("author", 12, Constants.NAMESPACE_CONTENT_MODEL) });
                // Read again on the same node, whose cached properties lack the two added ones.
                MetaData[] meta = doc.GetMetadata();
                Assert.Equal("Budget", meta.Single(m => m.Name == "title").Value);
                Assert.Equal("12", meta.Single(m => m.Name == "author").Value);
                // Model holds the namespace wrapped in braces, and the content property is left
                // out of the list.
                Assert.Equal("{" + Constants.NAMESPACE_CONTENT_MODEL + "}", meta.Single(m => m.Name == "name").Model);
                Assert.DoesNotContain(meta, m => m.Name == "content");

                string dublin = Constants.createQNameString(Constants.NAMESPACE_CONTENT_MODEL, "dublincore");
                Assert.False(doc.HasAspect(dublin));
                doc.AddAspect(dublin);
                // An uploaded document already has cm:auditable, built here from PROP_NAME by
                // swapping its local name, so adding it again throws with this message.
                Assert.Equal("Aspect '{0}' already exist", Assert.Throws<AlfrescoNetClientException>(() => doc.AddAspect(Constants.PROP_NAME.Replace("name", "auditable"))).Message);
                // The test fetches the document again before checking the aspect, so it reads the
                // server's state.
                doc = r.Net.DocumentFromUuid(doc.reference.uuid);
                Assert.True(doc.HasAspect(dublin));
                doc.DeleteAspect(dublin);
                Assert.False(r.Net.DocumentFromUuid(doc.reference.uuid).HasAspect(dublin));
                // Removing an aspect the node lacks throws with this message.
                Assert.Equal("Document has not Aspect '{0}'", Assert.Throws<AlfrescoNetClientException>(() => doc.DeleteAspect(Constants.ASPECT_VERSIONABLE)).Message);

                // GetPropertiesAspect pairs each property QName of the aspect with its default,
                // here autoVersion with "true"; an unknown aspect gives an empty result.
                Assert.Contains(Constants.ASPECT_VERSIONABLE, r.Net.GetAllAspects());
                Assert.Contains(new System.Collections.Generic.KeyValuePair<string, string>(
                    Constants.createQNameString(Constants.NAMESPACE_CONTENT_MODEL, "autoVersion"), "true"), r.Net.GetPropertiesAspect(Constants.ASPECT_VERSIONABLE));
                Assert.Empty(r.Net.GetPropertiesAspect("{x}none"));
                // Content types come back in prefixed form such as cm:folder, whereas the aspects
                // above are full {namespace} QNames.
                Assert.Contains("cm:folder", r.Net.GetAllContentTypes());
            }
        }

        [Fact]
        public void ListsUsers()
        {
            // The fixture is built from a users file with one colon-separated line per user: name,
            // password, first name, last name and email, the fields the assertions below read
            // back.
            string file = Path.GetTempFileName();
            File.WriteAllText(file, "admin:admin:Ada:Admin:ada@example.org\nbob:pw:Bob:Builder:bob@example.org\n");
            using (Repo r = new Repo(file))
            {
                Person[] users = r.Net.GetAllUsers();
                // The expected order puts admin first, so bob is at index 1.
                Assert.Equal(new[] { "admin", "bob" }, users.Select(u => u.Name));
                Person bob = users[1];
                Assert.Equal(new[] { "Bob", "Builder", "bob@example.org" }, new[] { bob.FirstName, bob.LastName, bob.Email });
                Assert.NotEqual("", bob.Uuid);
            }
            // The temporary file is removed only after the fixture is disposed.
            File.Delete(file);
        }

        /// <summary>
        /// Each row is a round trip: a space becomes _x0020_, a leading digit is escaped by its
        /// code ("2" as _x0032_), a colon becomes _x003a_, and an underscore that already starts a
        /// _xHHHH_ sequence is escaped as _x005f_ so that decoding gives back the original.
        /// </summary>
        [Theory]
        [InlineData("Reports", "Reports")]
        [InlineData("My File", "My_x0020_File")]
        [InlineData("2020", "_x0032_020")]
        [InlineData("a:b", "a_x003a_b")]
        [InlineData("x_x0020_y", "x_x005f_x0020_y")]
        public void Iso9075EncodesAndDecodes(string name, string encoded)
        {
            Assert.Equal(encoded, ISO9075.encode(name));
            Assert.Equal(name, ISO9075.decode(encoded));
        }
    }
}
