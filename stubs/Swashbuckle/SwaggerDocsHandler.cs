// Small replacement of Swashbuckle.Core 5, written for this project: EnableSwagger and the handler
// that serves the Swagger 2.0 JSON document at swagger/docs/{apiVersion}.
using System;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Web.Http;
using Newtonsoft.Json;
using Swashbuckle.Swagger;

namespace Swashbuckle.Application
{
    /// <summary>
    /// EnableSwagger here returns nothing, so nothing can be chained after it, while Swashbuckle's
    /// returns a SwaggerEnabledConfiguration on which EnableSwaggerUi is called.
    /// </summary>
    public static class SwaggerHttpConfigurationExtensions
    {
        /// <summary>Reads the settings now and maps the route "swagger/docs/{apiVersion}" to the docs handler.</summary>
        public static void EnableSwagger(this HttpConfiguration httpConfig, Action<SwaggerDocsConfig> configure)
        {
            var docsConfig = new SwaggerDocsConfig();
            configure?.Invoke(docsConfig);
            httpConfig.Routes.MapHttpRoute(
                name: "swagger_docs",
                routeTemplate: "swagger/docs/{apiVersion}",
                defaults: null,
                constraints: null,
                handler: new SwaggerDocsHandler(httpConfig, docsConfig));
        }
    }

    internal class SwaggerDocsHandler : HttpMessageHandler
    {
        private static readonly JsonSerializerSettings JsonSettings = new JsonSerializerSettings
        {
            NullValueHandling = NullValueHandling.Ignore,
            Formatting = Formatting.Indented,
        };

        private readonly SwaggerDocsConfig docsConfig;
        private readonly Lazy<ISwaggerProvider> provider;

        internal SwaggerDocsHandler(HttpConfiguration httpConfig, SwaggerDocsConfig docsConfig)
        {
            this.docsConfig = docsConfig;
            // Built on first use, once the configuration (routes, services) is complete.
            provider = new Lazy<ISwaggerProvider>(() => docsConfig.ProviderFactory(new SwaggerGenerator(httpConfig, docsConfig)));
        }

        protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            if (request.Method != HttpMethod.Get)
            {
                var notAllowed = new HttpResponseMessage(HttpStatusCode.MethodNotAllowed) { RequestMessage = request, Content = new StringContent("") };
                notAllowed.Content.Headers.Allow.Add("GET");
                return Task.FromResult(notAllowed);
            }

            var apiVersion = request.GetRouteData()?.Values["apiVersion"] as string;
            if (!string.Equals(apiVersion, docsConfig.Version, StringComparison.Ordinal))
                return Task.FromResult(new HttpResponseMessage(HttpStatusCode.NotFound) { RequestMessage = request });

            var document = provider.Value.GetSwagger(RootUrl(request), apiVersion);
            var json = JsonConvert.SerializeObject(document, JsonSettings);
            return Task.FromResult(new HttpResponseMessage(HttpStatusCode.OK)
            {
                RequestMessage = request,
                Content = new StringContent(json, Encoding.UTF8, "application/json"),
            });
        }

        // Scheme, host and port of the request plus the application's virtual path, e.g. "http://host:8080/app".
        private static string RootUrl(HttpRequestMessage request)
        {
            var virtualRoot = request.GetRequestContext()?.VirtualPathRoot ?? "/";
            return request.RequestUri.GetLeftPart(UriPartial.Authority) + virtualRoot.TrimEnd('/');
        }
    }
}
