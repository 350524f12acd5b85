/*
 * Exercises each host-facing job of the standard plug-in inside a Host, on the shared UI thread.
 * The jobs are connecting with stored settings, the title panel and rule-based titles, tags and
 * metadata, PDF stamping, uploading, settings round-trips and the name a cloned DLL reports. Tests
 * work through the panel's named controls found with Find, check repository state through a
 * separate client from Host.Client, and read stamped PDFs with PdfPig. The host closes message
 * boxes and collects their texts in Messages, so a failed connection shows up as one entry there.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml;
using AlfrescoNetClient;
using PluginInterface;
using UglyToad.PdfPig;
using Xunit;
using static StandardPlugin.Tests.Host;

namespace StandardPlugin.Tests
{
    /// <summary>One test per job of the plug-in, called as the host calls it.</summary>
    public class JobTests
    {
        /// <summary>
        /// Namespace URI of the content model; properties in it are read back under names written
        /// as {uri}name.
        /// </summary>
        const string Cm = "http://www.alfresco.org/model/content/1.0";

        [Fact]
        public void Connects_with_the_stored_settings_and_not_with_a_wrong_password()
        {
            Ui(() =>
            {
                using (Host h = new Host())
                {
                    Assert.True(h.Plugin.IsConnected);
                    Assert.Empty(h.Messages);
                }
                using (Host h = new Host("wrong"))
                {
                    Assert.False(h.Plugin.IsConnected);
                    // A wrong password yields exactly one message box, which the host's timer
                    // closed.
                    Assert.Single(h.Messages);
                    // Unconnected, the panel's destination button opens nothing.
                    h.Plugin.ShowUI(h.Panel);
                    // The click handler runs before the next line, so checking OpenForms right
                    // after it shows whether a tree window was opened.
                    Find<Button>(h.Panel, "btnDestination").PerformClick();
                    Assert.Empty(Application.OpenForms.OfType<AlfrescoTreeForm>());
                }
            });
        }

        [Fact]
        public void Panel_shows_builds_the_title_from_a_rule_and_clears()
        {
            Ui(() =>
            {
                using (Host h = new Host())
                {
                    int changes = 0;
                    ((SplitRenPluginInterface)h.Plugin).StringChanged += (s, e) => changes++;
                    h.Plugin.ShowUI(h.Panel);
                    Assert.True(h.Plugin.IsUIVisible());
                    h.Plugin.DocumentPath = "/tmp/scan0001.pdf";
                    h.Plugin.Shown();
                    ComboBox rules = Find<ComboBox>(h.Panel, "comboBoxRules");
                    // Shown puts the focus on the rule box.
                    Assert.True(rules.Focused);
                    rules.SelectedItem = rules.Items.Cast<Rules>().First(r => r.Name == "Document");
                    TextBox subject = Find<Panel>(h.Panel, "panelTitle").Controls.OfType<TextBox>().First(t => (string)t.Tag == "Subject");
                    // Subject is focused before SetCustomData, whose value then appears as the
                    // first part of the title.
                    subject.Focus();
                    h.Plugin.SetCustomData("value", "Offer");
                    // The Document rule yields the subject, a space and today's date as yyyyMMdd,
                    // which is eight digits of year, month and day.
                    Assert.Equal("Offer " + DateTime.Now.ToString("yyyyMMdd"), h.Plugin.GetDocumentTitle(null));
                    Assert.True(changes > 0);

                    // ClearFields empties the title, so the built title becomes empty.
                    h.Plugin.ClearFields();
                    Assert.Equal("", h.Plugin.GetDocumentTitle(null));
                    h.Plugin.HideUI();
                    Assert.False(h.Plugin.IsUIVisible());

                    // A host may hand over the document before any other call.
                    new StandardPlugin().DocumentPath = "/tmp/scan0002.pdf";
                }
            });
        }

        [Fact]
        public void Tags_and_metadata()
        {
            Ui(() =>
            {
                using (Host h = new Host())
                {
                    h.Plugin.ShowUI(h.Panel);
                    string known = h.Client().CreateTag("alpha");
                    // Called after creating the tag, so the plug-in's tag list includes alpha.
                    h.Plugin.ClearFields();   // reloads the server's tags
                    Find<TextBox>(h.Panel, "txtTags").Text = "alpha; beta";
                    // Tags are split on semicolons and trimmed. A tag known to the server carries
                    // a node reference ending in the created id, while a new one has a null
                    // nodeRef.
                    ObjectTag[] tags = h.Plugin.GetTags();
                    Assert.Equal(new[] { "alpha", "beta" }, tags.Select(t => t.name));
                    Assert.EndsWith(known, tags[0].nodeRef);
                    Assert.Null(tags[1].nodeRef);

                    // An unset property reads as an empty string, not null.
                    Assert.Equal("", h.Plugin.GetMetadataValue("cm:description"));
                    h.Plugin.SetMetadataValue("cm:description", "scanned");
                    Assert.Equal("scanned", h.Plugin.GetMetadataValue("cm:description"));
                    MetaData m = h.Plugin.GetMetadata(null).Single();
                    // The cm prefix is resolved: Name drops it and Model holds the content model
                    // URI.
                    Assert.Equal(new[] { "description", Cm }, new[] { m.Name, m.Model });
                }
            });
        }

        [Fact]
        public void Stamps_a_pdf_with_and_without_an_upload_context()
        {
            Ui(() =>
            {
                using (Host h = new Host())
                {
                    h.Plugin.ShowUI(h.Panel);
                    string pdf = Pdf("stamp.pdf");
                    h.Plugin.DocumentPath = pdf;
                    Find<TextBox>(h.Panel, "textBoxTitle").Text = "My title";
                    Find<TextBox>(h.Panel, "txtTags").Text = "a;b";
                    // The placeholders stand for the file name without extension, the title, the
                    // Windows user, the tags, the date and the time.
                    h.Plugin.PrepareDocument(pdf, "%Name%/%Title%/%User%/%Tags%/%Date%/%Time%");
                    // Hours and minutes without zero padding, so 09:05 reads 9:5.
                    string time = DateTime.Now.TimeOfDay.Hours + ":" + DateTime.Now.TimeOfDay.Minutes;
                    string expected = "stamp/My title/" + Environment.UserName + "/ a | b /" + DateTime.Now.ToShortDateString() + "/" + time;
                    // Stamped removes spaces from the extracted letters, so the expected text
                    // drops them too; only bold 20-point Helvetica letters count.
                    Assert.StartsWith(expected.Replace(" ", ""), Stamped(pdf, "Helvetica-Bold", 20));

                    XmlElement context = new XmlDocument().CreateElement("upload-context");
                    // GetUploadContext writes a stamp child into the element, and the test then
                    // edits its text and font before handing the element back.
                    h.Plugin.GetUploadContext(context);
                    context["stamp"].SetAttribute("text", "%Title%");
                    context["stamp"].SetAttribute("font", "Courier");
                    h.Plugin.UploadContext = context;
                    // With a stamp in the upload context, its text and font are used instead of
                    // the second argument.
                    h.Plugin.StampDocument(pdf, "ignored");
                    Assert.Equal("Mytitle", Stamped(pdf, "Courier", 20));

                    Stamp kept = new Stamp();
                    // Stamp.Load reads the stored stamp settings, which shows that the context's
                    // font and text were kept.
                    kept.Load();
                    Assert.Equal(new object[] { Stamp.StandardFont.Courier, "%Title%" }, new object[] { kept.Font, kept.Additional });

                    // A context without a stamp leaves the layout set by SetStampParams, and the text blank.
                    h.Plugin.UploadContext = new XmlDocument().CreateElement("upload-context");
                    h.Plugin.SetStampParams(Stamp.Origin.near, Stamp.Origin.far, new System.Drawing.PointF(5, 5), 9, System.Drawing.Color.Blue, Stamp.StandardFont.TimesRoman);
                    h.Plugin.StampDocument(pdf, "ignored");
                    kept.Load();
                    // Font and size come from SetStampParams even though the context has no stamp.
                    Assert.Equal(new object[] { Stamp.StandardFont.TimesRoman, 9 }, new object[] { kept.Font, kept.TextSize });
                }
            });
        }

        /// <summary>The text the stamp added in the given font and size.</summary>
        static string Stamped(string pdf, string font, int size)
        {
            using (PdfDocument doc = PdfDocument.Open(pdf))
            {
                // Only letters in the given font and within 0.1 points of the size count. They are
                // joined in page order with spaces removed.
                return string.Concat(doc.GetPage(1).Letters.Where(l => l.FontName == font && Math.Abs(l.PointSize - size) < 0.1).Select(l => l.Value)).Replace(" ", "");
            }
        }

        [Fact]
        public void Uploads_from_the_panel_and_from_an_upload_context()
        {
            Ui(() =>
            {
                using (Host h = new Host())
                {
                    AlfrescoNet client = h.Client();
                    client.GetSpaceRoot().AddSubSpace("Inbox", "Inbox");
                    h.Plugin.ShowUI(h.Panel);
                    h.Plugin.DocumentPath = Pdf("first.pdf");
                    Find<TextBox>(h.Panel, "txtDestination").Text = "Inbox";
                    Find<TextBox>(h.Panel, "textBoxTitle").Text = "First";
                    Find<TextBox>(h.Panel, "txtTags").Text = "alpha;beta";
                    h.Plugin.SetMetadataValue("cm:description", "one");
                    // The upload path is the destination folder followed by the file name.
                    Assert.Equal("Inbox/first.pdf", h.Plugin.GetUploadPath(h.Plugin.DocumentPath));
                    // Upload returns the node reference of the new document.
                    Assert.StartsWith("workspace://SpacesStore/", h.Plugin.Upload());
                    AssertDocument(client, "first.pdf", "First", "one", "alpha", "beta");

                    h.Plugin.DocumentPath = Pdf("second.pdf");
                    Find<TextBox>(h.Panel, "textBoxTitle").Text = "Second";
                    XmlElement context = new XmlDocument().CreateElement("upload-context");
                    // The context captures destination, title, tags and metadata before
                    // ClearFields and the Nowhere destination. Uploading with it still lands in
                    // Inbox with those values.
                    h.Plugin.GetUploadContext(context);
                    h.Plugin.ClearFields();
                    Find<TextBox>(h.Panel, "txtDestination").Text = "Nowhere";
                    Assert.NotNull(h.Plugin.Upload(context));
                    AssertDocument(client, "second.pdf", "Second", "one", "alpha", "beta");

                    // With the panel left at the Nowhere destination and cleared fields, Upload
                    // without a context returns null.
                    Assert.Null(h.Plugin.Upload());
                }
            });
        }

        static void AssertDocument(AlfrescoNet client, string name, string title, string description, params string[] tags)
        {
            DocumentNode doc = client.SpaceFromPath("Inbox").GetDocumentNode(name);
            Assert.Equal(title, doc.GetProperty("{" + Cm + "}title"));
            Assert.Equal(description, doc.GetProperty("{" + Cm + "}description"));
            // Tags are compared sorted, so their order on the server does not matter.
            Assert.Equal(tags, doc.GetTags().OrderBy(t => t));
        }

        [Fact]
        public void Settings_show_hide_save_and_load()
        {
            Ui(() =>
            {
                using (Host h = new Host(connect: false))
                {
                    string rules = Path.Combine(Temp(), "rules.xml");
                    File.WriteAllText(rules, "<titlerules><rules name='Custom'><rule label='' definition='%Nr%' sample='1'/></rules></titlerules>");
                    h.Plugin.ShowSettings(h.Panel);
                    // ShowSettings places the Settings control as the panel's first child.
                    Assert.Same(h.Plugin.Settings, h.Panel.Controls[0]);
                    Assert.True(h.Plugin.Settings.RefreshTags);
                    Find<TextBox>(h.Plugin.Settings, "titleRulesFile").Text = rules;
                    Find<CheckBox>(h.Plugin.Settings, "chkRefreshTags").Checked = false;
                    h.Plugin.HideSettings();
                    Assert.Empty(h.Panel.Controls);
                    // Connecting waits until after the settings change, and ShowUI then lists the
                    // rule set named in the new file.
                    h.Plugin.Connect();
                    h.Plugin.ShowUI(h.Panel);
                    Assert.Contains("Custom", Find<ComboBox>(h.Panel, "comboBoxRules").Items.Cast<Rules>().Select(r => r.Name));

                    XmlElement saved = new XmlDocument().CreateElement("settings");
                    h.Plugin.SaveSettingsToXml(saved);
                    XmlElement e = saved["standard-plugin"];
                    // The saved attributes are the url, the credentials, the rules file path, and
                    // refreshTags as False from the unchecked box.
                    Assert.Equal(new[] { h.Url, "admin", "admin", rules, "False" },
                        new[] { "url", "user", "password", "titlerules-file", "refreshTags" }.Select(a => e.GetAttribute(a)));

                    StandardPlugin other = new StandardPlugin();
                    other.LoadSettingsFromXml(saved);
                    XmlElement again = new XmlDocument().CreateElement("settings");
                    other.SaveSettingsToXml(again);
                    // Loading and then saving on a new instance reproduces the same element, so
                    // every saved attribute is read back.
                    Assert.Equal(e.OuterXml, again["standard-plugin"].OuterXml);

                    e.SetAttribute("refreshTags", "yes");
                    // refreshTags must parse as a boolean, so yes throws FormatException.
                    Assert.Throws<FormatException>(() => other.LoadSettingsFromXml(saved));
                }
            });
        }

        [Fact]
        public void PluginName_of_a_clone_is_its_file_name_without_Plugin()
        {
            string dir = Path.Combine(Temp(), "clones");
            Directory.CreateDirectory(dir);
            string clone = Path.Combine(dir, "AcmePlugin.dll");
            // The copy gets a name ending in Plugin.dll; overwriting is allowed because Temp is
            // shared between runs.
            File.Copy(typeof(StandardPlugin).Assembly.Location, clone, true);
            // LoadFile loads the copy from its own path, so the type's assembly location is the
            // clone's.
            Type type = System.Reflection.Assembly.LoadFile(clone).GetType("StandardPlugin.StandardPlugin");
            // Acme is the file name with Plugin and the extension removed, while the original
            // assembly reports Standard.
            Assert.Equal("Acme", ((SplitRenPluginInterface)Activator.CreateInstance(type)).PluginName);
            Assert.Equal("Standard", new StandardPlugin().PluginName);
        }
    }
}
