using Act.Framework;
using Act.SDK.Mapping;
using act.web.api.models.Companies;
using act.web.api.models.Contacts;
using act.web.api.models.Groups;
using act.web.api.models.Opportunities;
using act.web.api.models.Utilities;
using Microsoft.AspNet.OData.Query;
using System;
using System.Collections.Generic;
using System.Linq;

namespace act.web.api.Services
{
	/// <summary>
	/// Interface that defines the OpportunitiesService contract.
	/// </summary>
	public interface IOpportunitiesService
	{
		/// <summary>
		/// Gets a specified opportunity.
		/// </summary>
		/// <param name="id">Opportunity identifier.</param>
		/// <param name="framework"><see cref="ActFramework" /> object.</param>
		/// <param name="mappers">Mapper dependencies.</param>
		/// <returns>The <see cref="Opportunity" /> object for the specified opportunity identifier.</returns>
		Opportunity GetById(Guid id, ActFramework framework, IDictionary<Type, Mapper> mappers);

		/// <summary>
		///  Creates a new opportunity.
		/// </summary>
		/// <param name="opportunity">Opportunity model to create.</param>
		/// <param name="framework"><see cref="ActFramework" /> object.</param>
		/// <param name="mappers">Mapper dependencies.</param>
		/// <returns>The created Opportunity model.</returns>
		Opportunity CreateOpportunity(Opportunity opportunity, ActFramework framework, IDictionary<Type, Mapper> mappers);

		/// <summary>
		///  Deletes a specified opportunity.
		/// </summary>
		/// <param name="id">Opportunity identifier.</param>
		/// <param name="framework"><see cref="ActFramework" /> object.</param>
		/// <returns>True if the specified opportunity was deleted. Otherwise, false.</returns>
		bool DeleteOpportunity(Guid id, ActFramework framework);

		/// <summary>
		///  Updates a specified opportunity.
		/// </summary>
		/// <param name="opportunity">Modified Opportunity model.</param>
		/// <param name="partial">Indicates whether to apply partial updates.</param>
		/// <param name="framework"><see cref="ActFramework" /> object.</param>
		/// <param name="mappers">Mapper dependencies.</param>
		/// <returns>The updated opportunity model.</returns>
		Opportunity UpdateOpportunity(Opportunity opportunity, bool partial, ActFramework framework, IDictionary<Type, Mapper> mappers);

		/// <summary>
		/// Gets a list of opportunities.
		/// </summary>
		/// <param name="framework"><see cref="ActFramework" /> object.</param>
		/// <param name="mappers">Mapper dependencies.</param>
		/// <param name="options">ODataQueryOptions.</param>
		/// <param name="pagination">Pagination settings.</param>
		/// <returns>Collection of <see cref="Opportunity"/>.</returns>
		IQueryable GetAll(ActFramework framework, IDictionary<Type, Mapper> mappers, ODataQueryOptions<Opportunity> options, Pagination pagination);

		/// <summary>
		/// Gets a list of opportunities.
		/// </summary>
		/// <param name="contactId">The contact identifier.</param>
		/// <param name="framework"><see cref="ActFramework" /> object.</param>
		/// <param name="mappers">Mapper dependencies.</param>
		/// <param name="options">ODataQueryOptions.</param>
		/// <param name="pagination">Pagination settings.</param>
		/// <returns>Collection of <see cref="Opportunity"/>.</returns>
		IQueryable GetOpportunitiesByContact(Guid contactId, ActFramework framework, IDictionary<Type, Mapper> mappers, ODataQueryOptions<Opportunity> options, Pagination pagination);

		/// <summary>
		/// Gets a list of opportunities.
		/// </summary>
		/// <param name="companyId">The company identifier.</param>
		/// <param name="includeCompanyContacts">Indicates whether opportunities related to company contacts are returned.</param>
		/// <param name="framework"><see cref="ActFramework" /> object.</param>
		/// <param name="mappers">Mapper dependencies.</param>
		/// <param name="options">ODataQueryOptions.</param>
		/// <param name="pagination">Pagination settings.</param>
		/// <returns>Collection of <see cref="Opportunity"/>.</returns>
		IQueryable GetOpportunitiesByCompany(Guid companyId, bool includeCompanyContacts, ActFramework framework, IDictionary<Type, Mapper> mappers, ODataQueryOptions<Opportunity> options, Pagination pagination);

		/// <summary>
		/// Gets a list of opportunities.
		/// </summary>
		/// <param name="groupId">The group identifier.</param>
		/// <param name="framework"><see cref="ActFramework" /> object.</param>
		/// <param name="mappers">Mapper dependencies.</param>
		/// <param name="options">ODataQueryOptions.</param>
		/// <param name="pagination">Pagination settings.</param>
		/// <returns>Collection of <see cref="Opportunity"/>.</returns>
		IQueryable GetOpportunitiesByGroup(Guid groupId, ActFramework framework, IDictionary<Type, Mapper> mappers, ODataQueryOptions<Opportunity> options, Pagination pagination);

