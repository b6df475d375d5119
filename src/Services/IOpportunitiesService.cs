/*
 * Defines what the API does with opportunities: creating, reading, updating and deleting them;
 * attaching companies, contacts, groups and products; controlling access; and maintaining the
 * sales processes and stages an opportunity moves through. Each method receives the ActFramework
 * session and, where models are produced, the mapper dictionary, so the contract keeps no state
 * between calls. Collection reads accept OData options and Pagination and return a non-generic
 * IQueryable, while single reads return API models. MapOpportunity, which converts a framework
 * opportunity into the API model, is the one member that takes neither a session nor an id.
 */
using act.web.api.models.Companies;
using act.web.api.models.Contacts;
using act.web.api.models.Groups;
using act.web.api.models.Opportunities;
using Act.Framework;
using Act.SDK.Mapping;
using Microsoft.AspNet.OData.Query;
using System;
using System.Collections.Generic;
using act.web.api.models.Utilities;
using System.Linq;
using System.Web.Http;

namespace act.web.api.Services
{
    public interface IOpportunitiesService
    {

        /// <summary>
        /// AddCompnies
        /// </summary>
        /// <param name="id">Opportunity ID</param>
        /// <param name="companies">Companies</param>
        /// <param name="framework"></param>
        /// <param name="mappers"></param>
        /// <returns></returns>
        IEnumerable<Company> AddCompanies(Guid id, Guid[] companies, ActFramework framework, IDictionary<Type, Mapper> mappers);

        /// <summary>
        /// AddSecondaries
        /// </summary>
        /// <param name="id">Opportunity ID</param>
        /// <param name="contacts">Contacts</param>
        /// <param name="framework"></param>
        /// <param name="mappers"></param>
        /// <returns></returns>
        System.Collections.Generic.IEnumerable<Contact> AddContacts(Guid id, Guid[] contacts, ActFramework framework, System.Collections.Generic.IDictionary<System.Type, Mapper> mappers);

        /// <summary>
        /// AddGroups
        /// </summary>
        /// <param name="id">Opportunity ID</param>
        /// <param name="groups">Groups</param>
        /// <param name="framework"></param>
        /// <param name="mappers"></param>
        /// <returns></returns>
        IEnumerable<Group> AddGroups(Guid id, Guid[] groups, ActFramework framework, IDictionary<Type, Mapper> mappers);

        /// <summary>
        /// RemoveCompanies
        /// </summary>
        /// <param name="id"></param>
        /// <param name="companies"></param>
        /// <param name="framework"></param>
        /// <param name="mappers"></param>
        /// <returns></returns>
        bool RemoveCompanies(Guid id, Guid[] companies, ActFramework framework, IDictionary<Type, Mapper> mappers);

        /// <summary>
        /// RemoveSecondaries
        /// </summary>
        /// <param name="id">Opportunity ID</param>
        /// <param name="contacts">Contacts</param>
        /// <param name="framework"></param>
        /// <param name="mappers"></param>
        /// <returns></returns>
        bool RemoveContacts(Guid id, Guid[] contacts, ActFramework framework, IDictionary<Type, Mapper> mappers);

        /// <summary>
        /// RemoveGroups
        /// </summary>
        /// <param name="id">Opportunity ID</param>
        /// <param name="groups">Groups</param>
        /// <param name="framework"></param>
        /// <param name="mappers"></param>
        /// <returns></returns>
        bool RemoveGroups(Guid id, Guid[] groups, ActFramework framework, IDictionary<Type, Mapper> mappers);

        /// <summary>
        /// UpdateCompanies
        /// </summary>
        /// <param name="id">Opportunity ID.</param>
        /// <param name="added">added</param>
        /// <param name="removed">Removed</param>
        /// <param name="framework"></param>
        /// <param name="mappers"></param>
        /// <returns></returns>
        IEnumerable<Company> UpdateCompanies(Guid id, Guid[] added, Guid[] removed, ActFramework framework, IDictionary<Type, Mapper> mappers);

