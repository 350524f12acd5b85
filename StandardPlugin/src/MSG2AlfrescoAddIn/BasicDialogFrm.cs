using System;
using System.Drawing;
using System.Windows.Forms;

namespace MSG2AlfrescoAddIn
{
    /// <summary>
    /// Base of the OK/Cancel dialogs: OK closes the dialog with DialogResult.OK only when OnOK
    /// returns true; Cancel closes it with DialogResult.Cancel.
    /// </summary>
    public class BasicDialogFrm : Form
    {
        protected Button btnOK;
        protected Button btnCancel;

        public BasicDialogFrm()
        {
            this.btnOK = new Button();
            this.btnCancel = new Button();
            this.btnOK.Name = "btnOK";
            this.btnOK.Text = "OK";
            this.btnOK.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.btnOK.Click += new EventHandler(this.btnOK_Click);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Text = "Cancel";
            this.btnCancel.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.btnCancel.DialogResult = DialogResult.Cancel;
            this.ClientSize = new Size(300, 110);
            this.btnOK.Location = new Point(this.ClientSize.Width - 170, this.ClientSize.Height - 32);
            this.btnCancel.Location = new Point(this.ClientSize.Width - 85, this.ClientSize.Height - 32);
            this.btnOK.Size = this.btnCancel.Size = new Size(78, 24);
            this.Controls.Add(this.btnOK);
            this.Controls.Add(this.btnCancel);
            this.AcceptButton = this.btnOK;
            this.CancelButton = this.btnCancel;
            this.MinimizeBox = false;
            this.MaximizeBox = false;
            this.ShowInTaskbar = false;
            // Each dialog places itself: the tree form at its stored position, AddFolder on its owner.
            this.StartPosition = FormStartPosition.Manual;
        }

        /// <summary>
        /// Called when OK is pressed; returning false keeps the dialog open.
        /// </summary>
        protected virtual bool OnOK()
        {
            return true;
        }

        private void btnOK_Click(object sender, EventArgs e)
        {
            if (OnOK())
            {
                this.DialogResult = DialogResult.OK;
                this.Close();
            }
        }
    }
}
