// Stand-in for the CRM engine's opportunity lookup: the opportunities a lookup found.
using System;
using Act.Framework.Opportunities;
using Act.Shared.Collections;

namespace Act.Framework.Lookups
{
    public partial class OpportunityLookup
    {
        readonly ActFramework framework;

        internal OpportunityLookup(ActFramework framework, Guid[] ids)
        {
            this.framework = framework;
            IDs = ids;
        }

        internal Guid[] IDs { get; }

        public OpportunityList GetOpportunities(SortCriteria[] sort) => framework.Opportunities.GetOpportunitiesByID(sort, IDs);
    }
}
