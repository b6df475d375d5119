using System;
using System.Collections.Generic;
using System.Web.Http;
using System.Web.Http.Cors;
using System.Web.Http.Description;
using AutoMapper;
using log4net;
using Act.SDK.Mapping;
using act.web.api.Attributes;
using act.web.api.Services;
using act.web.api.models.MetaData.TypeCodes;
using act.web.api.models.Products;
using act.web.api.models.Utilities;
using Microsoft.AspNet.OData.Query;
using Swashbuckle.Swagger.Annotations;

namespace act.web.api.Controllers
{
    /// <summary>
    /// Catalogue endpoints. Guid.Empty is never accepted as a product ID, and a result with an
    /// empty ID counts as missing.
    /// </summary>
    public class ProductsController : BaseActAPIController
    {
        private IProductsService Service { get; set; }

        public ProductsController(IProductsService service, ILog logger) : base(logger)
        {
            Service = service;
        }

        [SwaggerResponseRemoveDefaults]
        [SwaggerResponse(System.Net.HttpStatusCode.NoContent, "NoContent indicates that the request has been successfully processed and that the response is intentionally blank.", typeof(IHttpActionResult))]
        [SwaggerResponse(System.Net.HttpStatusCode.BadRequest, "BadRequest indicates that the request could not be understood by the server. BadRequest is sent when no other error is applicable, or if the exact error is unknown or does not have its own error code.")]
        [SwaggerResponse(System.Net.HttpStatusCode.Unauthorized, "Unauthorized indicates that the requested resource requires authentication. The WWW-Authenticate header contains the details of how to perform the authentication.")]
        [SwaggerResponse(System.Net.HttpStatusCode.NotFound, "NotFound indicates that the requested resource does not exist on the server.")]
        [SwaggerResponse(System.Net.HttpStatusCode.InternalServerError, "Unexpected error.")]
        public IHttpActionResult Delete(Guid id)
        {
            // Guid.Empty gets 400 rather than 404 and never reaches the service.
            if (id == Guid.Empty) return BadRequest();

            // False from the service means nothing was removed, so the response is 404. Success
            // returns 204 with no body.
            return !Service.Delete(id, User.Framework) ? (IHttpActionResult)NotFound() : NoContent();
        }
   
        [SwaggerResponse(System.Net.HttpStatusCode.OK, "OK indicates that the request succeeded and that the requested information is in the response.", typeof(IEnumerable<Product>))]
        [SwaggerResponse(System.Net.HttpStatusCode.Unauthorized, "Unauthorized indicates that the requested resource requires authentication. The WWW-Authenticate header contains the details of how to perform the authentication.")]
        [SwaggerResponse(System.Net.HttpStatusCode.InternalServerError, "Unexpected error.")]
        [Paginated("DefaultApi")]
        [ResponseType(typeof(IEnumerable<Product>))]
        public IHttpActionResult Get(ODataQueryOptions<Product> options)
        {
            // The same instance goes to the service and then to PaginationContent, so it must
            // exist before the query runs.
            var model = new Pagination();
            var queryable = Service.Get(User.Framework, User.Instance.Mappers, options, model);

            return PaginationContent<Product>(queryable, model);
        }

        [SwaggerResponse(System.Net.HttpStatusCode.OK, "OK indicates that the request succeeded and that the requested information is in the response.", typeof(Product))]
        [SwaggerResponse(System.Net.HttpStatusCode.BadRequest, "BadRequest indicates that the request could not be understood by the server. BadRequest is sent when no other error is applicable, or if the exact error is unknown or does not have its own error code.")]
        [SwaggerResponse(System.Net.HttpStatusCode.Unauthorized, "Unauthorized indicates that the requested resource requires authentication. The WWW-Authenticate header contains the details of how to perform the authentication.")]
        [SwaggerResponse(System.Net.HttpStatusCode.NotFound, "NotFound indicates that the requested resource does not exist on the server.")]
        [SwaggerResponse(System.Net.HttpStatusCode.InternalServerError, "Unexpected error.")]
        [ResponseType(typeof(Product))]
        public IHttpActionResult Get(Guid id)
        {
            if (id == Guid.Empty) return BadRequest();

            var product = Service.Get(id, User.Framework, User.Instance.Mappers);

            // A product with an empty ID is treated like null. This keeps a default-constructed
            // result from being returned as found.
            return (product == null || product.ID == Guid.Empty) ? NotFound() : (IHttpActionResult)Ok(product);
        }

