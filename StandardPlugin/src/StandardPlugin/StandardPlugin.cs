/*
 * Collects a document's repository destination, title, metadata and tags through a lazily built UI
 * control, stamps templated text onto the first page of a PDF and uploads it through an
 * AlfrescoNet client. StandardPlugin is the host-facing facade: most calls run InitUI first, which
 * creates the UI and a Stamp whose settings are loaded from the current user's registry. Connect
 * must run before an upload because it builds the client and hands it to the UI. Upload and
 * GetUploadContext reset the per-document counter that the DocumentPath setter uses. Stamp
 * settings are written back to the registry by End, StampDocument and GetUploadContext, and plugin
 * settings go to the host's XML.
 */
using System;
using System.IO;
using System.Xml;
using System.Reflection;

using System.Drawing;
using System.Windows.Forms;

using PluginInterface;
using MSG2AlfrescoAddIn;
using AlfrescoNetClient;

using GdPicture9;

namespace StandardPlugin
{
  /// <summary>
  /// Implements the host's plugin interface by delegating field, metadata and upload work to the UI
  /// control and PDF stamping to Stamp. It keeps connection state, settings paths and a
  /// per-document counter between calls.
  /// </summary>
  public class StandardPlugin : SplitRenPluginInterface
  {
    /// <summary>
    /// Created only by InitUI. Null until the first call that needs it; Upload() without a context
    /// does not create it.
    /// </summary>
    private UI ui;
    /// <summary>
    /// Created and loaded from the registry in InitUI. SetStampParams assumes InitUI has already
    /// run.
    /// </summary>
    private Stamp stamp;
    /// <summary>
    /// Replaced and disposed on every Connect. It stays non-null even when the server login fails.
    /// </summary>
    private AlfrescoNet alf;
    private ifrescoSettings login = new ifrescoSettings();
    private Settings settings = new Settings();

    /// <summary>
    /// Copied from the settings control in HideSettings and saved to XML as "True"/"False".
    /// </summary>
    public bool   refreshTags = true;
    private bool isConnected;
    /// <summary>
    /// Counts DocumentPath assignments since the last upload or GetUploadContext. Only the first
    /// assignment, count 0, retitles the UI and re-evaluates upload readiness.
    /// </summary>
    private int dpcount;

    private string documentPath = "";
    private string thumbnails = "";
    /// <summary>
    /// An empty value or a missing file makes SetTitleRules and ShowSettings write the built-in
    /// rules to the common application data folder and use that path.
    /// </summary>
    private string titleRulesFile = "";
    private string locale="";

    /// <summary>
    /// When set, StampDocument takes the stamp text and layout from its "stamp" child element
    /// instead of from the UI. Upload(XmlElement) sets it.
    /// </summary>
    public XmlElement UploadContext { get; set; }

    public void SetConnect(bool connected)
    {
      this.isConnected = connected;
    }

    public Settings Settings
    {
      get
      {
        return this.settings;
      }
    }

    /// <summary>
    /// Idempotent lazy setup. The early return keeps the existing UI, stamp and counter, so only
    /// the first call resets dpcount and reloads the stamp from the registry. A malformed registry
    /// value makes Stamp.Load throw out of here.
    /// </summary>
    private void InitUI()
    {
      if (this.ui!=null)
      {
        return;
      }
      this.dpcount = 0;
      this.ui = new UI();
      this.stamp = new Stamp();
      this.stamp.Load();
      this.ui.ShowStamp(this.stamp);
      this.ui.Visible = false;
      // Registers the "cm" prefix for the repository's content model namespace so the UI can
      // resolve prefixed property names.
      this.ui.AddNamespace("cm","http://www.alfresco.org/model/content/1.0");
      this.ui.TitleDoc = "";
    }

    public StandardPlugin()
    {
    }

    #region ISimplePluginInterface Members
    public bool CanClearFields()
    {
      return true;
    }

    public bool CanCreateFolders()
    {
      return true;
    }

    public bool CanKeepMetadata()
    {
      return true;
    }

    public bool CanOCRProfilling()
    {
      return true;
    }

    public void ClearFields()
    {
      this.InitUI();
      this.ui.ClearFields();
    }

