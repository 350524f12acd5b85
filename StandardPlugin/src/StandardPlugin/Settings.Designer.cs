namespace StandardPlugin
{
    partial class Settings
    {
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Settings));
            this.groupBoxPluginSettings = new System.Windows.Forms.GroupBox();
            this.titleRulesFileBrowse = new System.Windows.Forms.Button();
            this.titleRulesFile = new System.Windows.Forms.TextBox();
            this.label1 = new System.Windows.Forms.Label();
            this.chkRefreshTags = new System.Windows.Forms.CheckBox();
            this.groupBoxGeneralSettings = new System.Windows.Forms.GroupBox();
            this.groupBoxPluginSettings.SuspendLayout();
            this.groupBoxGeneralSettings.SuspendLayout();
            this.SuspendLayout();
            // 
            // groupBoxPluginSettings
            // 
            this.groupBoxPluginSettings.Controls.Add(this.titleRulesFileBrowse);
            this.groupBoxPluginSettings.Controls.Add(this.titleRulesFile);
            this.groupBoxPluginSettings.Controls.Add(this.label1);
            resources.ApplyResources(this.groupBoxPluginSettings, "groupBoxPluginSettings");
            this.groupBoxPluginSettings.Name = "groupBoxPluginSettings";
            this.groupBoxPluginSettings.TabStop = false;
            // 
            // titleRulesFileBrowse
            // 
            resources.ApplyResources(this.titleRulesFileBrowse, "titleRulesFileBrowse");
            this.titleRulesFileBrowse.Name = "titleRulesFileBrowse";
            this.titleRulesFileBrowse.UseVisualStyleBackColor = true;
            this.titleRulesFileBrowse.Click += new System.EventHandler(this.titleRulesFileBrowse_Click);
            // 
            // titleRulesFile
            // 
            resources.ApplyResources(this.titleRulesFile, "titleRulesFile");
            this.titleRulesFile.Name = "titleRulesFile";
            this.titleRulesFile.TextChanged += new System.EventHandler(this.TitleTextChanged);
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            // 
            // chkRefreshTags
            // 
            resources.ApplyResources(this.chkRefreshTags, "chkRefreshTags");
            this.chkRefreshTags.Name = "chkRefreshTags";
            this.chkRefreshTags.UseVisualStyleBackColor = true;
            // 
            // groupBoxGeneralSettings
            // 
            this.groupBoxGeneralSettings.Controls.Add(this.chkRefreshTags);
            resources.ApplyResources(this.groupBoxGeneralSettings, "groupBoxGeneralSettings");
            this.groupBoxGeneralSettings.Name = "groupBoxGeneralSettings";
            this.groupBoxGeneralSettings.TabStop = false;
            // 
            // Settings
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.groupBoxGeneralSettings);
            this.Controls.Add(this.groupBoxPluginSettings);
            this.Name = "Settings";
            this.groupBoxPluginSettings.ResumeLayout(false);
            this.groupBoxPluginSettings.PerformLayout();
            this.groupBoxGeneralSettings.ResumeLayout(false);
            this.groupBoxGeneralSettings.PerformLayout();
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.GroupBox groupBoxPluginSettings;
        private System.Windows.Forms.Button titleRulesFileBrowse;
        private System.Windows.Forms.TextBox titleRulesFile;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.CheckBox chkRefreshTags;
        private System.Windows.Forms.GroupBox groupBoxGeneralSettings;
    }
}