        [SwaggerResponse(System.Net.HttpStatusCode.OK, "OK indicates that the request succeeded and that the requested information is in the response.", typeof(Product))]
        [SwaggerResponse(System.Net.HttpStatusCode.BadRequest, "BadRequest indicates that the request could not be understood by the server. BadRequest is sent when no other error is applicable, or if the exact error is unknown or does not have its own error code.")]
        [SwaggerResponse(System.Net.HttpStatusCode.Unauthorized, "Unauthorized indicates that the requested resource requires authentication. The WWW-Authenticate header contains the details of how to perform the authentication.")]
        [SwaggerResponse(System.Net.HttpStatusCode.NotFound, "NotFound indicates that the requested resource does not exist on the server.")]
        [SwaggerResponse(System.Net.HttpStatusCode.InternalServerError, "Unexpected error.")]
        [HttpPatch]
        [ResponseType(typeof(Product))]
        public IHttpActionResult Patch(Guid id, Product product)
        {
            // The route ID and the body ID must match. For example, PATCH on id A with a body ID
            // of B gets 400.
            if (product == null || id == Guid.Empty || id != product.ID) return BadRequest();

            // Passing true here and false in Put is the only difference between the two update
            // calls.
            var updatedProduct = Service.Update(id, product, true, User.Framework, User.Instance.Mappers);

            // Null or an empty ID means no product with this ID was updated, which gives 404.
            return (updatedProduct == null || updatedProduct.ID == Guid.Empty) ? NotFound() : (IHttpActionResult)Ok(updatedProduct);
        }
        [SwaggerResponseRemoveDefaults]
        [SwaggerResponse(System.Net.HttpStatusCode.Created, "Created indicates that the request resulted in a new resource created before the response was sent.", typeof(Product))]
        [SwaggerResponse(System.Net.HttpStatusCode.BadRequest, "BadRequest indicates that the request could not be understood by the server. BadRequest is sent when no other error is applicable, or if the exact error is unknown or does not have its own error code.")]
        [SwaggerResponse(System.Net.HttpStatusCode.Unauthorized, "Unauthorized indicates that the requested resource requires authentication. The WWW-Authenticate header contains the details of how to perform the authentication.")]
        [SwaggerResponse(System.Net.HttpStatusCode.NotFound, "NotFound indicates that the requested resource does not exist on the server.")]
        [SwaggerResponse(System.Net.HttpStatusCode.InternalServerError, "Unexpected error.")]
        [ResponseType(typeof(Product))]
        public IHttpActionResult Post(Product product)
        {
            // A new product must arrive without an ID. Its ID comes only from Create, so a
            // client-supplied ID gets 400.
            if (product == null || product.ID != Guid.Empty) return BadRequest();

            var newProduct = Service.Create(product, User.Framework, User.Instance.Mappers);

            // A failed create is reported as 400, not 404 or 500. The message also covers a
            // duplicate product name.
            if (newProduct == null || newProduct.ID == Guid.Empty) return BadRequest("Unable to create product or product name already exists.");

            // The Location header is built from the "DefaultApi" route using the new ID, and the
            // created product is the body.
            return CreatedContent("DefaultApi", new { id = newProduct.ID }, newProduct);
        }

        [SwaggerResponse(System.Net.HttpStatusCode.OK, "OK indicates that the request succeeded and that the requested information is in the response.", typeof(Product))]
        [SwaggerResponse(System.Net.HttpStatusCode.BadRequest, "BadRequest indicates that the request could not be understood by the server. BadRequest is sent when no other error is applicable, or if the exact error is unknown or does not have its own error code.")]
        [SwaggerResponse(System.Net.HttpStatusCode.Unauthorized, "Unauthorized indicates that the requested resource requires authentication. The WWW-Authenticate header contains the details of how to perform the authentication.")]
        [SwaggerResponse(System.Net.HttpStatusCode.NotFound, "NotFound indicates that the requested resource does not exist on the server.")]
        [SwaggerResponse(System.Net.HttpStatusCode.InternalServerError, "Unexpected error.")]
        [ResponseType(typeof(Product))]
        public IHttpActionResult Put(Guid id, Product product)
        {
            // These are the same route and body ID rules as Patch.
            if (product == null || id == Guid.Empty || id != product.ID) return BadRequest();

            // Passing false marks a full replacement, as opposed to Patch's true.
            var updatedProduct = Service.Update(id, product, false, User.Framework, User.Instance.Mappers);

            return (updatedProduct == null || updatedProduct.ID == Guid.Empty) ? NotFound() : (IHttpActionResult)Ok(updatedProduct);
        }
    }
}
