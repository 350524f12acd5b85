// Stand-in for the scanning host's login settings type: the repository URL, user and password
// that the host keeps for a plug-in and hands in through the plug-in's settings property.
using System.Xml;

namespace PluginInterface
{
  public class ifrescoSettings
  {
    public string Url { get; set; } = "";
    public string User { get; set; } = "";
    public string Password { get; set; } = "";

    public void LoadXml(XmlElement element)
    {
      this.Url = element.GetAttribute("url");
      this.User = element.GetAttribute("user");
      this.Password = element.GetAttribute("password");
    }

    public void SaveXml(XmlElement element)
    {
      element.SetAttribute("url", this.Url);
      element.SetAttribute("user", this.User);
      element.SetAttribute("password", this.Password);
    }
  }
}
