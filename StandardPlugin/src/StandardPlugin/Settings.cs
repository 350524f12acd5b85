/*
 * Settings panel that exposes the path of an XML title-rules file and a refresh-tags flag as
 * properties backed by its text box and check box. The browse button fills the path from a file
 * dialog. Any change to the path text, whether typed or browsed, raises OnValueChanged; toggling
 * the check box does not raise it.
 */
using System;
using System.Windows.Forms;
using System.Xml.Serialization;
using PluginInterface;

namespace StandardPlugin
{
    public partial class Settings : UserControl
    {
        public delegate void ValueChangedHandler(object sender, EventArgs e);
        /// <summary>
        /// Raised by TitleTextChanged, passing on the text box as the sender.
        /// </summary>
        public event ValueChangedHandler OnValueChanged = null;

        public Settings()
        {
            InitializeComponent();
        }

        public string TitleRulesFile
        {
            get
            {
                return this.titleRulesFile.Text;
            }
            set
            {
                this.titleRulesFile.Text = value;
            }
        }
        public bool RefreshTags
        {
            get
            {
                return this.chkRefreshTags.Checked;
            }
            set
            {
                this.chkRefreshTags.Checked = value;
            }
        }
        private void titleRulesFileBrowse_Click(object sender, EventArgs e)
        {
            using (OpenFileDialog openFile = new OpenFileDialog())
            {
                openFile.Filter = "XML (.xml)|*.xml";
                openFile.FilterIndex = 0;
                openFile.Multiselect = false;

                // The text box changes only when the dialog returns OK, and setting the text also
                // raises OnValueChanged.
                if (openFile.ShowDialog() == DialogResult.OK)
                {
                    //Get the path of specified file
                    this.titleRulesFile.Text = openFile.FileName;
                }
            }
        }

        private void TitleTextChanged(object sender, EventArgs e)
        {
            if (OnValueChanged != null)
                OnValueChanged(sender, e);
        }
    }
}