    /// <summary>
    /// Any exception is caught and shown through Utils.DisplayError, leaving isConnected false. A
    /// rejected login returns quietly with isConnected false and no message.
    /// </summary>
    public void Connect()
    {
      try
      {
        TxtAutoControl.plugin = this;
        this.InitUI();
        this.ui.Cursor = Cursors.WaitCursor;

        // Releases the previous client before replacing it, so repeated Connect calls do not leave
        // open clients.
        if (this.alf!=null)
        {
          this.alf.Dispose();
        }
        this.alf = new AlfrescoNet();
        this.alf.IsValid = false;
        if (!this.alf.Connect(this.IfrescoSettings.Url,this.IfrescoSettings.User,this.IfrescoSettings.Password))
        {
          this.ui.Cursor = Cursors.Default;
          this.isConnected = false;
          return;
        }

        // Credentials are copied onto the client only after a successful login, and then the title
        // rules and UI are initialised against it.
        this.alf.EndPoint = this.IfrescoSettings.Url;
        this.alf.UserName = this.IfrescoSettings.User;
        this.alf.Password = this.IfrescoSettings.Password;

        this.SetTitleRules();

        this.ui.Init(this,this.alf);
        this.isConnected = true;
        this.ui.Cursor = Cursors.Default;
      }
      catch (Exception ex)
      {
        this.ui.Cursor = Cursors.Default;
        this.isConnected = false;
        Utils.DisplayError("",ex);
      }
    }

    public event EventHandler EnableUpload;

    public string DocumentPath
    {
      get { return this.documentPath; }
      // Only the first path after a reset changes the title and re-evaluates upload readiness. For
      // example, setting "C:\scan\a.pdf" then "C:\scan\b.pdf" titles the UI "a", and the second
      // set just increments dpcount to 2.
      set
      {
        this.documentPath = value;
        this.InitUI();
        if (this.dpcount==0)
        {
          this.ui.ChangeTitle(Path.GetFileNameWithoutExtension(this.documentPath));
          this.EnableUploadIntern();
        }
        this.dpcount++;
      }
    }

    /// <summary>
    /// Signals readiness through the event argument. Subscribers get null EventArgs when mandatory
    /// UI fields are missing or no document path is set, and a real EventArgs instance only when
    /// both are satisfied.
    /// </summary>
    internal void EnableUploadIntern()
    {
      this.InitUI();
      if (this.EnableUpload!=null)
      {
        EventArgs e = null;
        if (this.ui.CheckMandatory() && this.documentPath.Length > 0)
        {
          e = new EventArgs();
        }
        this.EnableUpload(null,e);
      }
    }

    /// <summary>
    /// Removing every control from the parent detaches the UI as well as anything else the host put
    /// there.
    /// </summary>
    public void HideUI()
    {
      this.InitUI();
      if (this.ui!=null)
      {
        if (this.ui.Parent!=null)
        {
          this.ui.Parent.Controls.Clear();
        }
        this.ui.Visible = false;
      }
    }

    public bool EditBatchProfile(XmlElement uploadContext,int x,int y)
    {
      return false;
    }

    public string GetCustomString()
    {
      return "";
    }

    public string GetDestination(string documentPath)
    {
      this.InitUI();
      return this.ui.GetDestination();
    }

    public string GetDocumentTitle(string documentPath)
    {
      this.InitUI();
      return this.ui.GetDocumentTitle(documentPath);
    }

    /// <summary>
    /// Extensions are lowercase and carry no leading dot.
    /// </summary>
    public string[] GetExtensions()
    {
      return new string[] {"pdf","tif","tiff","jpeg","jpg","png","bmp"};
    }

    public MetaData[] GetMetadata(string documentPath)
    {
      this.InitUI();
      return this.ui.GetMetadata();
    }

    public object GetMetadataValue(string name)
    {
      this.InitUI();
      return this.ui.GetMetadata(name).Value;
    }

    public Control GetParentControl()
    {
      this.InitUI();
      return this.ui.Parent;
    }

    public ObjectTag[] GetTags()
    {
      this.InitUI();
      return this.ui.GetTags();
    }

    public string GetThumbnails()
    {
      return this.thumbnails;
    }

    public void GetUploadContext(XmlElement uploadContext)
    {
      this.InitUI();
      this.ui.GetStamp(this.stamp);
      this.stamp.Save();
      this.ui.GetUploadContext(uploadContext,this.documentPath,this.stamp);
      this.dpcount = 0;
    }

    /// <summary>
    /// Joins the UI's destination and the file name with a forward slash. For example, destination
    /// "/Docs/Scans" and path "C:\in\x.pdf" give "/Docs/Scans/x.pdf".
    /// </summary>
    public string GetUploadPath(string documentPath)
    {
      return this.GetDestination(documentPath)+@"/"+Path.GetFileName(documentPath);
    }

