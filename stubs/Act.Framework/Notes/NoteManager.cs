// Stand-in for the CRM engine's note manager: notes are rows of the NOTE table; the note types come from the seed data.
using System;
using System.Collections.Generic;
using System.Linq;
using Act.Framework.Companies;
using Act.Framework.ComponentModel;
using Act.Framework.Contacts;
using Act.Framework.Groups;
using Act.Framework.Opportunities;
using Act.Framework.Store;
using Act.Shared.Collections;

namespace Act.Framework.Notes
{
    public partial class NoteManager : Entities.EntityManager
    {
        internal NoteManager(ActFramework framework) : base(framework, RecordType.Note, "NOTE") { }

        internal NoteList List(IEnumerable<Row> rows) => new NoteList(rows.Select(r => new Note(this, r)));

        /// <summary>A new note; Update stores it.</summary>
        public Note CreateNote() => new Note(this, new Row(Guid.NewGuid()));

        public void UpdateNote(Note note) => note.Update();

        public void DeleteNote(Note note)
        {
            lock (Framework.Store.Sync)
                Table.Remove(note.ID);
        }

        // Found by the site by its name.
        Note GetNoteByID(Guid id)
        {
            lock (Framework.Store.Sync)
            {
                var row = Table.Get(id);
                return row == null ? null : new Note(this, row);
            }
        }

        public NoteType[] GetNoteTypes() => Framework.Store.Seed.NoteTypes.Select(t => new NoteType(t.ID, t.Name)).ToArray();

        public new NoteFieldDescriptor[] GetFieldDescriptors()
            => Database.FieldDescriptorCollection.GetFields<NoteFieldDescriptor>(Framework.Store, RecordType);

        public NoteList GetNotes(SortCriteria[] sort, Contact contact) => GetNotes(sort, contact, null);

        public NoteList GetNotes(SortCriteria[] sort, Contact contact, IFilterCriteria[] filters)
            => Scope(sort, LinkColumns.Contacts, contact.ID, filters);

        /// <summary>The company's notes; the site never asks for its contacts' notes too.</summary>
        public NoteList GetNotes(SortCriteria[] sort, Company company, AggregationType aggregation, IFilterCriteria[] filters, bool includeContactNotes)
            => Scope(sort, LinkColumns.Companies, company.ID, filters);

        /// <summary>
        /// This stub ignores aggregation and includeContactNotes and returns only notes linked to
        /// the group, while the real manager adds the group's contacts' notes when
        /// includeContactNotes is true.
        /// </summary>
        public NoteList GetNotes(SortCriteria[] sort, Group group, AggregationType aggregation, IFilterCriteria[] filters, bool includeContactNotes)
            => Scope(sort, LinkColumns.Groups, group.ID, filters);

        /// <summary>
        /// This stub also ignores includeContactNotes, so linked contacts' notes never appear,
        /// unlike in the real manager.
        /// </summary>
        public NoteList GetNotes(SortCriteria[] sort, Opportunity opportunity, IFilterCriteria[] filters, bool includeContactNotes)
            => Scope(sort, LinkColumns.Opportunities, opportunity.ID, filters);

        NoteList Scope(SortCriteria[] sort, string column, Guid id, IFilterCriteria[] filters)
        {
            lock (Framework.Store.Sync)
                return List(LinkColumns.Scope(Table.Rows, column, id, filters, sort));
        }
    }
}
