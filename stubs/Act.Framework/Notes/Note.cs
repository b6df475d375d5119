// Stand-in for the CRM engine's note: a row of the NOTE table, its type (NOTETYPE), its owners,
// the records it is linked to and its attached file.
using System;
using System.Linq;
using Act.Framework.Companies;
using Act.Framework.Contacts;
using Act.Framework.Groups;
using Act.Framework.MutableEntities;
using Act.Framework.Opportunities;
using Act.Framework.Store;
using Act.Shared.Collections;

namespace Act.Framework.Notes
{
    public partial class Note : MutableEntity, IData
    {
        internal Note(NoteManager manager, Row row) : base(manager, row) { }

        public Guid CreateUserID
        {
            get => (Guid?)Row["CREATEUSERID"] ?? Guid.Empty;
            set => Row["CREATEUSERID"] = value;
        }

        public Guid ManageUserID
        {
            get => (Guid?)Row["MANAGEUSERID"] ?? Guid.Empty;
            set => Row["MANAGEUSERID"] = value;
        }

        public NoteType NoteType
        {
            get => ((NoteManager)Manager).GetNoteTypes().FirstOrDefault(t => t.NoteTypeId == ((int?)Row["NOTETYPE"] ?? 0));
            set => Row["NOTETYPE"] = value?.NoteTypeId;
        }

        /// <summary>The attached file; null when the note has none.</summary>
        public SupplementalFiles.Attachment Attachment
        {
            get => Row["ATTACHMENT"] as SupplementalFiles.Attachment;
            set => Row["ATTACHMENT"] = value;
        }

        public CompanyList CompanyList
        {
            get => Manager.Framework.Companies.GetCompaniesByID(null, LinkColumns.Get(Row, LinkColumns.Companies));
            set => LinkColumns.Set(Row, LinkColumns.Companies, value?.Select(c => c.ID));
        }

        public ContactList ContactList
        {
            get => Manager.Framework.Contacts.GetContactsByID(null, LinkColumns.Get(Row, LinkColumns.Contacts));
            set => LinkColumns.Set(Row, LinkColumns.Contacts, value?.Select(c => c.ID));
        }

        public GroupList GroupList
        {
            get => Manager.Framework.Groups.GetGroupsByID(null, LinkColumns.Get(Row, LinkColumns.Groups));
            set => LinkColumns.Set(Row, LinkColumns.Groups, value?.Select(g => g.ID));
        }

        public OpportunityList OpportunityList
        {
            get => Manager.Framework.Opportunities.GetOpportunitiesByID(null, LinkColumns.Get(Row, LinkColumns.Opportunities));
            set => LinkColumns.Set(Row, LinkColumns.Opportunities, value?.Cast<Opportunity>().Select(o => o.ID));
        }
    }
}