    /// <summary>
    /// Appends one rules element with the given name attribute, holding a single rule with an empty
    /// label and the given definition and sample.
    /// </summary>
    private static void AddRule(XmlDocument doc, XmlElement collection, string name, string definition, string sample)
    {
      XmlElement rules = doc.CreateElement("rules");
      XmlAttribute ruleset = doc.CreateAttribute("name");
      ruleset.Value = name;
      rules.Attributes.Append(ruleset);

      XmlElement rule = doc.CreateElement("rule");

      XmlAttribute label = doc.CreateAttribute("label");
      label.Value = "";
      rule.Attributes.Append(label);

      XmlAttribute def = doc.CreateAttribute("definition");
      def.Value = definition;
      rule.Attributes.Append(def);

      XmlAttribute sam = doc.CreateAttribute("sample");
      sam.Value = sample;
      rule.Attributes.Append(sam);

      rules.AppendChild(rule);
      collection.AppendChild(rules);
    }

    /// <summary>
    /// Builds one rule per label. The definitions and samples arrays are indexed by the same i, so
    /// each must be at least as long as labels or an IndexOutOfRangeException is thrown.
    /// </summary>
    private static void AddRule(XmlDocument doc, XmlElement collection, string name, string[] labels,string[] definitions, string[] samples)
    {
      XmlElement rules = doc.CreateElement("rules");
      XmlAttribute ruleset = doc.CreateAttribute("name");
      ruleset.Value = name;
      rules.Attributes.Append(ruleset);

      for (int i = 0; i < labels.Length; i++)
      {
        XmlElement rule = doc.CreateElement("rule");

        XmlAttribute label = doc.CreateAttribute("label");
        label.Value = labels[i];
        rule.Attributes.Append(label);

        XmlAttribute def = doc.CreateAttribute("definition");
        def.Value = definitions[i];
        rule.Attributes.Append(def);

        XmlAttribute sample = doc.CreateAttribute("sample");
        sample.Value = samples[i];
        rule.Attributes.Append(sample);

        rules.AppendChild(rule);
      }
      collection.AppendChild(rules);
    }

    /// <summary>
    /// If no rules file is configured or it does not exist, writes the embedded default rules under
    /// CommonApplicationData\StandardPlugin and points both the field and the settings control at
    /// it. Write failures are swallowed, so the read at the end then throws and Connect's catch
    /// reports it.
    /// </summary>
    private void SetTitleRules()
    {
      if ((this.titleRulesFile=="")||(!File.Exists(this.titleRulesFile)))
      {
        string rules = Properties.Resources.titlerules_StandardPlugin;
        string folder = System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData) + @"\StandardPlugin";
        if (!System.IO.Directory.Exists(folder))
        {
          System.IO.Directory.CreateDirectory(folder);
        }
        string pathname = System.IO.Path.Combine(folder, "titlerules_StandardPlugin.xml");
        try
        {
          File.WriteAllText(pathname,rules);
        } catch {}
        this.titleRulesFile = pathname;
        this.settings.TitleRulesFile = pathname;
      }
      this.InitUI();
      this.ui.SetTitleRules(File.ReadAllText(this.titleRulesFile));
    }

    /// <summary>
    /// Overwrites the layout fields of the stamp created by InitUI. The additional text is left
    /// untouched.
    /// </summary>
    public void SetStampParams(Stamp.Origin horzOrigin, Stamp.Origin vertOrigin, PointF offset, int textSize, Color textColor, Stamp.StandardFont font)
    {
      this.stamp.HorzOrigin = horzOrigin;
      this.stamp.VertOrigin = vertOrigin;
      this.stamp.Offset = offset;
      this.stamp.TextSize = textSize;
      this.stamp.TextColor = textColor;
      this.stamp.Font = font;
    }

