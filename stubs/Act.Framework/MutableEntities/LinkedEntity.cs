// Stand-in for the CRM engine's histories and notes: their owners, attached file and the companies, contacts, groups and opportunities they are linked to.
using System;
using System.Collections.Generic;
using System.Linq;
using Act.Framework.Companies;
using Act.Framework.Contacts;
using Act.Framework.Groups;
using Act.Framework.Opportunities;
using Act.Framework.Store;
using Act.Shared.Collections;

namespace Act.Framework.MutableEntities
{
    public abstract class LinkedEntity : MutableEntity
    {
        private protected LinkedEntity(MutableEntityManager manager, Row row) : base(manager, row) { }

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

        /// <summary>The attached file; null when there is none.</summary>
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

    /// <summary>The histories or notes a query found, in its order, with their ids at the same positions in Keys.</summary>
    public abstract class LinkedEntityList<T> : List<IData> where T : LinkedEntity, IData
    {
        private protected LinkedEntityList(IEnumerable<T> entities) : base(entities) { }

        public Guid[] Keys => this.Cast<T>().Select(e => e.ID).ToArray();

        public new T this[int index] => (T)base[index];
    }
}
