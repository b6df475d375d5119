using Act.Framework;
using Act.Framework.Opportunities;
using Act.SDK.Mapping;
using Act.Shared.Collections;
using Microsoft.AspNet.OData.Query;
using OpportunityProduct = act.web.api.models.Opportunities.OpportunityProduct;
using Product = act.web.api.models.Products.Product;
using act.web.api.models.Utilities;
using Act.SDK.Mapping.Converters;
using act.web.api.OData;
using System;
using System.Linq;
using System.Collections.Generic;
using act.web.api.Internal.Extensions.Types;
using Act.Framework.Histories;
using Microsoft.AspNet.OData;

namespace act.web.api.Services
{
    /// <summary>
    /// The services performed by the Products endpoints in the <see cref="act.web.api.Controllers.ProductsController"/> and the related OpportunityProducts endpoints in the <see cref="act.web.api.Controllers.OpportunitiesOpportunityProductsController"/>
    /// </summary>
    public class ProductsService : IProductsService
    {
        /// <summary>
        /// Creates a product with the specified name, item number, price, and cost
        /// </summary>
        /// <param name="product">Product name and optional number, price, cost</param>
        /// <param name="framework">an instance of the act framework</param>
        /// <param name="mappers">a mapper instance</param>
        /// <returns>The product that was created, or null if a product with that name exists</returns>
        public Product Create(Product product, ActFramework framework, IDictionary<Type, Mapper> mappers)
        {
            if (framework.Products.ProductExists(product.Name)) return null;
            var domainProduct = framework.Products.CreateProduct(product.Name, product.ItemNumber, product.Price, product.Cost);
            var apiProduct = MapProduct(domainProduct, mappers);
            return apiProduct;
        }

