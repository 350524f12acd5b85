namespace MSG2AlfrescoAddIn
{
    partial class AlfrescoTree
    {
        /// <summary> 
        /// Variabile di progettazione necessaria.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary> 
        /// Pulire le risorse in uso.
        /// </summary>
        /// <param name="disposing">ha valore true se le risorse gestite devono essere eliminate, false in caso contrario.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Codice generato da Progettazione componenti

        /// <summary> 
        /// Metodo necessario per il supporto della finestra di progettazione. Non modificare 
        /// il contenuto del metodo con l'editor di codice.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(AlfrescoTree));
            this.sil = new System.Windows.Forms.ImageList(this.components);
            this.toolTip = new System.Windows.Forms.ToolTip(this.components);
            this.panel1 = new System.Windows.Forms.Panel();
            this.rightmenuList = new System.Windows.Forms.ImageList(this.components);
            this.tv = new MSG2AlfrescoAddIn.IalfTreeView();
            this.SuspendLayout();
            // 
            // sil
            // 
            this.sil.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("sil.ImageStream")));
            this.sil.TransparentColor = System.Drawing.Color.Transparent;
            this.sil.Images.SetKeyName(0, "arrow_e.png");
            this.sil.Images.SetKeyName(1, "arrow_s.png");
            this.sil.Images.SetKeyName(2, "hourglass.png");
            this.sil.Images.SetKeyName(3, "wait1.png");
            this.sil.Images.SetKeyName(4, "wait2.png");
            this.sil.Images.SetKeyName(5, "wait3.png");
            this.sil.Images.SetKeyName(6, "wait4.png");
            this.sil.Images.SetKeyName(7, "wait5.png");
            this.sil.Images.SetKeyName(8, "wait6.png");
            this.sil.Images.SetKeyName(9, "wait7.png");
            this.sil.Images.SetKeyName(10, "wait8.png");
            this.sil.Images.SetKeyName(11, "arrow_empty.png");
            // 
            // panel1
            // 
            this.panel1.BackColor = System.Drawing.SystemColors.Control;
            resources.ApplyResources(this.panel1, "panel1");
            this.panel1.Name = "panel1";
            // 
            // rightmenuList
            // 
            this.rightmenuList.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("rightmenuList.ImageStream")));
            this.rightmenuList.TransparentColor = System.Drawing.Color.Transparent;
            this.rightmenuList.Images.SetKeyName(0, "addfolder.png");
            this.rightmenuList.Images.SetKeyName(1, "refresh.png");
            this.rightmenuList.Images.SetKeyName(2, "alfresco.png");
            this.rightmenuList.Images.SetKeyName(3, "ifresco.png");
            // 
            // tv
            // 
            this.tv.AllowDrop = true;
            this.tv.BackColor = System.Drawing.SystemColors.Window;
            this.tv.BorderStyle = System.Windows.Forms.BorderStyle.None;
            resources.ApplyResources(this.tv, "tv");
            this.tv.FullRowSelect = true;
            this.tv.HideSelection = false;
            this.tv.Name = "tv";
            this.tv.ShowNodeToolTips = true;
            this.tv.ShowPlusMinus = false;
            this.tv.ShowRootLines = false;
            this.tv.StateImageList = this.sil;
            this.tv.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.tv_AfterSelect);
            this.tv.NodeMouseClick += new System.Windows.Forms.TreeNodeMouseClickEventHandler(this.tv_NodeMouseClick);
            this.tv.MouseClick += new System.Windows.Forms.MouseEventHandler(this.tv_MouseClick);
            this.tv.MouseDoubleClick += new System.Windows.Forms.MouseEventHandler(this.tv_MouseDoubleClick);
            this.tv.MouseUp += new System.Windows.Forms.MouseEventHandler(this.tv_MouseUp);
            // 
            // AlfrescoTree
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            resources.ApplyResources(this, "$this");
            this.BackColor = System.Drawing.SystemColors.Window;
            this.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.Controls.Add(this.tv);
            this.Controls.Add(this.panel1);
            this.Name = "AlfrescoTree";
            this.ResumeLayout(false);

        }

        #endregion

        private IalfTreeView tv;
        private System.Windows.Forms.ImageList sil;
        private System.Windows.Forms.ToolTip toolTip;
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.ImageList rightmenuList;
    }
}
