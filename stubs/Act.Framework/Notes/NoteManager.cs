// Stand-in for the CRM engine's note manager: notes are rows of the NOTE table.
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
        static readonly NoteType[] noteTypes = { new NoteType(0, "Note") };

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

        public NoteType[] GetNoteTypes() => noteTypes;

        public new NoteFieldDescriptor[] GetFieldDescriptors()
            => Database.FieldDescriptorCollection.GetFields<NoteFieldDescriptor>(Framework.Store, RecordType);

        public NoteList GetNotes(SortCriteria[] sort, Contact contact) => GetNotes(sort, contact, null);

        public NoteList GetNotes(SortCriteria[] sort, Contact contact, IFilterCriteria[] filters)
            => Scope(sort, LinkColumns.Contacts, contact.ID, AggregationType.And, filters);

        /// <summary>The company's notes; with includeContactNotes also the notes of its contacts.</summary>
        public NoteList GetNotes(SortCriteria[] sort, Company company, AggregationType aggregation, IFilterCriteria[] filters, bool includeContactNotes)
            => Scope(sort, LinkColumns.Companies, company.ID, aggregation, filters, includeContactNotes ? company.GetContacts(null) : null);

        public NoteList GetNotes(SortCriteria[] sort, Group group, AggregationType aggregation, IFilterCriteria[] filters, bool includeContactNotes)
            => Scope(sort, LinkColumns.Groups, group.ID, aggregation, filters, includeContactNotes ? group.GetContacts(null) : null);

        public NoteList GetNotes(SortCriteria[] sort, Opportunity opportunity, IFilterCriteria[] filters, bool includeContactNotes)
            => Scope(sort, LinkColumns.Opportunities, opportunity.ID, AggregationType.And, filters, includeContactNotes ? opportunity.GetContacts(null) : null);

        NoteList Scope(SortCriteria[] sort, string column, Guid id, AggregationType aggregation, IFilterCriteria[] filters, ContactList contacts = null)
        {
            var rows = new List<Row>();
            lock (Framework.Store.Sync)
            {
                rows.AddRange(LinkColumns.Scope(Table.Rows, column, id, aggregation, filters, null));
                foreach (var contact in contacts ?? new ContactList())
                    rows.AddRange(LinkColumns.Scope(Table.Rows, LinkColumns.Contacts, contact.ID, AggregationType.And, filters, null));
                return List(Query.Apply(rows.Distinct(), null, sort));
            }
        }
    }
}
