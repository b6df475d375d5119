using System;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using System.Web.Cors;
using System.Web.Http.Cors;
using act.web.api.Services;

namespace act.web.api.Internal.Providers
{
    /// <summary>
    /// The start's CORS policy with the origins that the settings hold now: an origin added or
    /// removed through api/cors counts at once, as on IIS, which restarts the site when the
    /// customer settings file changes. Mono's host does not.
    /// </summary>
    public class CorsOriginsPolicyProvider : ICorsPolicyProvider
    {
        readonly EnableCorsAttribute cors;
        readonly IConfigurationService configuration;

        public CorsOriginsPolicyProvider(EnableCorsAttribute cors, IConfigurationService configuration)
        {
            this.cors = cors;
            this.configuration = configuration;
        }

        public Task<CorsPolicy> GetCorsPolicyAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            var origins = configuration.GetValue("EnabledCorsOrigins", ConfigOperations.SplitUnique, ",").Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
            lock (cors)
            {
                if (!cors.Origins.SequenceEqual(origins))
                {
                    cors.Origins.Clear();
                    foreach (var origin in origins)
                        cors.Origins.Add(origin);
                }
            }
            return cors.GetCorsPolicyAsync(request, cancellationToken);
        }
    }
}
