using System;
using System.Windows.Forms;
using System.Collections.Generic;
using System.Drawing;
using System.Xml;

namespace StandardPlugin
{
	///<summary>
	///The titlecontrol offers a list of rules in which the title of documents is to
	///be named and builds the title from the values entered for the fields of the chosen rule
	///</summary>
	public partial class TitleControl : UserControl
	{
		public delegate void	RuleChangedDelegate(string value);
		public delegate void	TitleChangedDelegate(string title);
		List<Rules>				titleRules = new List<Rules>();
		private string			filename = "";
		
		///<summary>
		///Class constructor
		///</summary>
		public TitleControl()
		{
			InitializeComponent();
		}
		
		///<summary>
		///Change the focus to the rule selection
		///</summary>
		public void	Jump()
		{
			comboBoxRules.Focus();
		}
		
		///<summary>
		///Sets the list of rules used to define the title of a document
		///</summary>
		///<param name="xml">XML string describing the whole list of title</param>
		public void	SetTitleRules(string xml)
		{
			//Parse the xml description
			XmlDocument	doc = new XmlDocument();
			doc.XmlResolver = null;
			doc.LoadXml(xml);
			// Every child of the root element must be an element with a name attribute, and each
			// of its children needs label, definition and sample, or the cast or attribute lookup
			// throws.
			foreach(XmlElement xmlrules in doc.DocumentElement.ChildNodes)
			{
				List<Rule>	ruleList = new List<Rule>();
				foreach(XmlElement rule in xmlrules.ChildNodes)
				{
					Rule	ru = new Rule(	rule.Attributes["label"].Value, 
											rule.Attributes["definition"].Value,
					              			rule.Attributes["sample"].Value);
					if(!ruleList.Contains(ru))
						ruleList.Add(ru);
				}
				Rules	rules = new Rules(	xmlrules.Attributes["name"].Value, ruleList.ToArray());
				// Rules already held are kept, so repeated calls add to the list rather than
				// replace it.
				if(!titleRules.Contains(rules))
					titleRules.Add(rules);
			}
			// The combo items are not removed here, so rule sets from earlier calls stay in the
			// list.
			ClearTitleRules();
			foreach(Rules r in titleRules)
			{
				if(!comboBoxRules.Items.Contains(r))
					comboBoxRules.Items.Add(r);
			}
		}
		
		///<summary>
		///Checks wether the titlerules have been defined
		///</summary>
		public bool	AreRulesDefined()
		{
			return (comboBoxRules.Items.Count > 0);
		}

		///<summary>
		///The document title
		///</summary>
		public string	Title
		{
			get { return textBoxTitle.Text; }
			set { textBoxTitle.Text = value; }
		}
		
		#region Event Handlers
		
		void t2_TextChanged(object sender, EventArgs e)
		{
			FillTitle();
		}
		
		void t1_TextChanged(object sender, EventArgs e)
		{
			FillTitle();
		}
		
		///<summary>
		///Called when the date of the control changed
		///</summary>
		void t_ValueChanged(object sender, EventArgs e)
		{
			FillTitle();
		}
		
		///<summary>
		///Called when one of the control value changed
		///</summary>
		void n_ValueChanged(object sender, EventArgs e)
		{
			FillTitle();
		}
		
		///<summary>
		///Called when one of the control character change
		///</summary>
		void t_TextChanged(object sender, EventArgs e)
		{
			FillTitle();
		}
		#endregion
		
		#region Internal working
		
		///<summary>
		///Reads the names enclosed in % characters from a rule definition
		///</summary>
		///<param name="definition">The rule definition</param>
		///<returns>An array of strings holding the variable names</returns>
		private string[] GetVars(string definition)
		{
			// Placeholders are read in pairs of % signs; an unpaired trailing % is ignored, and
			// "%%" yields an empty name.
			List<string>	list = new List<string>();
			while(true)
			{
				//seek for the first % character
				int	id = definition.IndexOf('%');
				//not found anymore
				if(id < 0)
					break;
				//cut the string right after this
				definition = definition.Substring(id + 1);
				//find the next %
				int id2 = definition.IndexOf('%');
				//not found, done
				if(id2 < 0)
					break;
				//read a % enclosed value and add it to the list
				list.Add(definition.Substring(0, id2));
				//cut the string whith the value removed
				definition = definition.Substring(id2 + 1);
				
			}
			return list.ToArray();
		}
		
