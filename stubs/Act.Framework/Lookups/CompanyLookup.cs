// Stand-in for the CRM engine's company lookup: the companies a lookup found.
using System;
using Act.Framework.Companies;
using Act.Shared.Collections;

namespace Act.Framework.Lookups
{
    public partial class CompanyLookup
    {
        readonly ActFramework framework;

        internal CompanyLookup(ActFramework framework, Guid[] ids)
        {
            this.framework = framework;
            IDs = ids;
        }

        internal Guid[] IDs { get; }

        public CompanyList GetCompanies(SortCriteria[] sort) => framework.Companies.GetCompaniesByID(sort, IDs);
    }
}
