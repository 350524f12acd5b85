/*
 * A Windows Forms panel that collects the upload profile of one document and uploads the host
 * plug-in's document with it. The profile is the title, a destination space path, tags, metadata
 * and the stamp layout. Init must be called with the plug-in and a connected client first: until
 * then the change handlers and the destination button do nothing, and typed tags are matched
 * against an empty list. Metadata is addressed as "prefix:name" through the prefixes registered
 * with AddNamespace, and Upload needs "cm" among them. GetUploadContext stores the profile and
 * stamp in an XML element, and Upload can later read it from there instead of from the panel.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using System.Xml;

using AlfrescoNetClient;

namespace StandardPlugin
{
  /// <summary>
  /// The plug-in's panel: the title rules, the destination space, the tags and the stamp layout
  /// of the document the host is profiling.
  /// </summary>
  public class UI : UserControl
  {
    /// <summary>
    /// Null until Init. The event handlers check it before calling the plug-in.
    /// </summary>
    private StandardPlugin plugin;
    private AlfrescoNet alf;
    private TitleControl titleControl = new TitleControl();
    private TextBox txtDestination = new TextBox();
    private Button btnDestination = new Button();
    private TextBox txtTags = new TextBox();
    private TextBox txtStamp = new TextBox();
    private ComboBox cmbHorz = new ComboBox();
    private ComboBox cmbVert = new ComboBox();
    private ComboBox cmbFont = new ComboBox();
    private NumericUpDown numOffsetX = new NumericUpDown();
    private NumericUpDown numOffsetY = new NumericUpDown();
    private NumericUpDown numSize = new NumericUpDown();
    private Button btnColor = new Button();
    /// <summary>
    /// Maps a prefix to its model URI. GetMetadata(name) and Upload look prefixes up here.
    /// </summary>
    private Dictionary<string,string> namespaces = new Dictionary<string,string>();
    /// <summary>
    /// Metadata entries created through GetMetadata(name). They are kept until ClearFields, and
    /// Upload sends a copy of them.
    /// </summary>
    private List<MetaData> metadata = new List<MetaData>();
    /// <summary>
    /// The tags known on the server. They are loaded by Init and reloaded by ClearFields, and
    /// GetTags uses them to give typed names their node references.
    /// </summary>
    private ObjectTag[] serverTags = new ObjectTag[0];

    public UI()
    {
      this.Size = new Size(350, 420);
      this.txtDestination.Name = "txtDestination";
      this.btnDestination.Name = "btnDestination";
      this.txtTags.Name = "txtTags";
      this.txtStamp.Name = "txtStamp";
      this.titleControl.Location = new Point(0, 0);
      this.titleControl.TitleChanged += new TitleControl.TitleChangedDelegate(this.titleControl_TitleChanged);
      this.Controls.Add(this.titleControl);

      this.AddLabel("Destination:", 233);
      this.txtDestination.Location = new Point(93, 230);
      this.txtDestination.Size = new Size(215, 20);
      this.txtDestination.TextChanged += new EventHandler(this.txtDestination_TextChanged);
      this.Controls.Add(this.txtDestination);
      this.btnDestination.Text = "...";
      this.btnDestination.Location = new Point(312, 229);
      this.btnDestination.Size = new Size(31, 22);
      this.btnDestination.Click += new EventHandler(this.btnDestination_Click);
      this.Controls.Add(this.btnDestination);

      this.AddLabel("Tags (a;b):", 260);
      this.txtTags.Location = new Point(93, 257);
      this.txtTags.Size = new Size(250, 20);
      this.Controls.Add(this.txtTags);

      GroupBox stampBox = new GroupBox();
      // The caption only lists placeholders; the panel stores the stamp text as typed, without
      // replacing anything.
      stampBox.Text = "Stamp (%Name% %Title% %User% %Date% %Time% %Tags%)";
      stampBox.Location = new Point(3, 285);
      stampBox.Size = new Size(340, 130);
      this.txtStamp.Location = new Point(8, 20);
      this.txtStamp.Size = new Size(324, 20);
      this.cmbHorz.Location = new Point(8, 47);
      this.cmbVert.Location = new Point(115, 47);
      this.cmbFont.Location = new Point(222, 47);
      this.numOffsetX.Location = new Point(8, 75);
      this.numOffsetY.Location = new Point(115, 75);
      this.numSize.Location = new Point(222, 75);
      this.btnColor.Location = new Point(8, 101);
      this.btnColor.Text = "Colour";
      this.btnColor.Click += new EventHandler(this.btnColor_Click);
      foreach (ComboBox c in new ComboBox[] { this.cmbHorz, this.cmbVert, this.cmbFont })
      {
        c.DropDownStyle = ComboBoxStyle.DropDownList;
        c.Size = new Size(100, 21);
        // Both origin boxes list the Stamp.Origin values and the font box lists
        // Stamp.StandardFont. GetStamp casts SelectedItem back to these enums, so it expects an
        // item to be selected, as ShowStamp does.
        foreach (object value in Enum.GetValues(c == this.cmbFont ? typeof(Stamp.StandardFont) : typeof(Stamp.Origin)))
        {
          c.Items.Add(value);
        }
      }
      foreach (NumericUpDown n in new NumericUpDown[] { this.numOffsetX, this.numOffsetY, this.numSize })
      {
        n.Size = new Size(100, 20);
        // Offsets take one decimal from -1000 to 1000, and the size takes whole numbers from 1 to
        // 1000. Assigning a value outside the range makes NumericUpDown throw
        // ArgumentOutOfRangeException.
        n.DecimalPlaces = (n == this.numSize) ? 0 : 1;
        n.Minimum = (n == this.numSize) ? 1 : -1000;
        n.Maximum = 1000;
      }
      stampBox.Controls.AddRange(new Control[] { this.txtStamp, this.cmbHorz, this.cmbVert, this.cmbFont, this.numOffsetX, this.numOffsetY, this.numSize, this.btnColor });
      this.Controls.Add(stampBox);
    }

    /// <summary>
    /// Labels go at x 3 and sit 3 pixels below the top of their text box, for example at 233 beside
    /// the destination box at 230, so the text lines up.
    /// </summary>
    private void AddLabel(string text, int y)
    {
      Label label = new Label();
      label.AutoSize = true;
      label.Text = text;
      label.Location = new Point(3, y);
      this.Controls.Add(label);
    }

    public string TitleDoc
    {
      get { return this.titleControl.Title; }
      set { this.titleControl.Title = value; }
    }

    public string AlfDestination
    {
      get { return this.txtDestination.Text; }
      set { this.txtDestination.Text = value; }
    }

    public void Init(StandardPlugin plugin, AlfrescoNet alf)
    {
      this.plugin = plugin;
      this.alf = alf;
      // The tag list is fetched once here and then reused for every document until ClearFields
      // reloads it.
      this.serverTags = alf.GetAllTags();
    }

    public void AddNamespace(string prefix, string modelUri)
    {
      // Registering the same prefix again replaces its URI.
      this.namespaces[prefix] = modelUri;
    }

    public void SetTitleRules(string xml)
    {
      this.titleControl.SetTitleRules(xml);
    }

    public void SetValue(string value)
    {
      this.titleControl.SetValue(value);
    }

    public void ChangeTitle(string filename)
    {
      this.titleControl.Filename = filename;
    }

    public void Shown()
    {
      this.titleControl.Jump();
    }

    /// <summary>
    /// Clears the title, the tags and the metadata of the last document; the destination stays.
    /// </summary>
    public void ClearFields()
    {
      this.titleControl.Clear();
      this.txtTags.Text = "";
      this.metadata.Clear();
      // Without this reload, tags created by the last upload are missing from serverTags. The next
      // GetTags then gives them no reference, and Upload calls CreateTag for them again.
      if ((this.plugin!=null)&&(this.plugin.refreshTags))
      {
        this.serverTags = this.alf.GetAllTags();
      }
    }

    public bool CheckMandatory()
    {
      // Only the destination and the title are required. Neither is trimmed, so blanks count as
      // given.
      return (this.GetDestination().Length > 0) && (this.TitleDoc.Length > 0);
    }

    public string GetDestination()
    {
      return this.txtDestination.Text;
    }

    /// <summary>
    /// The path plays no part: every document gets the panel's current title.
    /// </summary>
    public string GetDocumentTitle(string documentPath)
    {
      return this.TitleDoc;
    }

    /// <summary>
    /// The document keeps its file name in the repository, as RESTUpload sends it.
    /// </summary>
    public string GetDocumentName(string documentPath)
    {
      return Path.GetFileName(documentPath);
    }

    public MetaData[] GetMetadata()
    {
      return this.metadata.ToArray();
    }

    /// <summary>
    /// Finds the metadata of a "prefix:name"; one not held yet is added with an empty value.
    /// </summary>
    public MetaData GetMetadata(string name)
    {
      // For example, "cm:title" gives "cm" and "title". Only the first two pieces are used. A name
      // without a colon throws IndexOutOfRangeException, and an unregistered prefix throws
      // KeyNotFoundException.
      string[] parts = name.Split(':');
      string model = this.namespaces[parts[0]];
      foreach (MetaData m in this.metadata)
      {
        if ((m.Model==model)&&(m.Name==parts[1]))
        {
          return m;
        }
      }
      // The new entry is kept, so a later lookup of the same name finds it instead of adding a
      // second one.
      MetaData added = new MetaData(parts[1], "", model);
      this.metadata.Add(added);
      return added;
    }

    public ObjectTag[] GetTags()
    {
      return this.GetTags(this.txtTags.Text);
    }

    /// <summary>
    /// The ';'-separated names with the server's references; a name the server does not know has
    /// no reference until the upload creates it.
    /// </summary>
    private ObjectTag[] GetTags(string names)
    {
      List<ObjectTag> tags = new List<ObjectTag>();
      // Empty pieces from ";;" or a trailing ';' are dropped. A piece of only blanks survives the
      // split and becomes an empty name after Trim. For example, "a; b;" gives "a" and "b".
      foreach (string part in names.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
      {
        string name = part.Trim();
        string nodeRef = null;
        foreach (ObjectTag known in this.serverTags)
        {
          // The match ignores case and does not stop at the first hit. If the server holds names
          // differing only in case, the last one's reference is used. The tag keeps the user's
          // spelling.
          if (string.Equals(known.name, name, StringComparison.OrdinalIgnoreCase))
          {
            nodeRef = known.nodeRef;
          }
        }
        tags.Add(new ObjectTag(name, nodeRef));
      }
      return tags.ToArray();
    }

    public void ShowStamp(Stamp stamp)
    {
      this.txtStamp.Text = stamp.Additional;
      this.cmbHorz.SelectedItem = stamp.HorzOrigin;
      this.cmbVert.SelectedItem = stamp.VertOrigin;
      this.cmbFont.SelectedItem = stamp.Font;
      // Offsets are converted from float to decimal. A value beyond the ranges set in the
      // constructor throws.
      this.numOffsetX.Value = (decimal)stamp.Offset.X;
      this.numOffsetY.Value = (decimal)stamp.Offset.Y;
      this.numSize.Value = stamp.TextSize;
      this.btnColor.BackColor = stamp.TextColor;
    }

    public void GetStamp(Stamp stamp)
    {
      stamp.Additional = this.txtStamp.Text;
      stamp.HorzOrigin = (Stamp.Origin)this.cmbHorz.SelectedItem;
      stamp.VertOrigin = (Stamp.Origin)this.cmbVert.SelectedItem;
      stamp.Font = (Stamp.StandardFont)this.cmbFont.SelectedItem;
      // The decimal values go back to float. The size has no decimal places, so the int cast loses
      // nothing.
      stamp.Offset = new PointF((float)this.numOffsetX.Value, (float)this.numOffsetY.Value);
      stamp.TextSize = (int)this.numSize.Value;
      // The colour is held only as the button's back colour, which btnColor_Click sets.
      stamp.TextColor = this.btnColor.BackColor;
    }

    /// <summary>
    /// Writes what Upload(context) and StampDocument read back: the profile as attributes and
    /// metadata children, and the stamp layout as the "stamp" child.
    /// </summary>
    public void GetUploadContext(XmlElement uploadContext, string documentPath, Stamp stamp)
    {
      XmlDocument doc = uploadContext.OwnerDocument;
      uploadContext.SetAttribute("destination", this.GetDestination());
      uploadContext.SetAttribute("title", this.GetDocumentTitle(documentPath));
      uploadContext.SetAttribute("name", this.GetDocumentName(documentPath));
      // The tags are stored as raw text. Upload resolves them against serverTags again when it
      // reads the context.
      uploadContext.SetAttribute("tags", this.txtTags.Text);
      foreach (MetaData m in this.metadata)
      {
        XmlElement meta = doc.CreateElement("metadata");
        meta.SetAttribute("model", m.Model);
        meta.SetAttribute("name", m.Name);
        // Value is written through ToString, so Upload reads every value back as a string.
        meta.SetAttribute("value", m.Value.ToString());
        uploadContext.AppendChild(meta);
      }
      XmlElement s = doc.CreateElement("stamp");
      s.SetAttribute("text", stamp.Additional);
      s.SetAttribute("horz-origin", stamp.HorzOrigin.ToString());
      s.SetAttribute("vert-origin", stamp.VertOrigin.ToString());
      // float.ToString uses the current culture, so 2.5 is written as "2,5" where the comma is the
      // decimal separator. Whatever parses it needs the same culture.
      s.SetAttribute("offset-x", stamp.Offset.X.ToString());
      s.SetAttribute("offset-y", stamp.Offset.Y.ToString());
      // The colour is written as decimal R,G,B, for example pure red as "255,0,0". Alpha is not
      // written.
      s.SetAttribute("color", stamp.TextColor.R + "," + stamp.TextColor.G + "," + stamp.TextColor.B);
      s.SetAttribute("font", stamp.Font.ToString());
      s.SetAttribute("fsize", stamp.TextSize.ToString());
      uploadContext.AppendChild(s);
    }

    /// <summary>
    /// Uploads the plug-in's document into the destination space with its title, metadata and
    /// tags, taken from the context when one is given, else from the panel. Returns the new
    /// document's node reference.
    /// </summary>
    public string Upload(XmlElement uploadContext)
    {
      string destination = this.GetDestination();
      string title = this.TitleDoc;
      ObjectTag[] tags = this.GetTags();
      // A copy, so the title entry added below never ends up in the panel's own list, and repeated
      // uploads do not pile up title entries.
      List<MetaData> meta = new List<MetaData>(this.metadata);
      // With a context, the destination, title, tags and metadata all come from it. The context's
      // metadata children replace the panel's entries completely.
      if (uploadContext!=null)
      {
        destination = uploadContext.GetAttribute("destination");
        title = uploadContext.GetAttribute("title");
        tags = this.GetTags(uploadContext.GetAttribute("tags"));
        meta.Clear();
        foreach (XmlElement m in uploadContext.GetElementsByTagName("metadata"))
        {
          meta.Add(new MetaData(m.GetAttribute("name"), m.GetAttribute("value"), m.GetAttribute("model")));
        }
      }
      // The destination is a folder path in the form that GetFolderPath returns, as the
      // destination browser fills it.
      SpaceNode space = this.alf.SpaceFromPath(destination);
      DocumentNode doc = space.RESTUpload(this.plugin.DocumentPath, "cm:content", this.plugin.GetLanguage(), this.plugin.GetThumbnails());
      // The title is sent as "title" in the model registered for "cm". It is appended after all
      // other entries.
      meta.Add(new MetaData("title", title, this.namespaces["cm"]));
      doc.SetMetadata(meta.ToArray());
      if (tags.Length > 0)
      {
        foreach (ObjectTag tag in tags)
        {
          // GetTags builds new ObjectTag objects, so filling in a reference here does not change
          // serverTags.
          if (tag.nodeRef==null)
          {
            // CreateTag returns an id, and the store prefix turns it into a full node reference,
            // the same form as this method's result.
            tag.nodeRef = "workspace://SpacesStore/" + this.alf.CreateTag(tag.name);
          }
        }
        doc.SetTags(tags);
      }
      // The result is the store prefix followed by the new document's uuid.
      return "workspace://SpacesStore/" + doc.reference.uuid;
    }

    /// <summary>
    /// A title change lets the plug-in react to the new text and then check whether upload can be
    /// enabled. Before Init it does nothing.
    /// </summary>
    private void titleControl_TitleChanged(string title)
    {
      if (this.plugin!=null)
      {
        this.plugin.StringChangedIntern();
        this.plugin.EnableUploadIntern();
      }
    }

    private void txtDestination_TextChanged(object sender, EventArgs e)
    {
      if (this.plugin!=null)
      {
        this.plugin.EnableUploadIntern();
      }
    }

    private void btnDestination_Click(object sender, EventArgs e)
    {
      // The plug-in and its client are set by Init, after a successful connect.
      if (this.plugin==null)
      {
        return;
      }
      // The tree form gets the client, the stored connection settings and the current destination
      // as its starting point.
      using (AlfrescoTreeForm form = new AlfrescoTreeForm(this.alf, this.plugin.IfrescoSettings.Url, this.plugin.IfrescoSettings.User, this.plugin.IfrescoSettings.Password, this.GetDestination(), this.plugin))
      {
        // Only OK with a folder chosen replaces the text. The change then raises TextChanged,
        // which lets the plug-in check whether upload can be enabled.
        if ((form.ShowDialog(this)==DialogResult.OK)&&(form.DestinationFolder!=null))
        {
          this.txtDestination.Text = form.DestinationFolder.GetFolderPath();
        }
      }
    }

    private void btnColor_Click(object sender, EventArgs e)
    {
      using (ColorDialog dialog = new ColorDialog())
      {
        // The dialog opens on the current colour. Cancelling keeps that colour.
        dialog.Color = this.btnColor.BackColor;
        if (dialog.ShowDialog(this)==DialogResult.OK)
        {
          this.btnColor.BackColor = dialog.Color;
        }
      }
    }
  }
}
