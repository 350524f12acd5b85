namespace StandardPlugin.Properties {
    using System;
    
    
    /// <summary>
    ///   A strongly-typed resource class, for looking up localized strings, etc.
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class Resources {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        internal Resources() {
        }
        
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    resourceMan = new global::System.Resources.ResourceManager("StandardPlugin.Properties.Resources", typeof(Resources).Assembly);
                }
                return resourceMan;
            }
        }
        
        internal static global::System.Globalization.CultureInfo Culture {
            get { return resourceCulture; }
            set { resourceCulture = value; }
        }
        
        internal static string addFolder {
            get { return ResourceManager.GetString("addFolder", resourceCulture); }
        }
        
        internal static string ctrl {
            get { return ResourceManager.GetString("ctrl", resourceCulture); }
        }
        
        internal static string folderName {
            get { return ResourceManager.GetString("folderName", resourceCulture); }
        }
        
        internal static string insert {
            get { return ResourceManager.GetString("insert", resourceCulture); }
        }
        
        internal static string invalidFolderName {
            get { return ResourceManager.GetString("invalidFolderName", resourceCulture); }
        }
        
        internal static string openAlfresco {
            get { return ResourceManager.GetString("openAlfresco", resourceCulture); }
        }
        
        internal static string openIfresco {
            get { return ResourceManager.GetString("openIfresco", resourceCulture); }
        }
        
        internal static string refresh {
            get { return ResourceManager.GetString("refresh", resourceCulture); }
        }
        
        internal static global::System.Drawing.Bitmap Search {
            get { return ((global::System.Drawing.Bitmap)(ResourceManager.GetObject("Search", resourceCulture))); }
        }
        
        /// <summary>
        ///   The default title rules: rule sets with rules built from the special fields filename,
        ///   date, year and V.X.X.
        /// </summary>
        internal static string titlerules_StandardPlugin {
            get { return ResourceManager.GetString("titlerules_StandardPlugin", resourceCulture); }
        }
        
        internal static string treeform {
            get { return ResourceManager.GetString("treeform", resourceCulture); }
        }
    }
}
