// Stand-in for the repository's .NET web-service client: the data types of its services,
// with the fields the library reads and writes. They travel as JSON to the repository stand-in.
using System;

namespace Alfresco.WebServices
{
    public class Store { public string scheme; public string address; }
    public class Reference { public Store store; public string uuid; public string path; }
    public class ParentReference : Reference { public string associationType; public string childName; }
    /// <summary>Either references, or a store and a query.</summary>
    public class Predicate { public object[] Items; }
    public class Query { public string language; public string statement; }
    public class NamedValue { public string name; public bool isMultiValue; public string value; public string[] values; }
    public class Node { public Reference reference; public string type; public string[] aspects; public NamedValue[] properties; }

    public class QueryResult { public ResultSet resultSet; }
    public class ResultSet { public ResultSetRow[] rows; public long totalRowCount; }
    public class ResultSetRow { public long rowIndex; public ResultSetRowNode node; }
    public class ResultSetRowNode { public string id; public string type; public string[] aspects; }

    public class CML
    {
        public CMLCreate[] create; public CMLAddAspect[] addAspect; public CMLRemoveAspect[] removeAspect;
        public CMLUpdate[] update; public CMLDelete[] delete; public CMLMove[] move; public CMLCopy[] copy;
    }
    public class CMLCreate { public string id; public ParentReference parent; public string type; public NamedValue[] property; }
    public class CMLUpdate { public NamedValue[] property; public Predicate where; }
    public class CMLDelete { public Predicate where; }
    public class CMLMove { public ParentReference to; public Predicate where; }
    public class CMLCopy { public ParentReference to; public Predicate where; }
    public class CMLAddAspect { public string aspect; public NamedValue[] property; public Predicate where; }
    public class CMLRemoveAspect { public string aspect; public Predicate where; }
    public class UpdateResult { public string statement; public Reference source; public Reference destination; }

    public class ContentFormat { public string mimetype; public string encoding; }
    public class Content { public Reference node; public string property; public long length; public ContentFormat format; public string url; }

    public class AuthenticationResult { public string username; public string ticket; public string sessionid; }

    public class CheckoutResult { public Reference[] originals; public Reference[] workingCopies; }
    public class CheckinResult { public Reference[] checkedIn; public Reference[] workingCopies; }
    public class Version { public Reference id; public DateTime created; public string creator; public string label; public bool major; public NamedValue[] commentaries; }
    public class VersionHistory { public Version[] versions; }

    public class AppliedCategory { public string classification; public Reference[] categories; }
    public class CategoriesResult { public Reference node; public AppliedCategory[] categories; }

    public class ClassPredicate { public string[] names; public bool followSubClass; public bool followSuperClass; }
    public class ClassDefinition { public string name; public string title; public string superClass; public bool isAspect; public PropertyDefinition[] properties; }
    public class PropertyDefinition { public string name; public string title; public string dataType; public bool multiValued; public string defaultValue; }

    public class UserFilter { public string userName; }
    public class UserDetails { public string userName; public NamedValue[] properties; }
    public class UserQueryResults { public UserDetails[] userDetails; }
}
