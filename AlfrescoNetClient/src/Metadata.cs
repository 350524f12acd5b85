namespace AlfrescoNetClient
{
    /// <summary>
    /// Encapsulates the metadata for a space or document
    /// </summary>
    public class MetaData
    {
        /// <summary>
        /// Value is the only settable member; name and model are fixed at construction.
        /// </summary>
        private object metadataValue;
        private string name = "";
        private string model = "";

        /// <summary>
        /// Construct the metadata item
        /// </summary>
        /// <param name="name">name</param>
        /// <param name="value">value</param>
        /// <param name="model">model</param>
        public MetaData(string name, object value, string model)
        {
            // Arguments are stored as given, with no check for null.
            this.name = name;
            this.metadataValue = value;
            this.model = model;
        }
        /// <summary>
        /// name
        /// </summary>
        public string Name
        {
            get { return name; }
        }
        /// <summary>
        /// model
        /// </summary>
        public string Model
        {
            get { return model; }
        }
        /// <summary>
        /// value
        /// </summary>
        public object Value
        {
            get { return metadataValue; }
            set { metadataValue = value; }
        }
    }
}
