namespace UpdateClonePlugins.Properties {
	/// <summary>
	/// Strongly typed access to the strings in Resources.resx.
	/// </summary>
	internal class Resources {
		private static global::System.Resources.ResourceManager resourceMan;

		internal static global::System.Resources.ResourceManager ResourceManager {
			get {
				if (resourceMan == null) {
					resourceMan = new global::System.Resources.ResourceManager("UpdateClonePlugins.Properties.Resources", typeof(Resources).Assembly);
				}
				return resourceMan;
			}
		}

		internal static string closeIfresco { get { return ResourceManager.GetString("closeIfresco"); } }

		internal static string updatePlugins { get { return ResourceManager.GetString("updatePlugins"); } }
	}
}