    /// <summary>
    /// Builds the stamp text, fills in its placeholders, picks the layout and stamps page one. With
    /// an UploadContext that has no "stamp" element, the text stays empty, because the text
    /// argument is used only when UploadContext is null.
    /// </summary>
    public void StampDocument(string documentPath, string text)
    {
      this.InitUI();
      string stampText = "";
      if (this.UploadContext!=null)
      {
        if (this.UploadContext["stamp"]!=null)
        {
          // Also stores the context text in Additional, so the Save call at the end writes it to
          // the registry as the new default.
          this.stamp.Additional = this.UploadContext["stamp"].Attributes["text"].Value;
          stampText = this.stamp.Additional;
        }
      } else
      {
        stampText = text;
      }
      stampText = stampText.Replace("%Name%",Path.GetFileNameWithoutExtension(this.ui.GetDocumentName(documentPath)));
      stampText = stampText.Replace("%Title%",this.ui.GetDocumentTitle(documentPath));
      stampText = stampText.Replace("%User%",System.Environment.UserName);
      stampText = stampText.Replace("%Date%",DateTime.Now.ToShortDateString());
      // Components are not zero-padded: 9 hours, 5 minutes and 3 seconds give "9:5:3".
      stampText = stampText.Replace("%Time%",DateTime.Now.TimeOfDay.Hours.ToString()+":"+DateTime.Now.TimeOfDay.Minutes.ToString()+":"+DateTime.Now.TimeOfDay.Seconds.ToString());

      ObjectTag[] tags = this.ui.GetTags();
      string tagstring = "";
      if ((tags!=null)&&(tags.Length>0))
      {
        foreach (ObjectTag tag in tags)
        {
          // Tags "a" and "b" build "| a | b ", and TrimStart then removes the leading bar, leaving
          // " a | b " for %Tags%.
          tagstring = tagstring + "| " + tag.name + " ";
        }
        tagstring = tagstring.TrimStart('|');
      }
      stampText = stampText.Replace("%Tags%",tagstring);

      this.stamp.Text = stampText;

      if (this.UploadContext!=null)
      {
        try
        {
          if (this.UploadContext["stamp"]!=null)
          {
            // Every layout attribute must be present and parse. The first failure is swallowed by
            // the catch, keeping the values already assigned plus the previous values for the
            // rest.
            this.stamp.HorzOrigin = (Stamp.Origin)Enum.Parse(typeof(Stamp.Origin),UploadContext["stamp"].Attributes["horz-origin"].Value);
            this.stamp.VertOrigin = (Stamp.Origin)Enum.Parse(typeof(Stamp.Origin),UploadContext["stamp"].Attributes["vert-origin"].Value);
            this.stamp.Offset = new PointF(float.Parse(UploadContext["stamp"].Attributes["offset-x"].Value),float.Parse(UploadContext["stamp"].Attributes["offset-y"].Value));
            string[] values = UploadContext["stamp"].Attributes["color"].Value.Split(',');
            this.stamp.TextColor = Color.FromArgb(int.Parse(values[0]),int.Parse(values[1]),int.Parse(values[2]));
            this.stamp.Font = (Stamp.StandardFont)Enum.Parse(typeof(Stamp.StandardFont),UploadContext["stamp"].Attributes["font"].Value);
            this.stamp.TextSize = int.Parse(UploadContext["stamp"].Attributes["fsize"].Value);
          }
        }  catch {}
      } else
      {
        this.ui.GetStamp(this.stamp);
      }

      // Stamps and saves the PDF in place, then persists the stamp settings, including any
      // context-supplied text, to the registry.
      this.stamp.StampPdf(documentPath);
      this.stamp.Save();
    }

    /// <summary>
    /// Copies the UI's stamp choices into the stamp and writes them to the registry.
    /// SaveSettingsToXml calls this as its last step.
    /// </summary>
    public void End()
    {
      this.InitUI();
      this.ui.GetStamp(this.stamp);
      this.stamp.Save();
    }

    public bool HasSettings()
    {
      return true;
    }

    /// <summary>
    /// Edits in the settings control take effect in the plugin only here, when the control is
    /// hidden, and are saved to XML on the next SaveSettingsToXml.
    /// </summary>
    public void HideSettings()
    {
      this.titleRulesFile = this.settings.TitleRulesFile;
      this.refreshTags = this.settings.RefreshTags;
      if ((this.settings.Parent!=null)&&(this.settings.Parent.Controls.Contains(this.settings)))
      {
        this.settings.Parent.Controls.Remove(this.settings);
      }
    }

    public ifrescoSettings IfrescoSettings
    {
      set
      {
        this.login = value;
      }
      get
      {
        return this.login;
      }
    }

    public bool IsConnected
    {
      get
      {
        return this.isConnected;
      }
    }


    /// <summary>
    /// True as soon as Connect has created a client, even if that client's login then failed;
    /// IsConnected reports the login result.
    /// </summary>
    public bool IsInitialized()
    {
      return (this.alf!=null);
    }

