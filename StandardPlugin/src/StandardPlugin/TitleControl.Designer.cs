using System;
using System.ComponentModel;
using System.Windows.Forms;

namespace StandardPlugin
{
	partial class TitleControl
	{
		private IContainer	components;
		private TextBox		textBoxSample;
		private Label		labelSample;
		private ComboBox	comboBoxVariant;
		private ComboBox	comboBoxRules;
		private Label		labelRule;
		private TextBox		textBoxTitle;
		private Label		labelTitle;
		private Panel		panelTitle;
		private Label		label;
		private Label		labelSubtype;
		
		///<summary>
		///Disposes resources used by the control
		///</summary>
		protected override void Dispose(bool disposing)
		{
			if(disposing && components != null)
				components.Dispose();
			base.Dispose(disposing);
		}
		
		///<summary>
		///Creates and lays out the controls
		///</summary>
		private void InitializeComponent()
		{
			ComponentResourceManager	resources = new ComponentResourceManager(typeof(TitleControl));
			this.textBoxSample = new TextBox();
			this.labelSample = new Label();
			this.comboBoxVariant = new ComboBox();
			this.comboBoxRules = new ComboBox();
			this.labelRule = new Label();
			this.textBoxTitle = new TextBox();
			this.labelTitle = new Label();
			this.panelTitle = new Panel();
			this.label = new Label();
			this.labelSubtype = new Label();
			this.panelTitle.SuspendLayout();
			this.SuspendLayout();
			// 
			// textBoxSample
			// 
			resources.ApplyResources(this.textBoxSample, "textBoxSample");
			this.textBoxSample.Name = "textBoxSample";
			this.textBoxSample.ReadOnly = true;
			// 
			// labelSample
			// 
			resources.ApplyResources(this.labelSample, "labelSample");
			this.labelSample.Name = "labelSample";
			// 
			// comboBoxVariant
			// 
			resources.ApplyResources(this.comboBoxVariant, "comboBoxVariant");
			this.comboBoxVariant.DropDownStyle = ComboBoxStyle.DropDownList;
			this.comboBoxVariant.FormattingEnabled = true;
			this.comboBoxVariant.Name = "comboBoxVariant";
			this.comboBoxVariant.SelectedIndexChanged += new EventHandler(this.comboBoxVariant_SelectedIndexChanged);
			// 
			// comboBoxRules
			// 
			resources.ApplyResources(this.comboBoxRules, "comboBoxRules");
			this.comboBoxRules.DropDownStyle = ComboBoxStyle.DropDownList;
			this.comboBoxRules.FormattingEnabled = true;
			this.comboBoxRules.Name = "comboBoxRules";
			this.comboBoxRules.Sorted = true;
			this.comboBoxRules.SelectedIndexChanged += new EventHandler(this.comboBoxRules_SelectedIndexChanged);
			// 
			// labelRule
			// 
			resources.ApplyResources(this.labelRule, "labelRule");
			this.labelRule.Name = "labelRule";
			// 
			// textBoxTitle
			// 
			resources.ApplyResources(this.textBoxTitle, "textBoxTitle");
			this.textBoxTitle.Name = "textBoxTitle";
			this.textBoxTitle.TextChanged += new EventHandler(this.textBoxTitle_TextChanged);
			// 
			// labelTitle
			// 
			resources.ApplyResources(this.labelTitle, "labelTitle");
			this.labelTitle.Name = "labelTitle";
			// 
			// panelTitle
			// 
			resources.ApplyResources(this.panelTitle, "panelTitle");
			this.panelTitle.BorderStyle = BorderStyle.FixedSingle;
			this.panelTitle.Controls.Add(this.label);
			this.panelTitle.Name = "panelTitle";
			// 
			// label
			// 
			resources.ApplyResources(this.label, "label");
			this.label.Name = "label";
			// 
			// labelSubtype
			// 
			resources.ApplyResources(this.labelSubtype, "labelSubtype");
			this.labelSubtype.Name = "labelSubtype";
			// 
			// TitleControl
			// 
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = AutoScaleMode.Font;
			this.Controls.Add(this.labelSubtype);
			this.Controls.Add(this.textBoxSample);
			this.Controls.Add(this.labelSample);
			this.Controls.Add(this.comboBoxVariant);
			this.Controls.Add(this.comboBoxRules);
			this.Controls.Add(this.labelRule);
			this.Controls.Add(this.textBoxTitle);
			this.Controls.Add(this.labelTitle);
			this.Controls.Add(this.panelTitle);
			this.Name = "TitleControl";
			this.panelTitle.ResumeLayout(false);
			this.ResumeLayout(false);
			this.PerformLayout();
		}
	}
}
