// Stand-in for the CRM engine's note list: the notes a query found, in its order, with their ids at the same positions in Keys.
using System.Collections.Generic;
using Act.Framework.MutableEntities;

namespace Act.Framework.Notes
{
    public partial class NoteList : LinkedEntityList<Note>
    {
        public NoteList(IEnumerable<Note> notes) : base(notes) { }
    }
}