        /// <summary>
        /// Deletes a product by id. Returns false if the product is not found.
        /// </summary>
        /// <param name="id">Id of the product to delete</param>
        /// <param name="framework">an instance of the act framework</param>
        public bool Delete(Guid id, ActFramework framework)
        {
            var domainProduct = framework.Products.GetProducts().Cast<Act.Framework.Opportunities.Product>().FirstOrDefault(p => p.ID.Equals(id));
            if (domainProduct == null)
            {
                return false;
            }
            if (domainProduct != null)
            {
                framework.Products.DeleteProducts(new Act.Framework.Opportunities.Product[] { domainProduct });
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Gets a list of all products ordered by ID using the OData options
        /// </summary>
        /// <param name="framework">an instance of the act framework</param>
        /// <param name="mappers">a mapper instance</param>
        /// <param name="options">a conversion of the OData request options</param>
        /// <param name="pagination">pagination controls, if any</param>
        public IQueryable Get(ActFramework framework,
                              IDictionary<Type, Mapper> mappers,
                              ODataQueryOptions<Product> options,
                              Pagination pagination)
        {
            var sortCriteria = ODataBinder.BindOrderBy<Product>(options?.OrderBy, mappers, framework);
            var products = framework.Products.GetProducts(sortCriteria)
                                             .GetRangeImpl(options, pagination);
            IQueryable<Product> apiProducts = products.Cast<Act.Framework.Opportunities.Product>()
                                                      .Select(p => MapProduct(p, mappers))
                                                      .AsQueryable();
            return options == null ? apiProducts : options.ApplyTo(apiProducts, AllowedQueryOptions.OrderBy | AllowedQueryOptions.Skip | AllowedQueryOptions.Top);
        }

        /// <summary>
        /// Gets a product by id
        /// </summary>
        /// <param name="id">Id of the product</param>
        /// <param name="framework">an instance of the act framework</param>
        /// <param name="mappers">a mapper instance</param>
        /// <returns>The product</returns>
        public Product Get(Guid id, ActFramework framework, IDictionary<Type, Mapper> mappers)
        {
            var domainProduct = framework.Products.GetProducts().Cast<Act.Framework.Opportunities.Product>().FirstOrDefault(p => p.ID.Equals(id));
            if (domainProduct == null)
            {
                return null;
            }
            return MapProduct(domainProduct, mappers); ;
        }

        /// <summary>
        /// Gets a list of all Opportunity Products for the given opportunity ID using the OData options
        /// </summary>
        /// <param name="id">Id of an opportunity</param>
        /// <param name="framework">an instance of the act framework</param>
        /// <param name="mappers">a mapper instance</param>
        /// <param name="options">a conversion of the OData request options</param>
        /// <param name="pagination">pagination controls, if any</param>
        public IQueryable GetByOpportunity(Guid id,
                                           ActFramework framework,
                                           IDictionary<Type, Mapper> mappers,
                                           ODataQueryOptions<OpportunityProduct> options,
                                           Pagination pagination)
        {
            var sortCriteria = ODataBinder.BindOrderBy<OpportunityProduct>(options?.OrderBy, mappers, framework);
            var opportunity = framework.Opportunities.GetOpportunities(new Guid[] { id })
                                             .Cast<Act.Framework.Opportunities.Opportunity>()
                                             .FirstOrDefault();
            if (opportunity != null)
            {
                var apiOpportunities = new List<OpportunityProduct>();
                var opportunityProducts = opportunity.GetProducts(sortCriteria);
                foreach (Act.Framework.Opportunities.OpportunityProduct oProduct in opportunityProducts)
                {
                    var oProductmappers = mappers[typeof(act.web.api.models.Opportunities.OpportunityProduct)];
                    var opportunityProduct = oProductmappers.MapFromEntity<act.web.api.models.Opportunities.OpportunityProduct,
                    BaseFrameworkMutableEntity<Act.Framework.Opportunities.OpportunityProduct>,
                    Act.Framework.Opportunities.OpportunityProduct
                    >(new FrameworkMutableEntity<Act.Framework.Opportunities.OpportunityProduct>(oProduct));
                    opportunityProduct.OpportunityID = id;
                    opportunityProduct.ProductID = oProduct.ProductID;
                    apiOpportunities.Add(opportunityProduct);
                }
                apiOpportunities.SetPagination(options, pagination);
                var apiOpportunitiesAsQueryable = apiOpportunities.AsQueryable();
                try
                {
                    return options == null ? apiOpportunitiesAsQueryable : options.ApplyTo(apiOpportunitiesAsQueryable, new ODataQuerySettings());
                }
                catch
                {
                    throw;
                }
            }
            else
            {
                pagination.Count = 0;
                return (new List<OpportunityProduct>()).AsQueryable();
            }
        }

        /// <summary>
        /// Gets an opportunity product by opportunity id and product id
        /// </summary>
        /// <param name="id">Id of an opportunity</param>
        /// <param name="productId">Id of the opportunity product</param>
        /// <param name="framework">an instance of the act framework</param>
        /// <param name="mappers">a mapper instance</param>
        /// <returns>The product</returns>
        public OpportunityProduct GetByOpportunity(Guid id, Guid productId, ActFramework framework, IDictionary<Type, Mapper> mappers)
        {
            var opportunity = framework.Opportunities.GetOpportunities(new Guid[] { id })
                                            .Cast<Act.Framework.Opportunities.Opportunity>()
                                            .FirstOrDefault();
            if (opportunity != null)
            {
                var domainOpportunityProduct = framework.Products.GetOpportunityProduct(productId).FirstOrDefault<Act.Framework.Opportunities.OpportunityProduct>();
                if (domainOpportunityProduct == null)
                {
                    return null;
                }
                var memberProducts = opportunity.GetProducts(null);
                if (!memberProducts.Cast<Act.Framework.Opportunities.OpportunityProduct>().Any(p => p.ID.Equals(domainOpportunityProduct.ID)))
                {
                    return null;
                }
                var oProductmappers = mappers[typeof(act.web.api.models.Opportunities.OpportunityProduct)];
                var apiOpportunityProduct = oProductmappers.MapFromEntity<act.web.api.models.Opportunities.OpportunityProduct,
                BaseFrameworkMutableEntity<Act.Framework.Opportunities.OpportunityProduct>,
                Act.Framework.Opportunities.OpportunityProduct
                >(new FrameworkMutableEntity<Act.Framework.Opportunities.OpportunityProduct>(domainOpportunityProduct));
                apiOpportunityProduct.OpportunityID = id;
                return apiOpportunityProduct;
            }
            else
            {
                return null;
            }
           
        }

        /// <summary>
        /// Maps an instance of the data framework product entity to an Act.Web.Api.Products.Product entity
        /// </summary>
        private static Product MapProduct(Act.Framework.Opportunities.Product domainProduct, IDictionary<Type, Mapper> mappers)
        {
            var mapper = mappers[typeof(Product)];
            var apiProduct = mapper.MapFromWithoutCustomFields<Product,
                                                               BaseFrameworkMutableEntity<Act.Framework.Opportunities.Product>,
                                                               Act.Framework.Opportunities.Product>(
                                      new FrameworkEntity<Act.Framework.Opportunities.Product>(domainProduct));
            return apiProduct;
        }

        /// <summary>
        /// Updates a products properties with the specified delta changes
        /// </summary>
        /// <param name="id">Id of the product to update</param>
        /// <param name="product">product delta changes</param>
        /// <param name="partial">whether the change is a partial update or PUT operation</param>
        /// <param name="framework">an instance of the act framework</param>
        /// <param name="mappers">a mapper instance</param>
        public Product Update(Guid id, Product product, bool partial, ActFramework framework, IDictionary<Type, Mapper> mappers)
        {
            var domainProduct = framework.Products.GetProducts().Cast<Act.Framework.Opportunities.Product>().FirstOrDefault(p => p.ID.Equals(id));
            if (domainProduct == null)
            {
                return null;
            }
            if (domainProduct.Name != product.Name)
            {
                if (!partial || product.ChangedProperties.Contains(nameof(Product.Name)))
                {
                    domainProduct.Name = product.Name;
                }
            }
            if (!partial || product.ChangedProperties.Contains(nameof(Product.Cost)))
            {
                domainProduct.Cost = product.Cost;
            }
            if (!partial || product.ChangedProperties.Contains(nameof(Product.ItemNumber)))
            {
                domainProduct.ItemNumber = product.ItemNumber;
            }
            if (!partial || product.ChangedProperties.Contains(nameof(Product.Price)))
            {
                domainProduct.Price = product.Price;
            }
            domainProduct.Update();

            return MapProduct(domainProduct, mappers);
        }
    }
}
