/*
 * Defines product catalog operations: create, read one item or an OData-paged list, update and
 * delete, plus reading the products attached to an opportunity.
 */
using act.web.api.models.Products;
using act.web.api.models.Utilities;
using Act.Framework;
using Act.SDK.Mapping;
using Microsoft.AspNet.OData.Query;
using System;
using System.Collections.Generic;
using System.Linq;
namespace act.web.api.Services
{
    public interface IProductsService
    {
        Product Create(Product product, ActFramework framework, IDictionary<Type, Mapper> mappers);
        bool Delete(Guid id, ActFramework framework);
        IQueryable Get(ActFramework framework, IDictionary<Type, Mapper> mappers, ODataQueryOptions<Product> options, Pagination pagination);
        Product Get(Guid id, ActFramework framework, IDictionary<Type, Mapper> mappers);
        /// <summary>
        /// Both GetByOpportunity overloads return OpportunityProduct models rather than the catalog
        /// Product, so opportunity lines and catalog entries keep distinct shapes. The second
        /// overload picks one line by product id.
        /// </summary>
        IQueryable GetByOpportunity(Guid id, ActFramework framework, IDictionary<Type, Mapper> mappers, ODataQueryOptions<models.Opportunities.OpportunityProduct> options, Pagination pagination);
        models.Opportunities.OpportunityProduct GetByOpportunity(Guid id, Guid productId, ActFramework framework, IDictionary<Type, Mapper> mappers);
        Product Update(Guid id, Product product, Boolean partial, ActFramework framework, IDictionary<Type, Mapper> mappers);
    }
}
