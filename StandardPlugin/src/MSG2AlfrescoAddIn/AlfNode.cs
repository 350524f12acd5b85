/*
 * Holds a tree item's identifier string and its load status, both freely settable properties with
 * no checks.
 */
using AlfrescoNetClient;

namespace MSG2AlfrescoAddIn
{
    public class AlfNode
    {
        private string uuid = "";
        /// <summary>
        /// このノードのuuid
        /// </summary>
        public string Uuid {
            get {
                return uuid;
            }
            set {
                uuid = value;
            }
        }
        /// <summary>
        /// Starts as unloaded until a loader changes it.
        /// </summary>
        private AlfrescoTree.NodeStatus status = AlfrescoTree.NodeStatus.unloaded;

        public AlfrescoTree.NodeStatus Status
        {
            get
            {
                return status;
            }
            set
            {
                status = value;
            }
        }

    }
}
