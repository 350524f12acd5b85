using System.Windows.Forms;

namespace MSG2AlfrescoAddIn
{
    /// <summary>
    /// The tree view AlfrescoTree shows the repository's spaces in.
    /// </summary>
    public class IalfTreeView : TreeView
    {
    }
}