    /// <summary>
    /// Treats the UI as visible only when it is the first child of a parent; being attached at
    /// another index counts as hidden.
    /// </summary>
    public bool IsUIVisible()
    {
      if (this.ui==null)
      {
        return false;
      }
      if (this.ui.Parent==null)
      {
        return false;
      }
      if (this.ui.Parent.Controls.Count==0)
      {
        return false;
      }
      if (this.ui.Parent.Controls[0]!=this.ui)
      {
        return false;
      }
      return true;
    }

    /// <summary>
    /// XORs each character with the password character at the same position modulo its length. With
    /// a 3-character password, text index 4 uses password[1]. An empty password returns an empty
    /// string. Applying it twice with the same password restores the text.
    /// </summary>
    internal static string Crypt(string text,string password)
    {
      string res = "";
      int l = password.Length;
      if (l>0)
      {
        for(int i=0;i<text.Length;i++)
        {
          res=res+(char)(text[i]^password[i%l]);
        }
      }
      return res;
    }

    public string PluginName
    {
      get
      {
        // The assembly file name without "Plugin" names this plugin's registry keys. For example,
        // "StandardPlugin.dll" gives "Standard".
        Uri uri = new Uri(System.Reflection.Assembly.GetExecutingAssembly().GetName().CodeBase);
        string name = Path.GetFileNameWithoutExtension(uri.LocalPath).Replace("Plugin","");
        return name;
      }
    }

    public void PrepareDocument(string documentPath, object data)
    {
      // Uses data.ToString() as the stamp text, which StampDocument applies only when no
      // UploadContext is set.
      this.StampDocument(documentPath, data.ToString());
    }

    /// <summary>
    /// Finds or creates the "standard-plugin" child, lets the login settings write themselves into
    /// it, then sets the title-rules and refreshTags attributes, reusing existing attributes so
    /// repeated saves do not duplicate them.
    /// </summary>
    public void SaveSettingsToXml(XmlElement parentElement)
    {
      XmlElement element = parentElement["standard-plugin"];
      if (element == null)
      {
        element = parentElement.OwnerDocument.CreateElement("standard-plugin");
        parentElement.AppendChild(element);
      }
      this.login.SaveXml(element);
      XmlAttribute titleRulesAttribute = element.Attributes["titlerules-file"];
      if (titleRulesAttribute == null)
      {
        titleRulesAttribute = parentElement.OwnerDocument.CreateAttribute("titlerules-file");
        element.Attributes.Append(titleRulesAttribute);
      }
      titleRulesAttribute.Value = this.titleRulesFile;
      XmlAttribute refreshTagsAttribute = element.Attributes["refreshTags"];
      if (refreshTagsAttribute == null)
      {
        refreshTagsAttribute = parentElement.OwnerDocument.CreateAttribute("refreshTags");
        element.Attributes.Append(refreshTagsAttribute);
      }
      refreshTagsAttribute.Value = this.refreshTags.ToString();
      this.End();
    }

    /// <summary>
    /// A missing "standard-plugin" element leaves the current settings as they are. bool.Parse
    /// accepts "True"/"False" in any case and throws on anything else.
    /// </summary>
    public void LoadSettingsFromXml(XmlElement parentElement)
    {
      XmlElement element = parentElement["standard-plugin"];
      if (element != null)
      {
        login.LoadXml(element);
        XmlAttribute titleRulesAttribute = element.Attributes["titlerules-file"];
        if (titleRulesAttribute!=null)
        {
          this.titleRulesFile = titleRulesAttribute.Value;
        }
        XmlAttribute refreshTagsAttribute = element.Attributes["refreshTags"];
        if (refreshTagsAttribute!=null)
        {
          this.refreshTags = bool.Parse(refreshTagsAttribute.Value);
        }
      }
    }

    public void SetCustomData(string name, object value)
    {
      // Only the "value" name is acted on. A value that is not a string or is empty is ignored
      // instead of being passed to the UI.
      if ((name == "value")&&((value as string).Length>0))
      {
        this.InitUI();
        this.ui.SetValue(value as string);
      }
    }

    public void SetCustomString(string custom)
    {
    }

    public string GetLanguage()
    {
      // Converts culture tags to underscore form, so "de-AT" becomes "de_AT".
      return locale.Replace('-','_');
    }

    public void SetLanguage(string locale)
    {
      this.locale = locale;
    }