		///<summary>
		///Creates the input fields for the title controls depending on the rules
		///</summary>
		private void CreateControls()
		{
			// Old fields are disposed first, so their handlers cannot refill the title from a
			// stale layout.
			ClearControls();
			//an item has been selected
			if(comboBoxVariant.SelectedIndex >= 0)
			{
				//Define the positions where the controls will be placed
				int x = 11;
				int x2 = 180;
				//allocate the definition string
				Rule	r = comboBoxVariant.SelectedItem as Rule;
				textBoxSample.Text = r.Sample;
				int y = textBoxSample.Height;
				string[] list = GetVars(r.Definition);
				//Each value has a specific definition, create the appropriate controls.
				for(int i = 0; i < list.Length; i++)
				{
					// Rows step by 5/4 of the sample box height, starting half a height up: with y
					// = 20, row 0 sits at 5 and row 1 at 30.
					int y2 = 5 * y / 4 * (i + 1) - y / 2;
					//create a label at position y2
					Label	l = new Label();
					l.AutoSize = true;
					l.Location = new Point(x, y2);
					l.Size = comboBoxRules.Size;
					l.TextAlign = ContentAlignment.MiddleRight;
					l.Text = list[i] + ":";
					panelTitle.Controls.Add(l);
					//the V1.V2 control means two text fields
					if(list[i].ToLower() == "v.x.x")
					{
						//create 2 text boxes
						TextBox	t1 = new TextBox();
						t1.Location = new Point(x2, y2);
						t1.Size = new Size(2*t1.Height, t1.Height);
						t1.Tag = "V1";
						t1.TextChanged += new EventHandler(t1_TextChanged);
						TextBox	t2 = new TextBox();
						t2.Location = new Point(x2 + 3*t2.Height, y2);
						t2.Size = new Size(2*t2.Height, t2.Height);
						t2.Tag = "V2";
						t2.TextChanged += new EventHandler(t2_TextChanged);
						panelTitle.Controls.Add(t1);
						panelTitle.Controls.Add(t2);
					}
					//create a date time picker
					else if(list[i].ToLower() == "date")
					{
						DateTimePicker	t = new DateTimePicker();
						t.Location = new Point(x2, y2);
						t.Size = new Size(comboBoxVariant.Width / 2, t.Height);
						t.Format = DateTimePickerFormat.Custom;
						// This only shapes the display; the title always takes the date as
						// yyyyMMdd.
						t.CustomFormat = "yyyy MM dd";
						t.Tag = list[i];
						t.ValueChanged += new EventHandler(t_ValueChanged);
						panelTitle.Controls.Add(t);
					}
					//create a numeric updown with the current year for default value
					else if(list[i].ToLower() == "year")
					{
						NumericUpDown	t = new NumericUpDown();
						t.Location = new Point(x2, y2);
						t.Size = new Size(comboBoxVariant.Width / 3, t.Height);
						t.TextAlign = HorizontalAlignment.Center;
						t.Minimum = 1900;
						t.Maximum = 2100;
						t.Increment = 1;
						// Setting the value here fires no FillTitle yet, because the handler is
						// attached afterwards; the call after the loop picks it up.
						t.Value = DateTime.Now.Year;
						t.Tag = list[i];
						t.ValueChanged += new EventHandler(n_ValueChanged);
						panelTitle.Controls.Add(t);
					}
					//clasic case, create a simple text box
					else
					{
						TextBox	t = new TextBox();
						t.Location = new Point(x2, y2);
						t.Size = new Size(comboBoxVariant.Width - 78, t.Height);
						t.Tag = list[i];
						//if the parameter contains the filename fill it in
						if(t.Tag.ToString().ToLower() == "filename" || t.Tag.ToString().ToLower() == "dateiname")
							t.Text = filename;
						t.TextChanged += new EventHandler(t_TextChanged);
						panelTitle.Controls.Add(t);
					}
				}
				// Builds the title once with the defaults, since setting initial values raised no
				// change events.
				FillTitle();
			}
		}
		
		///<summary>
		///Clears the current selection and sets all fields to empty
		///</summary>
		public void	Clear()
		{
			comboBoxRules.SelectedIndex = -1;
			comboBoxVariant.SelectedIndex = -1;
			textBoxSample.Text = "";
			textBoxTitle.Text = "";
		}
		
		///<summary>
		///Clears the current list of title rules
		///</summary>
		public void	ClearTitleRules()
		{
			ClearControls();
			comboBoxRules.SelectedIndex = -1;
			comboBoxVariant.Items.Clear();
			comboBoxVariant.Enabled = false;
			textBoxSample.Text = "";
		}
		
		///<summary>
		///Clears the current list of controls
		///</summary>
		private void	ClearControls()
		{
			//we cannot use clear alone because the controls have to be disposed too
			List<Control>	list = new List<Control>();
			// The panel's collection is copied first because disposing a control removes it from
			// the collection being walked.
			foreach(Control c in panelTitle.Controls)
				list.Add(c);
			panelTitle.Controls.Clear();
			foreach(Control c in list)
				c.Dispose();
		}
		
