// Stand-in for the CRM engine's note list: the notes a query found, in its order, with their ids
// at the same positions in Keys.
using System;
using System.Collections.Generic;
using System.Linq;
using Act.Shared.Collections;

namespace Act.Framework.Notes
{
    public partial class NoteList : List<IData>
    {
        public NoteList() { }

        public NoteList(IEnumerable<Note> notes) : base(notes) { }

        public Guid[] Keys => this.Cast<Note>().Select(n => n.ID).ToArray();

        public new Note this[int index] => (Note)base[index];
    }
}
