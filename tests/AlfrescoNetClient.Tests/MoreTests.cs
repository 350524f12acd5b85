/*
 * Tests the client's versioning, categories, tags, folder-path suggestions and bulk import against
 * the RepositoryServer, each test in its own Repo fixture. The version and import checks read
 * document text back through Read, which downloads into a fresh folder each time. Several
 * assertions read a node again by uuid or path before checking it, because a node object changed
 * on the server by other means can still report its earlier state, as the Categories test shows
 * with HasCategory.
 */
using System;
using System.IO;
using System.Linq;
using Alfresco;
using Alfresco.WebServices;
using Xunit;

namespace AlfrescoNetClient.Tests
{
    /// <summary>Versions, categories, tags, folder suggestions and bulk import against the repository stand-in.</summary>
    public class MoreTests
    {
        /// <summary>
        /// Each call downloads into its own new GUID-named folder, made first because DownloadDoc
        /// needs an existing folder, so several downloads of the same document name never meet; the
        /// file is read under the document's name, which ToString gives.
        /// </summary>
        static string Read(Repo r, DocumentNode doc)
        {
            string dir = r.Dir + Guid.NewGuid().ToString("N") + "/";
            Directory.CreateDirectory(dir);
            r.Net.DownloadDoc(doc, dir);
            return File.ReadAllText(dir + doc);
        }

        [Fact]
        public void Versions()
        {
            using (Repo r = new Repo())
            {
                DocumentNode doc = r.Space("V").RESTUpload(r.File("v.txt", "one"), "text/plain", "en-us");
                // Before the versionable aspect is added, asking for the history fails with this
                // client message.
                Assert.Equal("Versionable not allowed, because node '{0}' is no document", Assert.Throws<AlfrescoNetClientException>(() => doc.GetVersionHistory()).Message);
                // Adding cm:versionable makes version 1.0, and the document is then fetched again
                // before versioning.
                doc.AddAspect(Constants.ASPECT_VERSIONABLE);
                doc = r.Net.DocumentFromUuid(doc.reference.uuid);
                // Labels follow major.minor: AddVersion adds the minor 1.1, NewVersion with "true"
                // bumps to 2.0 and with "false" to 2.1, which gives the newest-first list below.
                doc.AddVersion(r.File("two.txt", "two"));
                doc.NewVersion(r.File("v.txt", "three"), "third", "true", "en-us", "text/plain");
                doc.NewVersion(r.File("v.txt", "four"), "fourth", "false", "en-us", "text/plain");

                VersionHistoryDetails[] history = doc.GetVersionHistory();
                Assert.Equal(new[] { "2.1", "2.0", "1.1", "1.0" }, history.Select(v => v.Version));
                // The newest entry carries the description given to NewVersion, with the connected
                // user as author.
                Assert.Equal(new[] { "fourth", "admin" }, new[] { history[0].VersionNotes, history[0].Author });
                // GetNodeFromVersion returns the frozen copy, whose content is the text of that
                // version; an unknown label gives null.
                Assert.Equal("two", Read(r, doc.GetNodeFromVersion("1.1")));
                Assert.Null(doc.GetNodeFromVersion("9.9"));
                // Frozen versions are not listed among the space's documents.
                Assert.Single(r.Net.GetSpaceRoot().GetSubSpaces().Single(s => s.ToString() == "V").GetDocuments());

                // Reverting copies the content of 1.0 back onto the document, and an unknown label
                // throws.
                doc.RevertVersion("1.0");
                Assert.Equal("one", Read(r, doc));
                Assert.Throws<AlfrescoNetClientException>(() => doc.RevertVersion("7.0"));

                // Deleting a version node removes just that label from the history.
                doc.DeleteVersionNode(doc.GetNodeFromVersion("2.0"));
                Assert.Equal(new[] { "2.1", "1.1", "1.0" }, doc.GetVersionHistory().Select(v => v.Version));
                // Reverting does not change the current label, so after 2.1 the next minor version
                // is 2.2; an empty description is accepted.
                doc.NewVersion(r.File("v.txt", "five"), "", "false", "en-us", "text/plain");
                Assert.Equal("2.2", doc.GetVersionHistory()[0].Version);
                // A note with an ampersand and non-ASCII letters must come back unchanged.
                doc.NewVersion(r.File("v.txt", "six"), "Preis & Größe", "false", "en-us", "text/plain");
                Assert.Equal("Preis & Größe", doc.GetVersionHistory()[0].VersionNotes);
            }
        }