		/// <summary>
		/// Gets a list of opportunities.
		/// </summary>
		/// <param name="ids">The identifiers.</param>
		/// <param name="framework"><see cref="ActFramework" /> object.</param>
		/// <param name="mappers">Mapper dependencies.</param>
		/// <param name="options">ODataQueryOptions.</param>
		/// <param name="pagination">Pagination settings.</param>
		/// <returns>Collection of <see cref="Opportunity"/>.</returns>
		IQueryable GetByIds(Guid[] ids, ActFramework framework, IDictionary<Type, Mapper> mappers, ODataQueryOptions<Opportunity> options, Pagination pagination);

		/// <summary>
		/// Gets a collection of processes.
		/// </summary>
		/// <param name="framework"><see cref="ActFramework" /> object.</param>
		/// <param name="mappers">Mapper dependencies.</param>
		/// <param name="options">Options such as filter, sorting, etc.</param>
		/// <returns>A collection of <see cref="Process"/>.</returns>
		IQueryable GetProcesses(ActFramework framework, IDictionary<Type, Mapper> mappers, ODataQueryOptions<Process> options);

		/// <summary>
		/// Gets a specific process.
		/// </summary>
		/// <param name="processId">Specified process identifier.</param>
		/// <param name="framework"><see cref="ActFramework" /> object.</param>
		/// <param name="mappers">Mapper dependencies.</param>
		/// <returns>The specified <see cref="Process"/>.</returns>
		Process GetProcess(Guid processId, ActFramework framework, IDictionary<Type, Mapper> mappers);

		/// <summary>
		///  Deletes a specified process.
		/// </summary>
		/// <param name="id">Process identifier.</param>
		/// <param name="framework"><see cref="ActFramework" /> object.</param>
		/// <returns>True if the specified process was deleted. Otherwise, false.</returns>
		bool DeleteProcess(Guid id, ActFramework framework);

		/// <summary>
		/// Adds a new process to the database.
		/// </summary>
		/// <param name="process">Process model to create.</param>
		/// <param name="framework"><see cref="ActFramework" /> object.</param>
		/// <param name="mappers">Mapper dependencies.</param>
		/// <returns>The created <see cref="Process"/> model.</returns>
		Process AddProcess(ProcessRequest process, ActFramework framework, IDictionary<Type, Mapper> mappers);

		/// <summary>
		/// Updates a specified process.
		/// </summary>
		/// <param name="id">Process identifier.</param>
		/// <param name="process">Process model to update.</param>
		/// <param name="partial">Indicates whether to apply partial update.</param>
		/// <param name="framework"><see cref="ActFramework" /> object.</param>
		/// <param name="mappers">Mapper dependencies.</param>
		/// <returns>The modified <see cref="Process"/> model.</returns>
		Process UpdateProcess(Guid id, Process process, bool partial, ActFramework framework, IDictionary<Type, Mapper> mappers);

		/// <summary>
		/// Gets a collection of stages.
		/// </summary>
		/// <param name="framework"><see cref="ActFramework" /> object.</param>
		/// <param name="mappers">Mapper dependencies.</param>
		/// <param name="options">Options such as filter, sorting, etc.</param>
		/// <returns>A collection of <see cref="Stage"/>.</returns>
		IQueryable GetStages(ActFramework framework, IDictionary<Type, Mapper> mappers, ODataQueryOptions<Stage> options);

		/// <summary>
		/// Gets a collection of stages.
		/// </summary>
		/// <param name="processId">Process identifier.</param>
		/// <param name="framework"><see cref="ActFramework" /> object.</param>
		/// <param name="mappers">Mapper dependencies.</param>
		/// <param name="options">Options such as filter, sorting, etc.</param>
		/// <returns>A collection of <see cref="Stage"/>.</returns>
		IQueryable GetStages(Guid processId, ActFramework framework, IDictionary<Type, Mapper> mappers, ODataQueryOptions<Stage> options);

		/// <summary>
		/// Gets a specific stage.
		/// </summary>
		/// <param name="stageId">Specified stage identifier.</param>
		/// <param name="framework"><see cref="ActFramework" /> object.</param>
		/// <param name="mappers">Mapper dependencies.</param>
		/// <returns>The specified <see cref="Stage"/>.</returns>
		Stage GetStage(Guid stageId, ActFramework framework, IDictionary<Type, Mapper> mappers);

		/// <summary>
		///  Deletes a specified stage.
		/// </summary>
		/// <param name="id">Stage identifier.</param>
		/// <param name="framework"><see cref="ActFramework" /> object.</param>
		/// <returns>True if the specified stage was deleted. Otherwise, false.</returns>
		bool DeleteStage(Guid id, ActFramework framework);

		/// <summary>
		/// Adds a new stage to the database.
		/// </summary>
		/// <param name="processId">The process identifier.</param>
		/// <param name="newStage">Stage model to create.</param>
		/// <param name="framework"><see cref="ActFramework" /> object.</param>
		/// <param name="mappers">Mapper dependencies.</param>
		/// <returns>The created <see cref="Stage"/> model.</returns>
		Stage AddStage(Guid processId, StageInfo newStage, ActFramework framework, IDictionary<Type, Mapper> mappers);

