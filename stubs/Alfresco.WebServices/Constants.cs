// Stand-in for the repository's .NET web-service client (Alfresco.Constants): the model names the library uses.
namespace Alfresco
{
    public static class Constants
    {
        public const string NAMESPACE_CONTENT_MODEL = "http://www.alfresco.org/model/content/1.0";
        public const string QUERY_LANG_LUCENE = "lucene";

        public static readonly string PROP_NAME = createQNameString(NAMESPACE_CONTENT_MODEL, "name");
        public static readonly string PROP_TITLE = createQNameString(NAMESPACE_CONTENT_MODEL, "title");
        public static readonly string PROP_DESCRIPTION = createQNameString(NAMESPACE_CONTENT_MODEL, "description");
        public static readonly string PROP_CONTENT = createQNameString(NAMESPACE_CONTENT_MODEL, "content");
        public static readonly string TYPE_FOLDER = createQNameString(NAMESPACE_CONTENT_MODEL, "folder");
        public static readonly string TYPE_CONTENT = createQNameString(NAMESPACE_CONTENT_MODEL, "content");
        public static readonly string ASPECT_VERSIONABLE = createQNameString(NAMESPACE_CONTENT_MODEL, "versionable");
        public static readonly string ASPECT_CLASSIFIABLE = createQNameString(NAMESPACE_CONTENT_MODEL, "generalclassifiable");
        public static readonly string ASSOC_CONTAINS = createQNameString(NAMESPACE_CONTENT_MODEL, "contains");
        public static readonly string SUBCATEGORIES = createQNameString(NAMESPACE_CONTENT_MODEL, "subcategories");

        /// <summary>"{namespace}name"</summary>
        public static string createQNameString(string ns, string name)
        {
            return "{" + ns + "}" + name;
        }
    }
}
