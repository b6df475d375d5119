using System.Collections.Concurrent;
using Swashbuckle.Swagger;
using Swashbuckle.Application;

namespace act.web.api.Swagger
{
    //
    //Helper that caches swagger doc.
    // Note the swagger json is generated dynamically based on the rootUrl and API documentation comments
    //
    public class CachingSwaggerProvider : ISwaggerProvider
    {
        /// <summary>
        /// Static, so it is shared by every instance and never evicted. Each root URL and version
        /// pair stays cached for the process lifetime.
        /// </summary>
        private static ConcurrentDictionary<string, SwaggerDocument> _cache =
            new ConcurrentDictionary<string, SwaggerDocument>();

        private readonly ISwaggerProvider _swaggerProvider;

        public CachingSwaggerProvider(ISwaggerProvider swaggerProvider)
        {
            _swaggerProvider = swaggerProvider;
        }

        public SwaggerDocument GetSwagger(string rootUrl, string apiVersion)
        {
            var cacheKey = string.Format("{0}_{1}", rootUrl, apiVersion);

            // Concurrent first calls may each generate the document, but only one result is kept.
            return _cache.GetOrAdd(cacheKey, key => _swaggerProvider.GetSwagger(rootUrl, apiVersion));
        }
    }
}
