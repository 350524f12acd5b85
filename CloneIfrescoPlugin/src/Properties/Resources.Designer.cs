namespace CloneIfrescoPlugin.Properties
{
    /// <summary>
    /// Strongly typed access to the strings in Resources.resx.
    /// </summary>
    internal class Resources
    {
        private static global::System.Resources.ResourceManager resourceMan;

        internal static global::System.Resources.ResourceManager ResourceManager
        {
            get
            {
                if (resourceMan == null)
                {
                    resourceMan = new global::System.Resources.ResourceManager("CloneIfrescoPlugin.Properties.Resources", typeof(Resources).Assembly);
                }
                return resourceMan;
            }
        }

        internal static string ifrescoProfilerNotExists { get { return ResourceManager.GetString("ifrescoProfilerNotExists"); } }

        internal static string pluginNameEmpty { get { return ResourceManager.GetString("pluginNameEmpty"); } }

        internal static string pluginNameExists { get { return ResourceManager.GetString("pluginNameExists"); } }

        internal static string successCreated { get { return ResourceManager.GetString("successCreated"); } }
    }
}
