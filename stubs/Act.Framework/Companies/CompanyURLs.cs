// Stand-in for the CRM engine's company web info: the link groups kept for companies.
using Act.Framework.MutableEntities;

namespace Act.Framework.Companies
{
    public partial class CompanyURLs : MutableEntityURLs
    {
        public CompanyURLs(object preferences, string entity, CompanyManager manager) : base(preferences, entity, manager) { }
    }
}
