#region using
#endregion

namespace AlfrescoNetClient
{
    /// <summary>
    /// the tags returned from the web service
    /// </summary>
    public class ObjectTag
    {
        #region ctor
        /// <summary>
        /// construct an instance of an ObjectTag
        /// </summary>
        /// <param name="tagName">the name of the tag</param>
        /// <param name="tagNodeRef">the tag Node reference</param>
        public ObjectTag(string tagName, string tagNodeRef)
        {
            // Both values are stored as given; the property names are lowercase, unlike the other
            // types here.
            name = tagName;
            nodeRef = tagNodeRef;
        }
        #endregion
        #region Properties
        /// <summary>
        /// the name of the tag
        /// </summary>
        public string name { get; set; }
        /// <summary>
        /// the tag Node reference
        /// </summary>
        public string nodeRef { get; set; }
        #endregion
    }
}
