// Stand-in for the document repository server: categories. cm:category nodes under cm:generalclassifiable, joined
// by cm:subcategories (CML create, or the REST call below); ClassificationService.setCategories fills a node's
// cm:categories; PATH:".../member" (Lucene.cs) finds the nodes filed under a category.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Alfresco;
using Alfresco.WebServices;
using Newtonsoft.Json;

namespace RepositoryServer
{
    public partial class Server
    {
        /// <summary>Sets the nodes' categories of each classification (its aspect is added when missing).</summary>
        [WebMethod("ClassificationService")]
        CategoriesResult[] setCategories(Predicate items, AppliedCategory[] categories)
        {
            List<CategoriesResult> results = new List<CategoriesResult>();
            foreach (RepoNode node in Select(items))
            {
                foreach (AppliedCategory applied in categories ?? new AppliedCategory[0])
                {
                    string[] refs = (applied.categories ?? new Reference[0]).Select(Resolve)
                        .Select(c => c.Type == Q("cm:category") ? NodeRef(c) : throw new ArgumentException("Not a category: " + c.Name))
                        .Distinct().ToArray();
                    AddAspect(node, applied.classification, new[] { new NamedValue { name = Q("cm:categories"), isMultiValue = true, values = refs } });
                }
                results.Add(new CategoriesResult { node = Ref(node), categories = categories });
            }
            return results.ToArray();
        }

        /// <summary>The JSON body's "name" of a library POST (a line break, the object, a line break).</summary>
        static string PostedName(Call call)
        {
            string name = (string)Newtonsoft.Json.Linq.JObject.Parse(call.Text.Trim())["name"];
            if (string.IsNullOrWhiteSpace(name)) throw new ArgumentException("name missing");
            return name;
        }

        /// <summary>Creates a subcategory of the category; the reply names it as "Node Ref: workspace://SpacesStore/&lt;uuid&gt;".</summary>
        [Rest("POST", @"^service/api/category/(\w+)/(\w+)/([^/]+)$")]
        string AddCategory(Call call, Match match)
        {
            RepoNode parent = Resolve(new Reference { uuid = match.Groups[3].Value });
            if (parent.Type != Q("cm:category")) throw new ArgumentException("Not a category: " + parent.Name);
            string name = PostedName(call);
            RepoNode category = CreateNamed(parent, Constants.SUBCATEGORIES, Q("cm:category"), name);
            return JsonConvert.SerializeObject(new { message = "Node Ref: " + NodeRef(category) });
        }

        /// <summary>The subcategories at a category path (names below cm:generalclassifiable) as {"totalResults": n, "items": [...]}.</summary>
        [Rest("GET", @"^service/slingshot/doclib/categorynode/node/workspace/SpacesStore/company_home(/.*)?$")]
        string CategoryChildren(Call call, Match match)
        {
            RepoNode category = Descend(Resolve(new Reference { path = "/cm:categoryRoot/cm:generalclassifiable" }), match.Groups[1].Value,
                Q("cm:category"), "Category does not exist: ");
            var items = category.Children.Where(c => c.Type == Q("cm:category")).OrderBy(c => c.Name, StringComparer.OrdinalIgnoreCase).Select(c => new
            {
                nodeRef = NodeRef(c), name = c.Name, description = c.Get(Constants.PROP_DESCRIPTION),
                hasChildren = c.Children.Any(s => s.Type == Q("cm:category"))
            });
            return "{\"totalResults\": " + items.Count() + ", \"items\": " + JsonConvert.SerializeObject(items) + "}";
        }
    }
}
