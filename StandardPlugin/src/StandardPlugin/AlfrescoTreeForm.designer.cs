namespace StandardPlugin
{
    partial class AlfrescoTreeForm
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
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(AlfrescoTreeForm));
            this.txtAutoControl = new MSG2AlfrescoAddIn.TxtAutoControl();
            this.alfrescoTree = new MSG2AlfrescoAddIn.AlfrescoTree();
            this.btnCreateFolder = new System.Windows.Forms.Button();
            this.chkUseCache = new System.Windows.Forms.CheckBox();
            this.menuStrip = new System.Windows.Forms.MenuStrip();
            this.addToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.refreshToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.openInIfrescoToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.openInAlfrescoToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.jumpToToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.menuStrip.SuspendLayout();
            this.SuspendLayout();
            // 
            // btnOK
            // 
            resources.ApplyResources(this.btnOK, "btnOK");
            // 
            // btnCancel
            // 
            resources.ApplyResources(this.btnCancel, "btnCancel");
            this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
            // 
            // txtAutoControl
            // 
            resources.ApplyResources(this.txtAutoControl, "txtAutoControl");
            this.txtAutoControl.BackColor = System.Drawing.SystemColors.Control;
            this.txtAutoControl.Name = "txtAutoControl";
            // 
            // alfrescoTree
            // 
            resources.ApplyResources(this.alfrescoTree, "alfrescoTree");
            this.alfrescoTree.AddNewFolder = false;
            this.alfrescoTree.BackColor = System.Drawing.SystemColors.Window;
            this.alfrescoTree.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.alfrescoTree.CacheDataTree = false;
            this.alfrescoTree.IsExpanding = true;
            this.alfrescoTree.Name = "alfrescoTree";
            this.alfrescoTree.PathSeparator = '/';
            this.alfrescoTree.EnableUpload += new MSG2AlfrescoAddIn.AlfrescoTree.EnableUploadDelegate(this.alfrescoTree_EnableUpload);
            this.alfrescoTree.Selected += new MSG2AlfrescoAddIn.AlfrescoTree.SelectedDelegate(this.alfrescoTree_Selected);
            // 
            // btnCreateFolder
            // 
            resources.ApplyResources(this.btnCreateFolder, "btnCreateFolder");
            this.btnCreateFolder.Name = "btnCreateFolder";
            this.btnCreateFolder.UseVisualStyleBackColor = true;
            this.btnCreateFolder.Click += new System.EventHandler(this.btnNew_Click);
            // 
            // chkUseCache
            // 
            resources.ApplyResources(this.chkUseCache, "chkUseCache");
            this.chkUseCache.Name = "chkUseCache";
            this.chkUseCache.UseVisualStyleBackColor = true;
            this.chkUseCache.CheckedChanged += new System.EventHandler(this.chkUseCache_CheckedChanged);
            // 
            // menuStrip
            // 
            resources.ApplyResources(this.menuStrip, "menuStrip");
            this.menuStrip.BackColor = System.Drawing.SystemColors.Info;
            this.menuStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.addToolStripMenuItem,
            this.refreshToolStripMenuItem,
            this.openInIfrescoToolStripMenuItem,
            this.openInAlfrescoToolStripMenuItem,
            this.jumpToToolStripMenuItem});
            this.menuStrip.Name = "menuStrip";
            this.menuStrip.ShowItemToolTips = true;
            // 
            // addToolStripMenuItem
            // 
            resources.ApplyResources(this.addToolStripMenuItem, "addToolStripMenuItem");
            this.addToolStripMenuItem.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.addToolStripMenuItem.Name = "addToolStripMenuItem";
            this.addToolStripMenuItem.Click += new System.EventHandler(this.addToolStripMenuItem_Click);
            // 
            // refreshToolStripMenuItem
            // 
            resources.ApplyResources(this.refreshToolStripMenuItem, "refreshToolStripMenuItem");
            this.refreshToolStripMenuItem.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.refreshToolStripMenuItem.Name = "refreshToolStripMenuItem";
            this.refreshToolStripMenuItem.Click += new System.EventHandler(this.refreshToolStripMenuItem_Click);
            // 
            // openInIfrescoToolStripMenuItem
            // 
            resources.ApplyResources(this.openInIfrescoToolStripMenuItem, "openInIfrescoToolStripMenuItem");
            this.openInIfrescoToolStripMenuItem.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.openInIfrescoToolStripMenuItem.Name = "openInIfrescoToolStripMenuItem";
            this.openInIfrescoToolStripMenuItem.Click += new System.EventHandler(this.openInIfrescoToolStripMenuItem_Click);
            // 
            // openInAlfrescoToolStripMenuItem
            // 
            resources.ApplyResources(this.openInAlfrescoToolStripMenuItem, "openInAlfrescoToolStripMenuItem");
            this.openInAlfrescoToolStripMenuItem.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.openInAlfrescoToolStripMenuItem.Name = "openInAlfrescoToolStripMenuItem";
            this.openInAlfrescoToolStripMenuItem.Click += new System.EventHandler(this.openInAlfrescoToolStripMenuItem_Click);
            // 
            // jumpToToolStripMenuItem
            // 
            resources.ApplyResources(this.jumpToToolStripMenuItem, "jumpToToolStripMenuItem");
            this.jumpToToolStripMenuItem.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.jumpToToolStripMenuItem.Name = "jumpToToolStripMenuItem";
            this.jumpToToolStripMenuItem.Click += new System.EventHandler(this.jumpToToolStripMenuItem_Click);
            // 
            // AlfrescoTreeForm
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.chkUseCache);
            this.Controls.Add(this.btnCreateFolder);
            this.Controls.Add(this.alfrescoTree);
            this.Controls.Add(this.txtAutoControl);
            this.Controls.Add(this.menuStrip);
            this.MainMenuStrip = this.menuStrip;
            this.Name = "AlfrescoTreeForm";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.AlfrescoTreeForm_FormClosing);
            this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.AlfrescoTreeForm_KeyDown);
            this.Controls.SetChildIndex(this.menuStrip, 0);
            this.Controls.SetChildIndex(this.btnOK, 0);
            this.Controls.SetChildIndex(this.btnCancel, 0);
            this.Controls.SetChildIndex(this.txtAutoControl, 0);
            this.Controls.SetChildIndex(this.alfrescoTree, 0);
            this.Controls.SetChildIndex(this.btnCreateFolder, 0);
            this.Controls.SetChildIndex(this.chkUseCache, 0);
            this.menuStrip.ResumeLayout(false);
            this.menuStrip.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }


        #endregion

        public MSG2AlfrescoAddIn.AlfrescoTree AlfrescoTreeView
        {
            get { return alfrescoTree; }
            set { alfrescoTree = value; }
        }

    }
}
