// Stand-in for the CRM engine's note: a row of the NOTE table with its type (NOTETYPE).
using System;
using System.Linq;
using Act.Framework.MutableEntities;
using Act.Framework.Store;
using Act.Shared.Collections;

namespace Act.Framework.Notes
{
    public partial class Note : LinkedEntity, IData
    {
        internal Note(NoteManager manager, Row row) : base(manager, row) { }

        public NoteType NoteType
        {
            get => ((NoteManager)Manager).GetNoteTypes().FirstOrDefault(t => t.NoteTypeId == ((int?)Row["NOTETYPE"] ?? 0));
            set => Row["NOTETYPE"] = value?.NoteTypeId;
        }
    }
}
