// Stand-in for the CRM engine's group list: the groups a query found, in its order, and the fields the list shows.
using System.Collections.Generic;
using Act.Framework.MutableEntities;

namespace Act.Framework.Groups
{
    public partial class GroupList : List<Group>
    {
        public GroupList() { }

        public GroupList(IEnumerable<Group> groups) : base(groups) { }

        public List<MutableEntityFieldDescriptor> FieldDescriptors { get; } = new List<MutableEntityFieldDescriptor>();
    }
}