        [Fact]
        public void Categories()
        {
            using (Repo r = new Repo())
            {
                CategoryNode root = r.Net.GetCategoryRoot();
                // The second argument of AddSubCategory and AddSubCategoryREST is the description.
                CategoryNode regions = root.AddSubCategory("Regions", "Areas");
                CategoryNode europe = regions.AddSubCategoryREST("Old Europe", "EU");
                regions.AddSubCategory("Asia", "");
                // A sibling category of the same name is refused.
                Assert.Throws<AlfrescoNetClientException>(() => regions.AddSubCategory("Asia", ""));
                // Category paths are relative to the category root, and an empty path gives the
                // root itself.
                Assert.Equal("Regions/Old Europe", europe.GetStructurePath());
                Assert.Equal("EU", r.Net.CategoryFromUuid(europe.reference.uuid).GetDescription());
                Assert.Equal(europe.reference.uuid, r.Net.CategoryFromPath("Regions/Old Europe").reference.uuid);
                // An unknown path gives null here, while the REST listing at 619 throws for one.
                Assert.Null(r.Net.CategoryFromPath("Regions/None"));
                Assert.Equal(root.reference.uuid, r.Net.CategoryFromPath("").reference.uuid);
                Assert.Equal(new[] { "Asia", "Old Europe" }, regions.GetSubCategories().Select(c => c.ToString()).OrderBy(s => s));
                regions.SetDescription("Zones");
                Assert.Equal("Zones", r.Net.CategoryFromPath("Regions").GetDescription());

                ObjectCategory listed = r.Net.GetRESTCategories().Single();
                Assert.Equal(new[] { "Regions", "Zones", "workspace://SpacesStore/" + regions.reference.uuid }, new[] { listed.name, listed.description, listed.nodeRef });
                Assert.Equal(new[] { "Asia", "Old Europe" }, r.Net.GetRESTCategories("Regions/").Select(c => c.name));
                Assert.Throws<AlfrescoNetClientException>(() => r.Net.GetRESTCategories("Nowhere"));

                SpaceNode space = r.Space("Trips");
                DocumentNode doc = space.RESTUpload(r.File("t.txt", "t"), "text/plain", "en-us");
                // Both categories are set in one call and read back in the order given.
                doc.SetCategories(new[] { regions, europe });
                doc = r.Net.DocumentFromUuid(doc.reference.uuid);
                Assert.True(doc.HasCategory(europe));
                Assert.Equal(new[] { "Regions", "Old Europe" }, doc.GetCategories().Select(c => c.ToString()));
                // Categories set straight through the classification service show on a freshly
                // read space but not on the older space object.
                WebServiceFactory.getClassificationService().setCategories(new Predicate { Items = new object[] { space.reference } },
                    new[] { new AppliedCategory { classification = Constants.ASPECT_CLASSIFIABLE, categories = new[] { europe.reference } } });
                Assert.True(r.Net.SpaceFromPath("Trips").HasCategory(europe));
                Assert.False(space.HasCategory(europe));
                // Members come back as DocumentNode or SpaceNode by kind, and ordering by type
                // name fixes the expected order.
                object[] members = europe.GetDocumentsSpaces();
                Assert.Equal(new[] { typeof(DocumentNode), typeof(SpaceNode) }, members.Select(m => m.GetType()).OrderBy(t => t.Name));

                // Removing one category leaves the other, and removing the same one again throws.
                doc.DeleteCategory(europe);
                doc = r.Net.DocumentFromUuid(doc.reference.uuid);
                Assert.Equal(new[] { "Regions" }, doc.GetCategories().Select(c => c.ToString()));
                Assert.Equal("Category with name '{0}' does not exist", Assert.Throws<AlfrescoNetClientException>(() => doc.DeleteCategory(europe)).Message);

                // Deleting a category removes its sub-categories with it.
                regions.DeleteCategory();
                Assert.Null(r.Net.CategoryFromUuid(europe.reference.uuid));
                Assert.Empty(root.GetSubCategories());
            }
        }

