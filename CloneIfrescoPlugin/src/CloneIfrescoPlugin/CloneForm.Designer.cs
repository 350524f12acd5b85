namespace CloneIfrescoPlugin
{
    partial class CloneForm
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

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(CloneForm));
            this.btnClone = new System.Windows.Forms.Button();
            this.lblCloneName = new System.Windows.Forms.Label();
            this.txtCloneName = new System.Windows.Forms.TextBox();
            this.lblCloneIcon = new System.Windows.Forms.Label();
            this.txtCloneIcon = new System.Windows.Forms.TextBox();
            this.btnBrowseIconPNG = new System.Windows.Forms.Button();
            this.lblIfrescoProfilerPath = new System.Windows.Forms.Label();
            this.txtIfrescoProfilerPath = new System.Windows.Forms.TextBox();
            this.btnBrowseIfrescoProfiler = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // btnClone
            // 
            resources.ApplyResources(this.btnClone, "btnClone");
            this.btnClone.Name = "btnClone";
            this.btnClone.UseVisualStyleBackColor = true;
            this.btnClone.Click += new System.EventHandler(this.btnClone_Click);
            // 
            // lblCloneName
            // 
            resources.ApplyResources(this.lblCloneName, "lblCloneName");
            this.lblCloneName.Name = "lblCloneName";
            // 
            // txtCloneName
            // 
            resources.ApplyResources(this.txtCloneName, "txtCloneName");
            this.txtCloneName.Name = "txtCloneName";
            // 
            // lblCloneIcon
            // 
            resources.ApplyResources(this.lblCloneIcon, "lblCloneIcon");
            this.lblCloneIcon.Name = "lblCloneIcon";
            // 
            // txtCloneIcon
            // 
            resources.ApplyResources(this.txtCloneIcon, "txtCloneIcon");
            this.txtCloneIcon.Name = "txtCloneIcon";
            // 
            // btnBrowseIconPNG
            // 
            resources.ApplyResources(this.btnBrowseIconPNG, "btnBrowseIconPNG");
            this.btnBrowseIconPNG.Name = "btnBrowseIconPNG";
            this.btnBrowseIconPNG.UseVisualStyleBackColor = true;
            this.btnBrowseIconPNG.Click += new System.EventHandler(this.btnBrowseIconPNG_Click);
            // 
            // lblIfrescoProfilerPath
            // 
            resources.ApplyResources(this.lblIfrescoProfilerPath, "lblIfrescoProfilerPath");
            this.lblIfrescoProfilerPath.Name = "lblIfrescoProfilerPath";
            // 
            // txtIfrescoProfilerPath
            // 
            resources.ApplyResources(this.txtIfrescoProfilerPath, "txtIfrescoProfilerPath");
            this.txtIfrescoProfilerPath.Name = "txtIfrescoProfilerPath";
            // 
            // btnBrowseIfrescoProfiler
            // 
            resources.ApplyResources(this.btnBrowseIfrescoProfiler, "btnBrowseIfrescoProfiler");
            this.btnBrowseIfrescoProfiler.Name = "btnBrowseIfrescoProfiler";
            this.btnBrowseIfrescoProfiler.UseVisualStyleBackColor = true;
            this.btnBrowseIfrescoProfiler.Click += new System.EventHandler(this.btnBrowseIfrescoProfiler_Click);
            // 
            // CloneForm
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.btnBrowseIfrescoProfiler);
            this.Controls.Add(this.txtIfrescoProfilerPath);
            this.Controls.Add(this.lblIfrescoProfilerPath);
            this.Controls.Add(this.btnBrowseIconPNG);
            this.Controls.Add(this.txtCloneIcon);
            this.Controls.Add(this.lblCloneIcon);
            this.Controls.Add(this.txtCloneName);
            this.Controls.Add(this.lblCloneName);
            this.Controls.Add(this.btnClone);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.Name = "CloneForm";
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.Button btnClone;
        private System.Windows.Forms.Label lblCloneName;
        private System.Windows.Forms.TextBox txtCloneName;
        private System.Windows.Forms.Label lblCloneIcon;
        private System.Windows.Forms.TextBox txtCloneIcon;
        private System.Windows.Forms.Button btnBrowseIconPNG;
        private System.Windows.Forms.Label lblIfrescoProfilerPath;
        private System.Windows.Forms.TextBox txtIfrescoProfilerPath;
        private System.Windows.Forms.Button btnBrowseIfrescoProfiler;
    }
}
