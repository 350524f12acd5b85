/*
 * Tracks one tree node whose children are being loaded in the background, holding its path and,
 * once loading finishes, the resulting child nodes. The constructor starts a 100 ms Windows Forms
 * timer that animates the node's state image while the node's status is neither loaded nor
 * unloaded. Callers stop it with StopTimer and release it with Dispose.
 */
using System;
using AlfrescoNetClient;
using System.Windows.Forms;


namespace MSG2AlfrescoAddIn
{
    /// <summary>
    /// 遅延ロードしなけばならないノードの状態を格納しておくクラス
    /// 要するに非同期で子供の遅延ロードやるために使う
    /// </summary>
    class SubitemsNeeded : IDisposable
    {
        private string path = "";

        public string Path
        {
            get
            {
                return path;
            }
        }

        private TreeNode node;

        internal TreeNode Node
        {
            get
            {
                return node;
            }
        }

        private AlfrescoNetClient.SpaceNode[] subitems;
        /// <summary>
        /// ロードが完成したらこの配列に入れます
        /// 入れたら子供にして上げてください
        /// </summary>
        public AlfrescoNetClient.SpaceNode[] Subitems
        {
            get
            {
                return subitems;
            }
            set
            {
                subitems = value;
            }
        }

        /// <summary>
        /// 生成時に指定するパスと、対象のTreeNodeを指定して下さい
        /// タイマーを開始するので後からセットしても変です
        /// </summary>
        /// <param name="path">Alfrescoのパス</param>
        /// <param name="node">対象のTreeNode</param>
        internal SubitemsNeeded(string path, TreeNode node)
        {
            this.path = path;
            this.node = node;
            // Started at once, so the animation runs from construction until StopTimer or Dispose;
            // a Windows Forms timer ticks on the UI thread.
            loadTimer = new Timer();
            loadTimer.Interval = 100;
            loadTimer.Tick += new EventHandler(loadTimer_Tick);
            loadTimer.Start();

        }
        
        Timer loadTimer = new Timer();

        void loadTimer_Tick(object sender, EventArgs e)
        {
            // Any failure inside, such as a Tag of a different type, is swallowed, so a tick never
            // raises an exception.
            try
            {
                if (node == null)
                {
                    return;
                }
                // Animation runs only in the in-between status; loaded or unloaded nodes keep
                // their current image.
                if (((AlfNode)node.Tag).Status == AlfrescoTree.NodeStatus.loaded) return;
                if (((AlfNode)node.Tag).Status == AlfrescoTree.NodeStatus.unloaded) return;
                // The frame counter lives in the SpaceNode's Tag and cycles 0 to 7, for example 7
                // becomes 8, wraps to 0, and the state image becomes index 3.
                int frame = (int)((SpaceNode)node.Tag).Tag;
                frame++;
                if (frame >= 8)
                {
                    frame = 0;
                }
                ((SpaceNode)node.Tag).Tag = frame;

                node.StateImageIndex = 3 + frame;
            }
            catch
            {
               
            }
        }

        internal void StopTimer()
        {
            loadTimer.Stop();
        }


        #region IDisposable メンバ

        public void Dispose()
        {
            loadTimer.Dispose();
        }

        #endregion


    }
}
