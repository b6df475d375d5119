using Act.Framework;
using Act.Framework.Lookups;
using Act.SDK.Mapping;
using Microsoft.OData.UriParser;
using Microsoft.OData.UriParser.Aggregation;
using System.Collections.Generic;
using System.Web.Http.Routing;

namespace act.web.api.OData
{
    /// <summary>
    /// Holds criteria under an optional connecting operator. CriteriaNode starts as an empty list,
    /// not null.
    /// </summary>
    public class LookupNode
    {
        public BinaryOperatorKind? OperatorKind { get; set; }
        public List<Criteria> CriteriaNode { get; set; }
        public LookupNode()
        {
            CriteriaNode = new List<Criteria>();
        }
    }
}
