// Stand-in for the scanning host program that loads the plug-ins (the host is not available):
// loads each *Plugin.dll of a folder, logs the plug-ins in with the settings of an XML file, shows
// their panels and uploads the document named on the command line as a host does.
// Usage: PluginHost.exe <settings.xml> <document> [plug-in folder, default: the host's folder]
using System;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using System.Xml;
using PluginInterface;

namespace PluginHost
{
    static class Program
    {
        [STAThread]
        static void Main(string[] args)
        {
            Application.EnableVisualStyles();
            string folder = args.Length > 2 ? args[2] : AppDomain.CurrentDomain.BaseDirectory;
            XmlDocument settings = new XmlDocument();
            settings.Load(args[0]);
            // A plug-in's own libraries are found beside it.
            AppDomain.CurrentDomain.AssemblyResolve += (s, e) =>
            {
                string dll = Path.Combine(Path.GetFullPath(folder), new AssemblyName(e.Name).Name + ".dll");
                return File.Exists(dll) ? Assembly.LoadFrom(dll) : null;
            };

            Form form = new Form();
            form.Text = "Plug-in host";
            form.Size = new Size(420, 560);
            TabControl tabs = new TabControl();
            tabs.Dock = DockStyle.Fill;
            form.Controls.Add(tabs);
            foreach (string file in Directory.GetFiles(folder, "*Plugin.dll"))
            {
                foreach (Type type in Assembly.LoadFile(Path.GetFullPath(file)).GetTypes())
                {
                    if (typeof(SplitRenPluginInterface).IsAssignableFrom(type) && !type.IsAbstract)
                    {
                        AddPlugin(tabs, (SplitRenPluginInterface)Activator.CreateInstance(type), settings, args[0], args[1]);
                    }
                }
            }
            Application.Run(form);
        }

        static void AddPlugin(TabControl tabs, SplitRenPluginInterface plugin, XmlDocument settings, string settingsFile, string document)
        {
            TabPage page = new TabPage(plugin.PluginName);
            Panel panel = new Panel();
            panel.Dock = DockStyle.Fill;
            Label status = new Label();
            status.Dock = DockStyle.Bottom;
            Button upload = new Button();
            upload.Text = "Upload";
            upload.Dock = DockStyle.Bottom;
            upload.Enabled = false;
            Button settingsButton = new Button();
            settingsButton.Text = "Settings";
            settingsButton.Dock = DockStyle.Bottom;
            page.Controls.AddRange(new Control[] { panel, settingsButton, upload, status });
            tabs.TabPages.Add(page);

            // A null EventArgs keeps the upload disabled.
            plugin.EnableUpload += (s, e) => upload.Enabled = e != null;
            plugin.LoadSettingsFromXml(settings.DocumentElement);
            plugin.Connect();
            plugin.ShowUI(panel);
            plugin.DocumentPath = document;
            plugin.Shown();

            upload.Click += (s, e) =>
            {
                XmlElement context = new XmlDocument().CreateElement("upload-context");
                plugin.GetUploadContext(context);
                plugin.UploadContext = context;
                if (Path.GetExtension(document).ToLower() == ".pdf")
                {
                    plugin.PrepareDocument(document, context["stamp"].GetAttribute("text"));
                }
                string reference = plugin.Upload(context);
                status.Text = reference == null ? "Upload failed" : "Uploaded: " + reference;
                // A successful upload readies the panel for the next document.
                if (reference != null && plugin.CanClearFields())
                {
                    plugin.ClearFields();
                }
            };
            settingsButton.Click += (s, e) =>
            {
                if (plugin.IsUIVisible())
                {
                    plugin.HideUI();
                    plugin.ShowSettings(panel);
                }
                else
                {
                    plugin.HideSettings();
                    plugin.SaveSettingsToXml(settings.DocumentElement);
                    settings.Save(settingsFile);
                    plugin.ShowUI(panel);
                }
            };
        }
    }
}
