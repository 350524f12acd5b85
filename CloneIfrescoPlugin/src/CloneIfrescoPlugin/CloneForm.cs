/*
 * Window that clones the StandardPlugin assembly in an ifresco Profiler folder under a new name.
 * The clone button cleans the typed name, checks the folder, the name and that no clone of that
 * name exists, then copies the icon, the DLL and the de-DE resource DLL to names built as name +
 * "Plugin". The browse buttons only fill the icon and folder text boxes that the clone button
 * reads. All messages go through the shared Utils helpers, whose caption is set at construction.
 */
using System;
using System.IO;
using System.Windows.Forms;

namespace CloneIfrescoPlugin
{
    public partial class CloneForm : Form
    {
        public CloneForm()
        {
            InitializeComponent();
            // Runs after InitializeComponent because the form caption is applied from resources
            // there; every later message box uses it as its title.
            MSG2AlfrescoAddIn.Utils.AppTitle = this.Text;
            txtIfrescoProfilerPath.Text = "C:\\Program Files (x86)\\ifresco Profiler";
        }

        //remodel a filename with no more invalid chars
        public static string ReplaceInvalidChars(string systemFileName)
        {
            // Each character the file system rejects is removed, not replaced; for example
            // "My:Plug?" becomes "MyPlug". A name made only of invalid characters ends up empty,
            // which the clone handler rejects.
            if (systemFileName != "")
            {
                Char[] invalidFileNameChars = Path.GetInvalidFileNameChars();
                foreach (Char invalidChar in invalidFileNameChars)
                {
                    systemFileName = systemFileName.Replace(invalidChar.ToString(), "");
                }
            }
            return systemFileName;
        }

        private void btnClone_Click(object sender, EventArgs e)
        {
            string cloneName = ReplaceInvalidChars(txtCloneName.Text);
            // Writes the cleaned name back so the user sees the name the files will actually get.
            txtCloneName.Text = cloneName;
            String pluginsPath = txtIfrescoProfilerPath.Text;
            // A folder without the standard plug-in has nothing to clone.
            if (!Directory.Exists(pluginsPath) || !File.Exists(Path.Combine(pluginsPath, "StandardPlugin.dll")))
            {
                MSG2AlfrescoAddIn.Utils.DisplayError(CloneIfrescoPlugin.Properties.Resources.ifrescoProfilerNotExists, null);
                txtIfrescoProfilerPath.Focus();
                return;
            }

            if ((cloneName == ""))
            {
                MSG2AlfrescoAddIn.Utils.DisplayError(CloneIfrescoPlugin.Properties.Resources.pluginNameEmpty, null);
                txtCloneName.Focus();
                return;
            }
            // With name "MyPlug" this looks for MyPlugPlugin.dll, so an existing clone is never
            // overwritten.
            if ((File.Exists(Path.Combine(pluginsPath, cloneName + "Plugin.dll"))))
            {
                MSG2AlfrescoAddIn.Utils.DisplayError(CloneIfrescoPlugin.Properties.Resources.pluginNameExists, null);
                txtCloneName.Focus();
                return;
            }
            try
            {
                // Without a chosen icon the standard icon is reused if present. Path.Combine
                // returns a rooted second argument unchanged, so a full path from the browse
                // dialog is used directly while a bare name is looked up in the profiler folder. A
                // missing icon is skipped without a message.
                if (txtCloneIcon.Text == "")
                {
                    if (File.Exists(Path.Combine(pluginsPath, "StandardPlugin.png")))
                    {
                        File.Copy(Path.Combine(pluginsPath, "StandardPlugin.png"), Path.Combine(pluginsPath, cloneName + "Plugin.png"));
                    }
                }
                else if (File.Exists(Path.Combine(pluginsPath, txtCloneIcon.Text)))
                {
                    File.Copy(Path.Combine(pluginsPath, txtCloneIcon.Text), Path.Combine(pluginsPath, cloneName + "Plugin.png"));
                }

                // File.Copy without overwrite throws if the target exists, and the catch reports
                // it. An exception stops the remaining copies, and files already copied stay.
                if (File.Exists(Path.Combine(pluginsPath, "StandardPlugin.dll")))
                {
                    File.Copy(Path.Combine(pluginsPath, "StandardPlugin.dll"), Path.Combine(pluginsPath, cloneName + "Plugin.dll"));
                }

                // The German satellite assembly lives in the de-DE subfolder and is cloned only
                // when present.
                if (File.Exists(Path.Combine(pluginsPath + "\\de-DE", "StandardPlugin.resources.dll")))
                {
                    File.Copy(Path.Combine(pluginsPath + "\\de-DE", "StandardPlugin.resources.dll"), Path.Combine(pluginsPath + "\\de-DE", cloneName + "Plugin.resources.dll"));
                }
                MSG2AlfrescoAddIn.Utils.DisplayMessage(cloneName + "Plugin " + CloneIfrescoPlugin.Properties.Resources.successCreated);
            }
            catch (Exception ex)
            {
                // The empty prefix means the message consists of the exception chain alone.
                MSG2AlfrescoAddIn.Utils.DisplayError("", ex);
            }
        }

        private void btnBrowseIconPNG_Click(object sender, EventArgs e)
        {
            using (OpenFileDialog dlg = new OpenFileDialog())
            {
                dlg.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
                dlg.Filter = "PNG images (*.png)|*.png";
                dlg.FilterIndex = 2;
                dlg.RestoreDirectory = true;

                if (dlg.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    txtCloneIcon.Text = dlg.FileName;
                }
            }
        }

        /// <summary>
        /// Opens at initialFolder only when it exists; returns "" when the dialog is cancelled.
        /// </summary>
        private string SelectFolder(string initialFolder)
        {
            using (var folderBrowserDialog1 = new FolderBrowserDialog())
            {

                if (!string.IsNullOrEmpty(initialFolder) && Directory.Exists(initialFolder))
                {
                    folderBrowserDialog1.SelectedPath = initialFolder;
                }

                if (folderBrowserDialog1.ShowDialog() != System.Windows.Forms.DialogResult.OK)
                {
                    return "";
                }

                return folderBrowserDialog1.SelectedPath;
            }
        }

        /// <summary>
        /// A cancelled dialog leaves the text box as it was.
        /// </summary>
        private void ProcessSelectedFolder(System.Windows.Forms.TextBox tx)
        {
            string path = SelectFolder(tx.Text);

            if (string.IsNullOrEmpty(path))
            {
                return;
            }

            tx.Text = path;
        }



        private void btnBrowseIfrescoProfiler_Click(object sender, EventArgs e)
        {
            ProcessSelectedFolder(txtIfrescoProfilerPath);
        }
    }
}
