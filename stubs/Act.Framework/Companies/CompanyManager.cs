// Stand-in for the CRM engine's company manager: creates, finds, lists and deletes COMPANY rows and keeps their static contacts.
using System;
using System.Collections.Generic;
using System.Linq;
using Act.Framework.Contacts;
using Act.Framework.Entities;
using Act.Framework.Opportunities;
using Act.Shared.Collections;

namespace Act.Framework.Companies
{
    public partial class CompanyManager : EntityManager
    {
        internal CompanyManager(ActFramework framework) : base(framework, RecordType.Company, "COMPANY") { }

        CompanyList List(IEnumerable<Store.Row> rows) => new CompanyList(rows.Select(r => new Company(this, r)));

        /// <summary>A new company that all users may see; Update stores it.</summary>
        public Company CreateCompany() => new Company(this, new Store.Row(Guid.NewGuid())) { AccessType = MutableEntities.AccessType.AllUsers };

        /// <summary>Deletes the company and its links; its divisions lose their parent and its contacts their link.</summary>
        public void DeleteCompany(Company company)
        {
            lock (Framework.Store.Sync)
            {
                Table.Remove(company.ID);
                foreach (var division in Table.Rows.Where(r => (Guid?)r["PARENTID"] == company.ID))
                    division["PARENTID"] = null;
                foreach (var contact in Framework.Contacts.Table.Rows.Where(r => (Guid?)r["COMPANYID"] == company.ID))
                    contact["COMPANYID"] = null;
                new Store.Links(Framework.Store, "COMPANY_CONTACT").RemoveAll("COMPANYID", company.ID);
                new Store.Links(Framework.Store, "OPPORTUNITY_COMPANY").RemoveAll("COMPANYID", company.ID);
            }
        }

        public CompanyList GetCompanies(SortCriteria[] sort) => GetCompanies(sort, null);

        public CompanyList GetCompanies(SortCriteria[] sort, IFilterCriteria[] filters)
        {
            lock (Framework.Store.Sync)
                return List(Store.Query.Apply(Table.Rows, filters, sort));
        }

        /// <summary>The companies with these ids, in the order of the sort keys (else of the ids).</summary>
        public CompanyList GetCompaniesByID(SortCriteria[] sort, params Guid[] ids)
        {
            lock (Framework.Store.Sync)
                return List(Store.Query.Apply((ids ?? new Guid[0]).Distinct().Select(Table.Get).Where(r => r != null), null, sort));
        }

        CompanyList ByIDs(Guid[] ids, SortCriteria[] sort, IFilterCriteria[] filters)
        {
            lock (Framework.Store.Sync)
                return List(Store.Query.Apply(ids.Distinct().Select(Table.Get).Where(r => r != null), filters, sort));
        }

        /// <summary>The companies that hold the contact as a static contact.</summary>
        public CompanyList GetCompaniesByStaticContact(Contact contact, SortCriteria[] sort, IFilterCriteria[] filters = null)
            => ByIDs(new Store.Links(Framework.Store, "COMPANY_CONTACT").Get("CONTACTID", contact.ID, "COMPANYID"), sort, filters);

        /// <summary>The companies linked to the opportunity.</summary>
        public CompanyList GetCompaniesByStaticOpportunity(Opportunity opportunity, SortCriteria[] sort, IFilterCriteria[] filters = null)
            => ByIDs(new Store.Links(Framework.Store, "OPPORTUNITY_COMPANY").Get("OPPORTUNITYID", opportunity.ID, "COMPANYID"), sort, filters);

        /// <summary>The divisions whose parent is the company.</summary>
        public CompanyList GetSubCompanies(Company company, SortCriteria[] sort, IFilterCriteria[] filters)
        {
            lock (Framework.Store.Sync)
                return List(Store.Query.Apply(Table.Rows.Where(r => company != null && (Guid?)r["PARENTID"] == company.ID), filters, sort));
        }

        /// <summary>Takes the contact off the removed companies' static contacts and puts it on the added ones'.</summary>
        public void UpdateContactStaticMembership(Contact contact, CompanyList removed, CompanyList added)
        {
            var links = new Store.Links(Framework.Store, "COMPANY_CONTACT");
            foreach (var company in removed ?? new CompanyList())
                links.Remove("COMPANYID", company.ID, "CONTACTID", contact.ID);
            foreach (var company in added ?? new CompanyList())
                links.Add("COMPANYID", company.ID, "CONTACTID", contact.ID);
        }
    }
}