		///<summary>
		///Fill the title from the current data
		///</summary>
		private void FillTitle()
		{
			Rule	rule = comboBoxVariant.SelectedItem as Rule;
			string	one = "";
			string	two = "";
			// Throws if no variant is selected; callers reach this only from CreateControls after
			// a selection or from handlers of fields that exist only while one is selected.
			string	var = rule.Definition;
			//just use the filename as a title if so wanted
			if(rule.Label.ToLower() == "filename" || rule.Label.ToLower() == "dateiname")
			{
				textBoxTitle.Text = filename;
				return;
			}
			//foreach other values replace the text with the values from input fields
			foreach(Control control in panelTitle.Controls)
			{
				//get the parameter it is talking about
				string	param = (string)control.Tag;
				//get the actual value
				string	value = "";
				if(control.GetType() == typeof(TextBox))
					value = (control as TextBox).Text;
				if(control.GetType() == typeof(NumericUpDown))
					value = (control as NumericUpDown).Value.ToString();
				if(control.GetType() == typeof(DateTimePicker))
					value = (control as DateTimePicker).Value.ToString("yyyyMMdd");
				//split up V1 and V2 if it is one of those control
				if(param == "V1")
				{
					one = value;
					continue;
				}
				if(param == "V2")
				{
					two = value;
					continue;
				}
				//no need to raise an exception in this case, 
				//just replace the string with the value
				var = var.Replace("%" + param + "%", value);
			}
			//replace the typical version element if needed
			var = System.Text.RegularExpressions.Regex.Replace(var, "%V\\.X\\.X%", m => "V." + one + "." + two, System.Text.RegularExpressions.RegexOptions.IgnoreCase);
			//set the result as the title
			textBoxTitle.Text = var;
		}
		
		///<summary>
		///Event fired when a new rule has been chosen
		///</summary>
		public event RuleChangedDelegate RulesChanged;
		
		///<summary>
		///Event handler
		///</summary>
		void comboBoxRules_SelectedIndexChanged(object sender, EventArgs e)
		{
			if(comboBoxRules.SelectedIndex >= 0)
			{
				//the data associated to the combobox
				Rules	list = comboBoxRules.SelectedItem as Rules;
				//the variants (see the format in the plugin xml)
				comboBoxVariant.Items.Clear();
				textBoxSample.Text = "";
				foreach(Rule v in list.Ruls)
					comboBoxVariant.Items.Add(v);
				// Selecting the first variant raises its change event, which builds the fields and
				// the title before RulesChanged is raised; a set without variants only clears the fields.
				if(list.Ruls.Length > 0)
					comboBoxVariant.SelectedIndex = 0;
				else
					CreateControls();
				// The variant list can only be opened when there is more than one to pick.
				comboBoxVariant.Enabled = list.Ruls.Length > 1;
				if(RulesChanged != null)
					RulesChanged(list.Name);
			}
		}
		
		void comboBoxVariant_SelectedIndexChanged(object sender, EventArgs e)
		{
			CreateControls();
		}
		#endregion

		public event TitleChangedDelegate TitleChanged;
		
		///<summary>
		///Event handler
		///</summary>
		void textBoxTitle_TextChanged(object sender, EventArgs e)
		{
			if(TitleChanged != null)
				TitleChanged(textBoxTitle.Text);
		}
		
		public string	Filename
		{
			get { return filename; }
			set { filename = value; }
		}

		public void SetRule(string rule)
		{
			int	id = -1;
			for(int i = 0; i < comboBoxRules.Items.Count; i++)
			{
				Rules	r = comboBoxRules.Items[i] as Rules;
				if(r.Name == rule)
				{
					id = i;
					break;
				}
			}
			// An unknown name leaves id at -1, which clears the selection without raising
			// RulesChanged.
			comboBoxRules.SelectedIndex = id;
		}

		public void SetValue(string value)
		{
			// While the title box has focus the value is put in at the caret instead of into a
			// field.
			if(textBoxTitle.Focused)
			{
				textBoxTitle.SelectedText = value;
				return;
			}
			foreach(Control c in panelTitle.Controls)
			{
				if(c.GetType() == typeof(TextBox) && c.Focused)
				{
					(c as TextBox).Text = value;
					break;
				}
				if(c.GetType() == typeof(NumericUpDown) && c.Focused)
				{
					int	v;
					bool ret = int.TryParse(value, out v);
					// A number that fails to parse or lies outside the control's range is ignored,
					// and the loop goes on to the next control.
					if(ret && v >= (c as NumericUpDown).Minimum && v <= (c as NumericUpDown).Maximum)
					{
						(c as NumericUpDown).Value = v;
						break;
					}
				}
			}
		}
	}
}
