/*
 * A modal dialog that asks for a folder name and creates a subspace of that name under the given
 * parent space. The constructor adds a label and a text box to the OK/Cancel frame of the base
 * dialog. When OK is pressed, the base calls OnOK, and only a true result closes the dialog with
 * DialogResult.OK. FolderCreated and FolderName are set only on that path, so after Cancel or a
 * failure they stay null.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using AlfrescoNetClient;
using StandardPlugin.Properties;

namespace MSG2AlfrescoAddIn
{
    /// <summary>
    /// Asks for the name of a new folder and creates it under the parent space.
    /// </summary>
    public class AddFolder : BasicDialogFrm
    {
        private AlfrescoNet alf;
        private SpaceNode parentSpace;
        private Label lblName;
        internal TextBox txtName;

        public SpaceNode FolderCreated { get; private set; }
        public string FolderName { get; private set; }

        public AddFolder(AlfrescoNet alf, SpaceNode parentSpace, Form owner)
        {
            this.alf = alf;
            this.parentSpace = parentSpace;
            this.Owner = owner;
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = Resources.addFolder;
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.lblName = new Label();
            this.lblName.AutoSize = true;
            this.lblName.Location = new Point(12, 15);
            this.lblName.Text = Resources.folderName;
            this.txtName = new TextBox();
            this.txtName.Location = new Point(12, 35);
            // The width comes from the base's client area of 300 pixels: a box 276 wide with
            // margins of 12. The anchor then widens it together with the dialog.
            this.txtName.Size = new Size(this.ClientSize.Width - 24, 20);
            this.txtName.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            this.Controls.Add(this.lblName);
            this.Controls.Add(this.txtName);
        }

        /// <summary>
        /// An invalid name or a failure on the server shows its error and keeps the dialog open.
        /// </summary>
        protected override bool OnOK()
        {
            string name = this.txtName.Text.Trim();
            // The name is trimmed first, so a name of only blanks counts as empty and is refused
            // like an invalid one.
            if (name.Length == 0 || !Utils.IsValidFileName(name))
            {
                Utils.DisplayError(Resources.invalidFolderName, null);
                return false;
            }
            try
            {
                // The trimmed name is passed twice: once as the name and once in the place where
                // the example passes a description.
                this.FolderCreated = this.parentSpace.AddSubSpace(name, name);
                this.FolderName = name;
                return true;
            }
            catch (Exception ex)
            {
                Utils.DisplayError("", ex);
                return false;
            }
        }
    }
}
