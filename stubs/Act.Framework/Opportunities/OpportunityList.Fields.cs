// Stand-in for the CRM engine's opportunity list: the fields the list shows.
using System.Collections.Generic;
using Act.Framework.MutableEntities;

namespace Act.Framework.Opportunities
{
    public partial class OpportunityList
    {
        public List<MutableEntityFieldDescriptor> FieldDescriptors { get; } = new List<MutableEntityFieldDescriptor>();
    }
}
