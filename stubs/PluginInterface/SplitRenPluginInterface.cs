// Stand-in for the scanning host's plug-in contract (the host program is not available): the
// interface a plug-in implements, with the members the host calls on it.
using System;
using System.Windows.Forms;
using System.Xml;

namespace PluginInterface
{
  public interface SplitRenPluginInterface
  {
    string PluginName { get; }
    string DocumentPath { get; set; }
    ifrescoSettings IfrescoSettings { get; set; }
    bool IsConnected { get; }
    XmlElement UploadContext { get; set; }

    event EventHandler EnableUpload;
    event EventHandler StringChanged;

    bool CanClearFields();
    bool CanCreateFolders();
    bool CanKeepMetadata();
    bool CanOCRProfilling();
    bool HasSettings();
    bool IsInitialized();
    bool IsUIVisible();

    void Connect();
    void ClearFields();
    void ShowUI(Control parent);
    void HideUI();
    void Shown();
    Control GetParentControl();
    void ShowSettings(Control parent);
    void HideSettings();
    void LoadSettingsFromXml(XmlElement parentElement);
    void SaveSettingsToXml(XmlElement parentElement);
    void End();

    string[] GetExtensions();
    string GetDestination(string documentPath);
    string GetDocumentTitle(string documentPath);
    string GetUploadPath(string documentPath);
    object GetMetadataValue(string name);
    void SetMetadataValue(string name, object val);
    void SetCustomData(string name, object value);
    string GetCustomString();
    void SetCustomString(string custom);
    string GetLanguage();
    void SetLanguage(string locale);
    string GetThumbnails();
    void SetThumbnails(string options);
    bool EditBatchProfile(XmlElement uploadContext, int x, int y);

    void GetUploadContext(XmlElement uploadContext);
    void PrepareDocument(string documentPath, object data);
    void StampDocument(string documentPath, string text);
    string Upload(XmlElement uploadContext);
    string Upload();
  }
}
