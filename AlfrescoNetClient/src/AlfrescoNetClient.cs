using System;
using System.Web;
using Newtonsoft.Json;
using System.Windows.Forms;
using Alfresco;
using Alfresco.WebServices;

namespace  AlfrescoNetClient
{

	/// <summary>
	/// Alfresco folder. 
	/// </summary>
	public class ObjectFolder {
		public string path { get; set; }
		public string nodeRef { get; set; }

		public ObjectFolder(string folderPath, string folderNodeRef) {
			path = folderPath;
			nodeRef = folderNodeRef;
		}
	}

	/// <summary>
	/// Object content type
	/// </summary>
	public class ObjectContentType {
		public string name { get; set; }

		public ObjectContentType(string contenTypeName) {
			this.name = contenTypeName;
		}
	}

	/// <summary>
	/// Alfresco category
	/// </summary>
	public class ObjectCategory {
		public string nodeRef { get; set; }
		public string name { get; set; }
		public string description { get; set; }

		/// <summary>
		/// Initialize Alfresco category.
		/// </summary>
		/// <param name="categoryName">Category name</param>
		/// <param name="categoryDescription">Category description</param>
		/// <param name="ctegoryNodeRef">Node-ref of a category in the Alfrescos category store</param>
		public ObjectCategory(string categoryName, string categoryDescription, string ctegoryNodeRef) {
			this.name = categoryName;
			this.description = categoryDescription;
			nodeRef = ctegoryNodeRef;
		}
	}

/// <summary>
	/// Custom object inherited from Alfresco Node
	/// </summary>
	public class AlfrescoNode : Node {

		/// <summary>
		/// Parent object
		/// </summary>
		protected AlfrescoNet parent;

		/// <summary>
		/// Create instance of AlfrescoNode object.
		/// Warning: Used by AlfrescoNet class
		/// </summary>
		/// <param name="parent">Parent AlfrescoNet object (session)</param>
		/// <param name="node">Alfresco node to wrap</param>
		internal AlfrescoNode(AlfrescoNet parent, Node node) {
			// Copies the four fields of the given node, so this object stands for the same server
			// item and the node passed in is not kept.
			base.aspects = node.aspects;
			base.properties = node.properties;
			base.reference = node.reference;
			base.type = node.type;

			// Stored for use by subclasses, which see it as protected.
			this.parent = parent;
			Tag = null;
		}

		/// <summary>
		/// Arbitrary value attached to the node by the caller
		/// </summary>
		public Object Tag { get; set; }

		/// <summary>
		/// Override default ToString method and always return node name
		/// </summary>
		/// <returns>Node name</returns>
		public override string ToString() {
			// Stays empty when no property matches, so a node without a name shows as an empty
			// string.
			string result = "";

			// Get node name from node properties
			foreach (NamedValue nv in properties) {
				// Only the name property counts; other properties never change the text shown, for
				// example in Windows Forms lists.
				if (nv.name == Constants.PROP_NAME) {
					result = nv.value;
				}
			}
			return result;
		}
	}
}
