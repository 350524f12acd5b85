#region using
using System;
using AlfrescoNetClient.Properties;
using Alfresco.WebServices;
#endregion

namespace AlfrescoNetClient
{
    #region helper class for sorting the nodes using IComparable
    /// <summary>
    /// internal class used to sort lists for GetSubSpaces
    /// </summary>
    internal class SortNode : SpaceNode, IComparable
    {
        #region ctor
        /// <summary>
        /// internal ctor used to construct the space node
        /// </summary>
        /// <param name="parent"></param>
        /// <param name="node"></param>
        internal SortNode(AlfrescoNet parent, Node node)
            : base(parent, node)
        {
        }
        #endregion

        #region IComparable Members
        /// <summary>
        /// comparison function to sort the nodes on the name
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        int IComparable.CompareTo(object obj)
        {
            // The cast throws InvalidCastException if obj is not an AlfrescoNode, and a null obj
            // throws as well.
            string otherName = ((AlfrescoNode)obj).ToString().ToLower();
            string thisName = this.ToString().ToLower();

            // The order is case-insensitive by lowercasing both names, then comparing them with
            // the current culture.
            return string.Compare(thisName, otherName);
        }
        #endregion
    }
    #endregion

}