        [Fact]
        public void Tags()
        {
            using (Repo r = new Repo())
            {
                // CreateTag returns the tag's uuid, and creating an existing name returns the same
                // uuid instead of making a second tag.
                string urgent = r.Net.CreateTag("to do");
                Assert.Equal(urgent, r.Net.CreateTag("to do"));
                r.Net.CreateTag("draft");
                ObjectTag[] tags = r.Net.GetAllTags();
                // Tags are expected in name order, so "to do" is at index 1.
                Assert.Equal(new[] { "draft", "to do" }, tags.Select(t => t.name));
                Assert.Equal("workspace://SpacesStore/" + urgent, tags[1].nodeRef);
                Assert.Equal(urgent, r.Net.GetReferenceTagFromName("to do"));
                // An unknown tag name gives null.
                Assert.Null(r.Net.GetReferenceTagFromName("none"));

                SpaceNode space = r.Space("T");
                DocumentNode doc = space.RESTUpload(r.File("t.txt", "t"), "text/plain", "en-us");
                Assert.Empty(doc.GetTags());
                // SetTags replaces the tag set: setting only draft through another object for the
                // same node leaves just draft, and GetTags on the first object sees that change.
                doc.SetTags(tags);
                Assert.Equal(new[] { "draft", "to do" }, doc.GetTags());
                r.Net.DocumentFromUuid(doc.reference.uuid).SetTags(new[] { tags[0] });
                Assert.Equal(new[] { "draft" }, doc.GetTags());
            }
        }

        [Fact]
        public void FolderSuggestions()
        {
            using (Repo r = new Repo())
            {
                r.Space("Reports").AddSubSpace("Monthly reports", "").RESTUpload(r.File("report.txt", "r"), "text/plain", "en-us");
                // Only space paths are suggested, matched without regard to case, so report.txt
                // itself is not listed; the root appears as "Company Home" when it matches.
                Assert.Equal(new[] { "Reports", "Reports/Monthly reports" }, r.Net.GetSearchResult_PathFolders("report"));
                Assert.Equal(new[] { "Company Home", "Guest Home", "User Homes" }, r.Net.GetSearchResult_PathFolders("home"));
                Assert.Empty(r.Net.GetSearchResult_PathFolders("nothing"));
            }
        }

        [Fact]
        public void BulkImport()
        {
            using (Repo r = new Repo())
            {
                string source = r.Dir + "import";
                Directory.CreateDirectory(source + "/sub");
                File.WriteAllText(source + "/a.txt", "A");
                File.WriteAllText(source + "/sub/b.txt", "B");
                // The expected failure text, placeholder and line break included, both for a null
                // target and for a source folder that does not exist.
                const string failed = "Bulk import failed: {0}\r\n";
                Assert.Equal(failed, Assert.Throws<AlfrescoNetClientException>(() => r.Net.BulkImport(source, null)).Message);
                SpaceNode target = r.Space("Test").AddSubSpace("Test1", "");
                Assert.Equal(failed, Assert.Throws<AlfrescoNetClientException>(() => r.Net.BulkImport(r.Dir + "none", target)).Message);

                // The contents of the source folder land directly in the target: sub becomes a
                // space and a.txt a document, and no space is made for the source folder itself.
                Assert.True(r.Net.BulkImport(source, target));
                Assert.Equal(new[] { "sub" }, target.GetSubSpaces().Select(s => s.ToString()));
                Assert.Equal("A", Read(r, target.GetDocumentNode("a.txt")));
                Assert.Equal("B", Read(r, r.Net.DocumentFromPath("Test/Test1/sub/b.txt")));
                // Importing the same folder again does not duplicate documents.
                Assert.True(r.Net.BulkImport(source, target));
                Assert.Single(target.GetDocuments());
            }
        }
    }
}