        /// <summary>
        /// Products are removed in bulk by an id array, while AddProduct and UpdateProduct work on
        /// one OpportunityProduct at a time.
        /// </summary>
        bool RemoveProducts(Guid id, Guid[] products, ActFramework framework, IDictionary<Type, Mapper> mappers);
        /// <summary>
        /// UpdateContacts
        /// </summary>
        /// <param name="id">Opportunity ID</param>
        /// <param name="added">Added</param>
        /// <param name="removed">Removed</param>
        /// <param name="framework"></param>
        /// <param name="mappers"></param>
        /// <returns></returns>
        IEnumerable<EmbeddedContact> UpdateContacts(Guid id, Guid[] added, Guid[] removed, ActFramework framework, IDictionary<Type, Mapper> mappers);

        /// <summary>
        /// UpdateGroups
        /// </summary>
        /// <param name="id">Opportunity ID</param>
        /// <param name="added">Added</param>
        /// <param name="removed">Removed</param>
        /// <param name="framework"></param>
        /// <param name="mappers"></param>
        /// <returns></returns>
        IEnumerable<Group> UpdateGroups(Guid id, Guid[] added, Guid[] removed, ActFramework framework, IDictionary<Type, Mapper> mappers);

        
        /// <summary>
        /// GetAll
        /// </summary>
        /// <param name="framework"></param>
        /// <param name="mappers"></param>
        /// <param name="options"></param>
        /// <returns></returns>
        IQueryable GetAll(ActFramework framework, IDictionary<Type, Mapper> mappers, ODataQueryOptions<Opportunity> options, Pagination pagination);

        /// <summary>
        /// GetByContact
        /// </summary>
        /// <param name="contactId">Contact ID</param>
        /// <returns></returns>
        IQueryable GetByContact(Guid contactId, ActFramework framework, IDictionary<Type, Mapper> mappers, ODataQueryOptions<Opportunity> options, Pagination pagination);

        /// <summary>
        /// Gets a collection of opps related to a company based on the assocation flag value.
        /// </summary>
        /// <param name="companyId">Company ID</param>
        /// <param name="includeCompanyContacts">Dependent upon this flag the results will include opps associated with only the
        /// company or those associated with the company and the contacts of the company.</param>
        /// <returns>Queryable of opps.</returns>
        IQueryable GetByCompany(Guid companyId, bool includeCompanyContacts, ActFramework framework, IDictionary<Type, Mapper> mappers, ODataQueryOptions<Opportunity> options, Pagination pagination);

        /// <summary>
        /// GetByGroup
        /// </summary>
        /// <param name="groupId">Group ID</param>
        /// <returns></returns>
        IQueryable GetByGroup(Guid groupId, ActFramework framework, IDictionary<Type, Mapper> mappers, ODataQueryOptions<Opportunity> options, Pagination pagination);

        /// <summary>
        /// Gets the set of opportunities that are attached to this entity which isn't a type of contact, company nor group.
        /// </summary>
        /// <param name="entityName">Entity name as it appears in the database the corresponding entity type model name with optional suffix of the word 'id'.</param>
        /// <param name="id">Instance identifier. This value should be the value of the primary key of the instance data in the database.</param>
        /// <param name="framework"></param>
        /// <param name="mappers"></param>
        /// <param name="options"></param>
        /// <returns></returns>
        IQueryable GetByCustomEntity(string entityName, Guid id, ActFramework framework, IDictionary<Type, Mapper> mappers, ODataQueryOptions<Opportunity> options, Pagination pagination);

        /// <summary>
        /// Writes the access level for one opportunity and returns an AccessLevel. It pairs with
        /// GetOpportunityAccessLevel, which reads it; neither takes mappers.
        /// </summary>
        models.Contacts.AccessLevel SetAccessors(Guid opportunityId, models.Contacts.AccessLevel accessLevel, ActFramework framework);

        AccessLevel GetOpportunityAccessLevel(Guid opportunityId, ActFramework framework);

        /// <summary>
        /// GetById
        /// </summary>
        /// <param name="id">Opportunity ID</param>
        /// <returns></returns>
        models.Opportunities.Opportunity GetById(Guid id, ActFramework framework, IDictionary<Type, Mapper> mappers);

        /// <summary>
        /// Fetches several opportunities by an id array and still takes OData options and
        /// Pagination, so a batch lookup can be filtered and paged like the other lists.
        /// </summary>
        IQueryable GetByIds(Guid[] ids, ActFramework framework, IDictionary<Type, Mapper> mappers, ODataQueryOptions<Opportunity> options, Pagination pagination);

