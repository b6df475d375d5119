// Stand-in for the CRM engine's opportunity manager: creates, finds, lists and deletes OPPORTUNITY rows and keeps their links.
using System;
using System.Collections.Generic;
using System.Linq;
using Act.Framework.MutableEntities;
using Act.Shared.Collections;

namespace Act.Framework.Opportunities
{
    public partial class OpportunityManager
    {
        /// <summary>A new opportunity, open to all users, at the first stage of the first active process; Update stores it.</summary>
        public Opportunity CreateOpportunity()
        {
            var opportunity = new Opportunity(this, new Store.Row(Guid.NewGuid()));
            opportunity.Status = OpportunityStatus.Open;
            opportunity.AccessType = AccessType.AllUsers;
            var process = Framework.StageManager.Processes.FirstOrDefault(p => p.Status == ProcessStatus.Active && p.Stages.Length > 0);
            if (process != null)
                opportunity.Stage = process.Stages[0];
            return opportunity;
        }

        public void DeleteMutableEntity(Opportunity opportunity)
        {
            lock (Framework.Store.Sync)
            {
                Table.Remove(opportunity.ID);
                foreach (var kind in new[] { "CONTACT", "COMPANY", "GROUP" })
                    foreach (var link in LinkTable(kind).Rows.Where(r => (Guid?)r["OPPORTUNITYID"] == opportunity.ID).ToList())
                        LinkTable(kind).Remove(link.ID);
                foreach (var product in Framework.Products.OpportunityProductManager.RowsOf(opportunity.ID))
                    Framework.Products.OpportunityProductManager.Table.Remove(product.ID);
                foreach (var change in Framework.Store.Table("STAGE_HISTORY").Rows.Where(r => (Guid?)r["OPPORTUNITYID"] == opportunity.ID).ToList())
                    Framework.Store.Table("STAGE_HISTORY").Remove(change.ID);
            }
        }

        OpportunityList List(IEnumerable<Store.Row> rows) => new OpportunityList(rows.Select(r => new Opportunity(this, r)));

        /// <summary>The opportunities that meet the filters, in the order of the sort keys.</summary>
        public OpportunityList GetOpportunities(SortCriteria[] sort, IFilterCriteria[] filters)
        {
            lock (Framework.Store.Sync)
                return List(Store.Query.Apply(Table.Rows, filters, sort));
        }

        /// <summary>The opportunities with these ids that meet the filters, in the order of the sort keys.</summary>
        public OpportunityList GetOpportunities(Guid[] ids, SortCriteria[] sort = null, IFilterCriteria[] filters = null)
        {
            lock (Framework.Store.Sync)
                return List(Store.Query.Apply((ids ?? new Guid[0]).Distinct().Select(Table.Get).Where(r => r != null), filters, sort));
        }

        public OpportunityList GetOpportunitiesByID(SortCriteria[] sort, params Guid[] ids) => GetOpportunities(ids, sort);

        public OpportunityList GetOpportunitiesByContact(Guid contactId, SortCriteria[] sort, IFilterCriteria[] filters)
            => GetOpportunities(LinkedTo("CONTACT", new[] { contactId }), sort, filters);

        public OpportunityList GetOpportunitiesByGroup(Guid groupId, SortCriteria[] sort, IFilterCriteria[] filters)
            => GetOpportunities(LinkedTo("GROUP", new[] { groupId }), sort, filters);

        /// <summary>The company's opportunities and, when asked, those of the company's contacts.</summary>
        public OpportunityList GetOpportunitiesByCompany(Guid companyId, bool includeCompanyContacts, SortCriteria[] sort, IFilterCriteria[] filters)
        {
            var ids = LinkedTo("COMPANY", new[] { companyId });
            if (includeCompanyContacts)
            {
                var contacts = Framework.Store.Table("COMPANY_CONTACT").Rows.Where(r => (Guid?)r["COMPANYID"] == companyId).Select(r => (Guid)r["CONTACTID"]).ToArray();
                ids = ids.Concat(LinkedTo("CONTACT", contacts)).ToArray();
            }
            return GetOpportunities(ids, sort, filters);
        }

        public OpportunityList GetOpportunityAsOpportunityList(Opportunity opportunity) => new OpportunityList(new[] { opportunity });

        internal Store.Table LinkTable(string kind) => Framework.Store.Table("OPPORTUNITY_" + kind);

        /// <summary>The ids of the records of one kind (CONTACT, COMPANY, GROUP) linked to the opportunity.</summary>
        internal Guid[] Linked(Guid opportunityId, string kind)
        {
            lock (Framework.Store.Sync)
                return LinkTable(kind).Rows.Where(r => (Guid?)r["OPPORTUNITYID"] == opportunityId).Select(r => (Guid)r[kind + "ID"]).ToArray();
        }

        /// <summary>The ids of the opportunities linked to any of these records of one kind.</summary>
        internal Guid[] LinkedTo(string kind, Guid[] ids)
        {
            lock (Framework.Store.Sync)
                return LinkTable(kind).Rows.Where(r => ids.Contains((Guid)r[kind + "ID"])).Select(r => (Guid)r["OPPORTUNITYID"]).Distinct().ToArray();
        }

        internal void UpdateLinks(Guid opportunityId, string kind, Guid[] added, Guid[] removed)
        {
            lock (Framework.Store.Sync)
            {
                var table = LinkTable(kind);
                var current = Linked(opportunityId, kind);
                foreach (var id in (added ?? new Guid[0]).Distinct().Except(current))
                {
                    var link = table.Insert(Guid.NewGuid());
                    link["OPPORTUNITYID"] = opportunityId;
                    link[kind + "ID"] = id;
                }
                var gone = removed ?? new Guid[0];
                foreach (var link in table.Rows.Where(r => (Guid?)r["OPPORTUNITYID"] == opportunityId && gone.Contains((Guid)r[kind + "ID"])).ToList())
                    table.Remove(link.ID);
            }
        }
    }
}
