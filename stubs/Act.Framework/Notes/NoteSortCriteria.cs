// Stand-in for the CRM engine's note sort key: a note field and a direction.
using System.ComponentModel;
using Act.Shared.Collections;

namespace Act.Framework.Notes
{
    public partial class NoteSortCriteria : SortCriteria
    {
        public NoteSortCriteria(NoteFieldDescriptor field, ListSortDirection direction) : base(field, direction) { }
    }
}