        /// <summary>
        /// Create
        /// </summary>
        /// <param name="opportunity">Opportunity</param>
        /// <returns></returns>
        models.Opportunities.Opportunity CreateOpportunity(models.Opportunities.Opportunity opportunity, ActFramework framework, IDictionary<Type, Mapper> mappers);

        /// <summary>
        /// Update
        /// </summary>
        /// <param name="opportunity">Opportunity</param>
        /// <returns></returns>
        models.Opportunities.Opportunity UpdateOpportunity(models.Opportunities.Opportunity opportunity, Boolean partial, ActFramework framework, IDictionary<Type, Mapper> mappers);

        /// <summary>
        /// Delete
        /// </summary>
        /// <param name="id">Opportunity ID</param>
        /// <returns></returns>
        bool DeleteOpportunity(Guid id, ActFramework framework);

        IQueryable GetProcesses(ActFramework framework, IDictionary<Type, Mapper> mappers, ODataQueryOptions<Process> options);
        Process GetProcess(Guid processId, ActFramework framework, IDictionary<Type, Mapper> mappers);

        /// <summary>
        /// Takes a ProcessRequest rather than a Process, so the create input and the returned
        /// process are different types.
        /// </summary>
        Process AddProcess(ProcessRequest process,ActFramework framework, IDictionary<Type, Mapper> mappers);

        /// <summary>
        /// Update Process
        /// </summary>
        /// <param name="id"></param>
        /// <param name="process"></param>
        /// <returns></returns>
        Process UpdateProcess(Guid id, Process process, Boolean partial, ActFramework framework, IDictionary<Type, Mapper> mappers);

        bool DeleteProcess(Guid id,  ActFramework framework);

        /// <summary>
        /// GetProduct takes the same id plus a productId, so a product line is addressed within one
        /// opportunity rather than by product id alone.
        /// </summary>
        OpportunityProduct AddProduct(Guid id, OpportunityProduct product, ActFramework framework, IDictionary<Type, Mapper> mappers);

        OpportunityProduct UpdateProduct(Guid id, OpportunityProduct product, Boolean partial, ActFramework framework, IDictionary<Type, Mapper> mappers);

        OpportunityProduct GetProduct(Guid id, Guid productId, ActFramework framework, IDictionary<Type, Mapper> mappers);

        /// <summary>
        /// Processes and stages form a two-level hierarchy. The parameterless overload lists stages
        /// across all processes, while the overload with processId limits the list to that one
        /// process.
        /// </summary>
        IQueryable GetStages(ActFramework framework, IDictionary<Type, Mapper> mappers, ODataQueryOptions<Stage> options);
        IQueryable GetStages(Guid processId, ActFramework framework, IDictionary<Type, Mapper> mappers, ODataQueryOptions<Stage> options);

        /// <summary>
        /// Gets a Stage
        /// </summary>
        /// <param name="stageId">Stage id</param>
        /// <returns></returns>
        Stage GetStage(Guid stageId, ActFramework framework, IDictionary<Type, Mapper> mappers);

        /// <summary>
        /// A new stage is described by StageInfo and must name its owning process, whereas
        /// UpdateStage takes a full Stage and an explicit partial flag.
        /// </summary>
        Stage AddStage(Guid processId, StageInfo newStage, ActFramework framework, IDictionary<Type, Mapper> mappers);

        /// <summary>
        /// UpdateStage 
        /// </summary>
        /// <param name="id"></param>
        /// <param name="newStage"></param>
        /// <returns></returns>
        Stage UpdateStage(Guid id, Stage newStage, Boolean partial, ActFramework framework, IDictionary<Type, Mapper> mappers);

        /// <summary>
        /// DeleteStage
        /// </summary>
        /// <param name="id">Stage ID.</param>
        /// <returns></returns>
        bool DeleteStage(Guid id, ActFramework framework);

        /// <summary>
        /// Receives no ActFramework, so the stage count and the related-entity flag come from the
        /// caller as plain values. For example, a caller that already counted 5 stages for the
        /// opportunity's process passes 5.
        /// </summary>
        Opportunity MapOpportunity(Act.Framework.Opportunities.Opportunity domainOpportunity, int stageCount, Boolean hasRelatedEntities, IDictionary<Type, Mapper> mappers);
    }
}
