using Act.Framework;
using Act.SDK.Mapping;
using act.web.api.models.Opportunities;
using act.web.api.models.Products;
using act.web.api.models.Utilities;
using Microsoft.AspNet.OData.Query;
using System;
using System.Collections.Generic;
using System.Linq;

namespace act.web.api.Services
{
	/// <summary>
	/// Interface that defines the ProductsService contract.
	/// </summary>
	public interface IProductsService
	{
		/// <summary>
		/// Gets a list of products.
		/// </summary>
		/// <param name="framework"><see cref="ActFramework" /> object.</param>
		/// <param name="mappers">Mapper dependencies.</param>
		/// <param name="options">ODataQueryOptions.</param>
		/// <param name="pagination">Pagination settings.</param>
		/// <returns>Collection of <see cref="Product"/>.</returns>
		IQueryable Get(ActFramework framework, IDictionary<Type, Mapper> mappers, ODataQueryOptions<Product> options, Pagination pagination);

		/// <summary>
		/// Gets a product by identifier.
		/// </summary>
		/// <param name="id">Product identifier.</param>
		/// <param name="framework"><see cref="ActFramework" /> object.</param>
		/// <param name="mappers">Mapper dependencies.</param>
		/// <returns>The specified <see cref="Product"/>.</returns>
		Product Get(Guid id, ActFramework framework, IDictionary<Type, Mapper> mappers);

		/// <summary>
		/// Gets products associated to an opportunity.
		/// </summary>
		/// <param name="id">Opportunity identifier.</param>
		/// <param name="framework"><see cref="ActFramework" /> object.</param>
		/// <param name="mappers">Mapper dependencies.</param>
		/// <param name="options">ODataQueryOptions.</param>
		/// <param name="pagination">Pagination settings.</param>
		/// <returns>Collection of <see cref="OpportunityProduct"/>.</returns>
		IQueryable GetByOpportunity(Guid id, ActFramework framework, IDictionary<Type, Mapper> mappers, ODataQueryOptions<OpportunityProduct> options, Pagination pagination);

		/// <summary>
		/// Gets one product line of an opportunity. Unlike the collection overload, it takes no
		/// query options and no pagination.
		/// </summary>
		OpportunityProduct GetByOpportunity(Guid id, Guid productId, ActFramework framework, IDictionary<Type, Mapper> mappers);

		/// <summary>
		/// Creates a product in the catalogue and returns the stored model.
		/// </summary>
		Product Create(Product product, ActFramework framework, IDictionary<Type, Mapper> mappers);

		/// <summary>
		/// Deletes the product and reports success as a flag.
		/// </summary>
		bool Delete(Guid id, ActFramework framework);

		/// <summary>
		/// Updates the product named by id. Partial must be passed explicitly here because it has
		/// no default.
		/// </summary>
		Product Update(Guid id, Product product, bool partial, ActFramework framework, IDictionary<Type, Mapper> mappers);
	}
}