    public void SetMetadataValue(string name, object val)
    {
      this.InitUI();
      this.ui.GetMetadata(name).Value = val;
    }

    public void SetThumbnails(string options)
    {
      this.thumbnails = options;
    }

    /// <summary>
    /// Makes sure a title-rules file exists the same way SetTitleRules does, then hands the current
    /// rules path and refreshTags to the settings control and docks it into the parent.
    /// </summary>
    public void ShowSettings(Control parent)
    {
      if ((this.titleRulesFile=="")||(!File.Exists(this.titleRulesFile)))
      {
        string rules = Properties.Resources.titlerules_StandardPlugin;
        string folder = System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData) + @"\StandardPlugin";
        if (!System.IO.Directory.Exists(folder))
        {
          System.IO.Directory.CreateDirectory(folder);
        }
        string pathname = System.IO.Path.Combine(folder, "titlerules_StandardPlugin.xml");
        try
        {
          File.WriteAllText(pathname,rules);
        } catch {}
        this.titleRulesFile = pathname;
      }
      this.settings.RefreshTags = this.refreshTags;
      this.settings.TitleRulesFile = this.titleRulesFile;
      this.settings.Dock = DockStyle.Fill;
      parent.Controls.Add(this.settings);
      this.settings.Visible = true;
      this.settings.Refresh();
    }

    /// <summary>
    /// Docks the UI into the parent, restores the last destination from this plugin's "Upload"
    /// registry key (created if absent, empty by default), and then re-evaluates upload readiness.
    /// </summary>
    public void ShowUI(Control parent)
    {
      this.InitUI();
      this.ui.Dock = DockStyle.Fill;
      parent.Controls.Add(this.ui);
      this.ui.Visible = true;
      this.ui.Refresh();


      Uri uri = new Uri(System.Reflection.Assembly.GetExecutingAssembly().GetName().CodeBase);
      string name = Path.GetFileNameWithoutExtension(uri.LocalPath).Replace("Plugin","");

      using (Microsoft.Win32.RegistryKey key = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(@"SOFTWARE\GalviVel\ifresco Profiler\" + name + @"\Upload"))
      {
        this.ui.AlfDestination = (string)key.GetValue("AlfrescoDestination","");
        key.Close();
      }

      this.EnableUploadIntern();
    }

    public void Shown()
    {
      this.InitUI();
      this.ui.Shown();
    }

    public event EventHandler StringChanged;

    //  hide ISplitRenPlugin's event
    event EventHandler SplitRenPluginInterface.StringChanged
    {
      add
      {
        // The first subscriber is stored as given, so removing that same handler later detaches it.
        if (StringChanged!=null) lock (StringChanged) { this.StringChanged += value;}
        else this.StringChanged = value;
      }
      remove
      {
        if (StringChanged!=null)  lock (StringChanged) { this.StringChanged -= value;}
      }
    }

    /// <summary>
    /// Raises StringChanged with a null sender and fresh EventArgs, and does nothing when there are
    /// no subscribers.
    /// </summary>
    internal void StringChangedIntern()
    {
      if (StringChanged!=null)
      {
        this.StringChanged(null,new EventArgs());
      }
    }

    /// <summary>
    /// Sets UploadContext before uploading so that a later StampDocument uses the context's stamp
    /// element. Any exception becomes a null return, and dpcount is reset on both paths so the next
    /// DocumentPath retitles the UI.
    /// </summary>
    public string Upload(XmlElement uploadContext)
    {
      try
      {
        this.InitUI();
        this.UploadContext = uploadContext;
        string nodeRef = this.ui.Upload(uploadContext);
        this.dpcount = 0;
        return nodeRef;
      } catch {}
      this.dpcount = 0;
      return null;
    }

    /// <summary>
    /// Uploads with no context and leaves UploadContext unchanged. It relies on InitUI having
    /// already run.
    /// </summary>
    public string Upload()
    {
      try
      {
        string nodeRef = this.ui.Upload(null);
        this.dpcount = 0;
        return nodeRef;
      } catch {}
      this.dpcount = 0;
      return null;
    }
    #endregion
  }

  /// <summary>
  /// Holds the stamp text and layout, persists them under the plugin's "Stamp" registry key and
  /// draws the text onto the first page of a PDF with GdPicture. Offsets are in millimetres.
  /// </summary>
  public class Stamp
  {
    public string Additional
    {
      get
      {
        return this.additional;
      }
      set
      {
        this.additional = value;
      }
    }
    private string additional = "";
    private string text = "";

    /// <summary>
    /// Write-only: StampDocument sets the resolved text here and StampPdf draws it. Unlike
    /// Additional, it is not saved to the registry.
    /// </summary>
    public string Text
    {
      set { this.text = value; }
    }

    private PointF offset = PointF.Empty;
    
    public PointF Offset
    {
      get { return this.offset; }
      set { this.offset = value; }
    }

    private int textSize = 10;

    public int TextSize
    {
      get { return this.textSize;  }
      set { this.textSize = value; }
    }


    private StandardFont font = StandardFont.Helvetica;

    public StandardFont Font
    {
      get { return this.font; }
      set { this.font = value; }
    }

    private Color textColor = Color.Black;

    public Color TextColor
    {
      get { return this.textColor; }
      set { this.textColor = value; }
    }

    /// <summary>
    /// Defaults to near (0) until Load runs; Load's own default for a missing registry value is
    /// far.
    /// </summary>
    private Origin horzOrigin;

    public Origin HorzOrigin
    {
      get { return this.horzOrigin; }
      set { this.horzOrigin = value; }
    }

    private Origin vertOrigin = Origin.far;

    public Origin VertOrigin
    {
      get { return this.vertOrigin; }
      set { this.vertOrigin = value; }
    }


    /// <summary>
    /// Does nothing if the PDF fails to load. Otherwise it works in millimetres from the
    /// bottom-left corner of page one. The page size is converted from points, so 595 points
    /// becomes 595 / 72 × 25.4 ≈ 209.9 mm.
    /// </summary>
    public void StampPdf(string pdfPath)
    {
      GdPicturePDF oPDF = new GdPicturePDF();
      LicenseManager oLicenseManager = new LicenseManager();
      oLicenseManager.RegisterKEY("YOUR_GDPICTURE_LICENSE_KEY");
      GdPictureStatus status = oPDF.LoadFromFile(pdfPath, true);
      if (status == GdPictureStatus.OK)
      {
        oPDF.SelectPage(1);
        oPDF.SetMeasurementUnit(PdfMeasurementUnit.PdfMeasurementUnitMillimeter);
        oPDF.SetOrigin(PdfOrigin.PdfOriginBottomLeft);
        int rotation = oPDF.GetPageRotation();
        float width = oPDF.GetPageWidth() / 72 * 25.4F;
        float height = oPDF.GetPageHeight() / 72 * 25.4F;

        string f = oPDF.AddStandardFont((PdfStandardFont)this.font);
        string t = text;

        // Text width and height are measured in the chosen font and size, so the right and centre
        // alignments below account for the stamp's own extent.
        float w = oPDF.GetTextWidth(f, this.textSize, t);
        float h = oPDF.GetTextHeight(f, this.textSize);

        // For pages rotated 90 or 270 degrees, the width and height are swapped so that the layout
        // below is computed in the page's visual orientation.
        if ((rotation == 90) || (rotation == 270))
        {
          float tmp = width;
          width = height;
          height = tmp;
        }

        float posX = 0F;
        float posY = 0F;

        if (this.horzOrigin==Origin.near)
        {
          posX = this.offset.X;
        }
        if (this.horzOrigin==Origin.center)
        {
          posX = width / 2 - w / 2 + this.offset.X;
        }
        // Far measures the offset from the right edge. For example, width 210, text width 50 and
        // offset 10 give posX = 150.
        if (this.horzOrigin==Origin.far)
        {
          posX = width - w - this.offset.X;
        }

        // With a bottom-left origin, vertical near means the top edge. For example, height 297,
        // text height 6 and offset 10 give 297 − 6 − 10 + 2 = 283. The added h/3 moves the
        // baseline up by a third of the text height.
        if (this.vertOrigin==Origin.near)
        {
          posY = height - h - this.offset.Y + h / 3;
        }
        if (this.vertOrigin == Origin.center)
        {
          posY = height / 2 - h / 2 - this.offset.Y + h / 3;
        }
        // Far places the text near the bottom. For example, offset 10 and text height 6 give posY
        // = 12.
        if (this.vertOrigin==Origin.far)
        {
          posY = this.offset.Y + h / 3;
        }

        oPDF.SetTextMode(PdfTextMode.PdfTextModeFill);
        oPDF.SetTextSize(this.textSize);
        oPDF.SetLineColor(this.textColor);
        oPDF.SetFillColor(this.textColor);
        // Maps the visual-orientation position back to page coordinates for each rotation and
        // draws the text rotated to match. Any other rotation value is drawn unrotated at the
        // computed position.
        if (rotation==90)
        {
          oPDF.DrawRotatedText(f, height - posY, posX , t, rotation);
        }
        else
        {
          if (rotation == 180)
          {
            oPDF.DrawRotatedText(f, width - posX, height - posY, t, rotation);
          }
          else
          {
            if (rotation == 270)
            {
              oPDF.DrawRotatedText(f, posY, width - posX, t, rotation);
            }
            else
            {
              oPDF.DrawText(f, posX, posY, t);
            }
          }
        }
        oPDF.SaveToFile(pdfPath);
        oPDF.CloseDocument();
      }
    }

    /// <summary>
    /// Reads each value with a default when it is absent, creating the key if needed. A malformed
    /// stored value makes Enum.Parse, float.Parse or int.Parse throw.
    /// </summary>
    public void Load()
    {
      Uri uri = new Uri(System.Reflection.Assembly.GetExecutingAssembly().GetName().CodeBase);
      string name = Path.GetFileNameWithoutExtension(uri.LocalPath).Replace("Plugin","");

      using (Microsoft.Win32.RegistryKey key = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(@"SOFTWARE\GalviVel\ifresco Profiler\" + name + @"\Stamp"))
      {
        this.additional = (string)key.GetValue("text","");
        this.horzOrigin = (Origin)Enum.Parse(typeof(Origin),(string)key.GetValue("horz-origin","far"));
        this.vertOrigin = (Origin)Enum.Parse(typeof(Origin),(string)key.GetValue("vert-origin","near"));
        this.offset.X = float.Parse((string)key.GetValue("offset-x","10"));
        this.offset.Y = float.Parse((string)key.GetValue("offset-y","10"));
        // Colour is stored as "R,G,B" with no alpha, and the default is red.
        string[] v = ((string)key.GetValue("color","255,0,0")).Split(',');
        this.textColor = Color.FromArgb(int.Parse(v[0]),int.Parse(v[1]),int.Parse(v[2]));
        this.font = (StandardFont)Enum.Parse(typeof(StandardFont),(string)key.GetValue("font","HelveticaBold"));
        this.textSize = int.Parse((string)key.GetValue("fsize","20"));
        key.Close();
      }
    }

    /// <summary>
    /// Writes every field except Text under the same key that Load reads. The colour's alpha is
    /// dropped, and numbers are written in a form that Load parses back.
    /// </summary>
    public void Save()
    {
      Uri uri = new Uri(System.Reflection.Assembly.GetExecutingAssembly().GetName().CodeBase);
      string name = Path.GetFileNameWithoutExtension(uri.LocalPath).Replace("Plugin","");

      using (Microsoft.Win32.RegistryKey key = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(@"SOFTWARE\GalviVel\ifresco Profiler\" + name + @"\Stamp"))
      {
        key.SetValue("text",additional);
        key.SetValue("horz-origin",this.horzOrigin.ToString());
        key.SetValue("vert-origin",this.vertOrigin.ToString());
        key.SetValue("offset-x",this.offset.X.ToString());
        key.SetValue("offset-y",this.offset.Y.ToString());
        key.SetValue("color",this.textColor.R.ToString()+","+this.textColor.G.ToString()+","+this.textColor.B.ToString());
        key.SetValue("font",this.font.ToString());
        key.SetValue("fsize",this.textSize.ToString());
        key.Close();
      }
    }

    /// <summary>
    /// StampPdf casts this value to PdfStandardFont by its number, so each value must match the
    /// library's value for the same font.
    /// </summary>
    public enum StandardFont
    {
      Courier = 1,
      CourierOblique = 2,
      CourierBold = 3,
      CourierBoldOblique = 4,
      Helvetica = 5,
      HelveticaOblique = 6,
      HelveticaBold = 7,
      HelveticaBoldOblique = 8,
      TimesRoman = 9,
      TimesItalic = 10,
      TimesBold = 11,
      TimesBoldItalic = 12,
      Symbol = 13,
      ZapfDingbats = 14
    }
    /// <summary>
    /// Horizontally, near is the left edge and far the right edge. Vertically, in StampPdf near is
    /// the top and far the bottom, and the offsets move the text inward from the chosen edge.
    /// </summary>
    public enum Origin
    {
      near = 0,
      center = 1,
      far = 2
    }

  }

}