		/// <summary>
		/// Updates a specified stage.
		/// </summary>
		/// <param name="id">Stage identifier.</param>
		/// <param name="newStage">Stage model to update.</param>
		/// <param name="partial">Indicates whether to apply partial update.</param>
		/// <param name="framework"><see cref="ActFramework" /> object.</param>
		/// <param name="mappers">Mapper dependencies.</param>
		/// <returns>The modified <see cref="Stage"/> model.</returns>
		Stage UpdateStage(Guid id, Stage newStage, bool partial, ActFramework framework, IDictionary<Type, Mapper> mappers);

		/// <summary>
		/// Adds and removes contacts on the opportunity in one call. The id is the opportunity
		/// identifier, as in the other members. This returns EmbeddedContact items, while
		/// AddContacts returns full Contact models.
		/// </summary>
		IEnumerable<EmbeddedContact> UpdateContacts(Guid id, Guid[] added, Guid[] removed, ActFramework framework, IDictionary<Type, Mapper> mappers);

		/// <summary>
		/// Links the given contacts to the opportunity and returns them as Contact models.
		/// </summary>
		IEnumerable<Contact> AddContacts(Guid id, Guid[] contacts, ActFramework framework, IDictionary<Type, Mapper> mappers);

		/// <summary>
		/// Unlinks the given contacts from the opportunity. It reports only success as a flag and
		/// returns no entities, unlike AddContacts.
		/// </summary>
		bool RemoveContacts(Guid id, Guid[] contacts, ActFramework framework, IDictionary<Type, Mapper> mappers);

		/// <summary>
		/// Adds and removes groups on the opportunity in one call, taking separate added and
		/// removed arrays, as UpdateContacts does.
		/// </summary>
		IEnumerable<Group> UpdateGroups(Guid id, Guid[] added, Guid[] removed, ActFramework framework, IDictionary<Type, Mapper> mappers);

		/// <summary>
		/// Links the given groups to the opportunity and returns them as Group models.
		/// </summary>
		IEnumerable<Group> AddGroups(Guid id, Guid[] groups, ActFramework framework, IDictionary<Type, Mapper> mappers);

		/// <summary>
		/// Unlinks the given groups from the opportunity and returns only a success flag.
		/// </summary>
		bool RemoveGroups(Guid id, Guid[] groups, ActFramework framework, IDictionary<Type, Mapper> mappers);

		/// <summary>
		/// Adds and removes companies on the opportunity in one call, taking separate added and
		/// removed arrays, as UpdateContacts does.
		/// </summary>
		IEnumerable<Company> UpdateCompanies(Guid id, Guid[] added, Guid[] removed, ActFramework framework, IDictionary<Type, Mapper> mappers);

		/// <summary>
		/// Links the given companies to the opportunity and returns them as Company models.
		/// </summary>
		IEnumerable<Company> AddCompanies(Guid id, Guid[] companies, ActFramework framework, IDictionary<Type, Mapper> mappers);

		/// <summary>
		/// Unlinks the given companies from the opportunity and returns only a success flag.
		/// </summary>
		bool RemoveCompanies(Guid id, Guid[] companies, ActFramework framework, IDictionary<Type, Mapper> mappers);

		/// <summary>
		/// Converts a domain opportunity to the API model. It takes no framework, so the caller
		/// must work out the stage count and whether related entities exist, and pass them in.
		/// </summary>
		Opportunity MapOpportunity(Act.Framework.Opportunities.Opportunity domainOpportunity, int stageCount, bool hasRelatedEntities, IDictionary<Type, Mapper> mappers);

		/// <summary>
		/// Reads the access level currently set on the opportunity.
		/// </summary>
		AccessLevel GetOpportunityAccessLevel(Guid opportunityId, ActFramework framework);

		/// <summary>
		/// Applies the given access level to the opportunity and returns an AccessLevel.
		/// </summary>
		AccessLevel SetAccessors(Guid opportunityId, AccessLevel accessLevel, ActFramework framework);

		/// <summary>
		/// Adds a product line to the opportunity named by id and returns the stored product.
		/// </summary>
		OpportunityProduct AddProduct(Guid id, OpportunityProduct product, ActFramework framework, IDictionary<Type, Mapper> mappers);

		/// <summary>
		/// Unlike GetProduct, no product identifier is passed, so the product to change is carried
		/// in the model. The id names the opportunity.
		/// </summary>
		OpportunityProduct UpdateProduct(Guid id, OpportunityProduct product, bool partial, ActFramework framework, IDictionary<Type, Mapper> mappers);

		/// <summary>
		/// Gets one product of the opportunity; id is the opportunity and productId is the product.
		/// </summary>
		OpportunityProduct GetProduct(Guid id, Guid productId, ActFramework framework, IDictionary<Type, Mapper> mappers);

		/// <summary>
		/// Removes the given products from the opportunity and returns only a success flag.
		/// </summary>
		bool RemoveProducts(Guid id, Guid[] products, ActFramework framework, IDictionary<Type, Mapper> mappers);
	}
}
