/*
 * Two small payload classes each carry one read-only value to a callback: whether upload is
 * enabled, and which SpaceNode was selected.
 */
using AlfrescoNetClient;

namespace MSG2AlfrescoAddIn
{
    /// <summary>
    /// セットしてコールバックに指定したクラス
    /// </summary>
    public class EnableUploadParams
    {
        bool enabled;
        
        /// <summary>
        /// トリガー
        /// </summary>
        public bool Enabled
        {
            get
            {
                return enabled;
            }
        }

        /// <summary>
        /// Internal, so only code in this assembly can create one, and the flag cannot change
        /// afterwards.
        /// </summary>
        internal EnableUploadParams(bool enabled)
        {
            this.enabled = enabled;
        }

    }


    public class SelectedParams
    {
        SpaceNode selectedNode;

        public SpaceNode SelectedNode
        {
            get
            {
                return this.selectedNode;
            }
        }

        /// <summary>
        /// The stored node is fixed at construction, since the property has no setter.
        /// </summary>
        internal SelectedParams(SpaceNode selectedNode)
        {
            this.selectedNode = selectedNode;
        }
    }

}
