/*
 * Declares the company operations. These are create, read, update and delete of company records,
 * linking and unlinking contacts and opportunities, reading divisions and web info, and reading or
 * setting a company's access level. Each member takes the ActFramework, and most also take the SDK
 * mappers keyed by type. Get, the GetBy reads and GetDivisions take OData options with a
 * Pagination and return an untyped IQueryable. The using aliases bind Company, SubCompany,
 * Contact, AccessLevel and Opportunity to the web API model types.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Act.Framework;
using Act.SDK.Mapping;
using act.web.api.models.Users;
using act.web.api.models.Utilities;
using Microsoft.AspNet.OData.Query;
using Company = act.web.api.models.Companies.Company;
using SubCompany = act.web.api.models.Companies.SubCompany;
using Contact = act.web.api.models.Contacts.Contact;
using AccessLevel = act.web.api.models.Contacts.AccessLevel;
using Opportunity = act.web.api.models.Opportunities.Opportunity;

namespace act.web.api.Services
{
    /// <summary>
    /// Companies: their records, their contacts and opportunities, their divisions, their access
    /// levels and the web info kept for them.
    /// </summary>
    public interface ICompaniesService
    {
        /// <summary>
        /// AddContact links one contact and returns a Contact. AddContacts and AddOpportunities
        /// take arrays of ids and return sequences.
        /// </summary>
        Contact AddContact(Guid id, Guid contactId, ActFramework framework, IDictionary<Type, Mapper> mappers);
        IEnumerable<Contact> AddContacts(Guid id, Guid[] contacts, ActFramework framework, IDictionary<Type, Mapper> mappers);
        IEnumerable<Opportunity> AddOpportunities(Guid id, Guid[] opportunities, ActFramework framework, IDictionary<Type, Mapper> mappers);
        Company Create(Company company, ActFramework framework, IDictionary<Type, Mapper> mappers);
        bool Delete(Guid id, ActFramework framework);
        bool DeleteContacts(Guid id, Guid[] contacts, ActFramework framework, IDictionary<Type, Mapper> mappers);
        bool DeleteOpportunities(Guid id, Guid[] opportunities, ActFramework framework, IDictionary<Type, Mapper> mappers);
        IQueryable Get(ActFramework framework, IDictionary<Type, Mapper> mappers, ODataQueryOptions<Company> options, Pagination pagination);
        Company Get(Guid id, ActFramework framework, IDictionary<Type, Mapper> mappers);
        /// <summary>
        /// GetByActivity keys on a string id, while GetByContact and GetByOpportunity take Guids.
        /// </summary>
        IQueryable GetByActivity(string id, ActFramework framework, IDictionary<Type, Mapper> mappers, ODataQueryOptions<Company> options, Pagination pagination);
        IQueryable GetByContact(Guid id, ActFramework framework, IDictionary<Type, Mapper> mappers, ODataQueryOptions<Company> options, Pagination pagination);
        IQueryable GetByOpportunity(Guid id, ActFramework framework, IDictionary<Type, Mapper> mappers, ODataQueryOptions<Company> options, Pagination pagination);
        AccessLevel GetCompanyAccessLevel(Guid companyId, ActFramework framework);
        IQueryable GetDivisions(Guid id, ActFramework framework, IDictionary<Type, Mapper> mappers, ODataQueryOptions<SubCompany> options, Pagination pagination);
        /// <summary>
        /// GetWebInfo takes OData options but no company id, Pagination or mappers.
        /// </summary>
        IQueryable GetWebInfo(ActFramework framework, ODataQueryOptions<WebInfo> options);
        /// <summary>
        /// RemoveContact, unlike DeleteContacts, takes a single contact and no mappers.
        /// </summary>
        bool RemoveContact(Guid id, Guid contactId, ActFramework framework);
        AccessLevel SetAccessors(Guid companyId, AccessLevel accessLevel, ActFramework framework);
        /// <summary>
        /// partial defaults to false, so omitting it asks for a full update.
        /// </summary>
        Company Update(Company company, ActFramework framework, IDictionary<Type, Mapper> mappers, bool partial = false);
        /// <summary>
        /// UpdateWebInfo takes string ids for the company and the link, and returns an IQueryable
        /// rather than a single record.
        /// </summary>
        IQueryable UpdateWebInfo(string id, string linkId, HyperLinks hyperLink, ActFramework framework);
    }
}
