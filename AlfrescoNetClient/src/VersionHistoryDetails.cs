#region using
using System;
#endregion

namespace AlfrescoNetClient
{
    /// <summary>
    /// the details of a version history row
    /// </summary>
    public class VersionHistoryDetails
    {
        #region members
        private string version = "";
        private string author = "";
        private string versionNotes = "";
        /// <summary>
        /// Starts at the local time of construction until Date is assigned, so an unset date reads
        /// as the creation time of the object.
        /// </summary>
        private DateTime date = DateTime.Now;
        #endregion
        #region Properties
        /// <summary>
        /// The version of the document
        /// </summary>
        public string Version
        {
            get { return version; }
            set { version = value; }
        }

        /// <summary>
        /// The author of the added version
        /// </summary>
        public string Author
        {
            get { return author; }
            set { author = value; }
        }

        /// <summary>
        /// Any notes supplied when the document was versioned
        /// </summary>
        public string VersionNotes
        {
            get { return versionNotes; }
            set { versionNotes = value; }
        }

        /// <summary>
        /// The date the version was added to the document
        /// </summary>
        public DateTime Date
        {
            get { return date; }
            set { date = value; }
        }

        #endregion
    }
}
