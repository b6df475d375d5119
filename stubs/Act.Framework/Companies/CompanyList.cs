// Stand-in for the CRM engine's company list: the companies a query found, in its order, and the fields the list shows.
using System.Collections.Generic;
using Act.Framework.MutableEntities;

namespace Act.Framework.Companies
{
    public partial class CompanyList : List<Company>
    {
        public CompanyList() { }

        public CompanyList(IEnumerable<Company> companies) : base(companies) { }

        public List<MutableEntityFieldDescriptor> FieldDescriptors { get; } = new List<MutableEntityFieldDescriptor>();
    }
}
