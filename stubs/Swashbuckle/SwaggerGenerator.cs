// Small replacement of Swashbuckle.Core 5, written for this project: the default provider, which
// builds the Swagger 2.0 document from the Web API ApiExplorer's descriptions.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Web.Http;
using System.Web.Http.Controllers;
using System.Web.Http.Description;
using Swashbuckle.Application;
using Swashbuckle.Swagger.Annotations;

namespace Swashbuckle.Swagger
{
    internal class SwaggerGenerator : ISwaggerProvider
    {
        private static readonly Regex RouteParameter = new Regex(@"\{\*?([^}:=?]+)[^}]*\}");

        private readonly HttpConfiguration httpConfig;
        private readonly SwaggerDocsConfig docsConfig;
        private readonly XmlComments xmlComments;

        internal SwaggerGenerator(HttpConfiguration httpConfig, SwaggerDocsConfig docsConfig)
        {
            this.httpConfig = httpConfig;
            this.docsConfig = docsConfig;
            xmlComments = new XmlComments(docsConfig.XmlCommentsPaths);
        }

        public SwaggerDocument GetSwagger(string rootUrl, string apiVersion)
        {
            var root = new Uri(rootUrl);
            var registry = new SchemaRegistry(docsConfig.UseFullTypeNames, docsConfig.EnumsAsStrings, docsConfig.CamelCaseEnums);
            var filters = docsConfig.OperationFilterTypes.Select(t => (IOperationFilter)Activator.CreateInstance(t)).ToList();
            var paths = new SortedDictionary<string, PathItem>(StringComparer.Ordinal);

            var groups = httpConfig.Services.GetApiExplorer().ApiDescriptions
                .GroupBy(d => new { Path = PathOf(d), Method = d.HttpMethod.Method.ToLowerInvariant() })
                .OrderBy(g => g.Key.Path, StringComparer.Ordinal);
            foreach (var group in groups)
            {
                var description = group.Count() == 1 ? group.First()
                    : docsConfig.ConflictResolver?.Invoke(group)
                      ?? throw new NotSupportedException($"Several actions for {group.Key.Method.ToUpperInvariant()} {group.Key.Path}: {string.Join(", ", group.Select(d => d.ActionDescriptor.ControllerDescriptor.ControllerName + "." + d.ActionDescriptor.ActionName))}. Configure ResolveConflictingActions.");

                if (!paths.TryGetValue(group.Key.Path, out var pathItem))
                    paths[group.Key.Path] = pathItem = new PathItem();
                var operation = CreateOperation(description, group.Key.Path, registry, filters);
                switch (group.Key.Method)
                {
                    case "get": pathItem.get = operation; break;
                    case "put": pathItem.put = operation; break;
                    case "post": pathItem.post = operation; break;
                    case "delete": pathItem.delete = operation; break;
                    case "options": pathItem.options = operation; break;
                    case "head": pathItem.head = operation; break;
                    case "patch": pathItem.patch = operation; break;
                }
            }

            var basePath = root.AbsolutePath.TrimEnd('/');
            return new SwaggerDocument
            {
                info = new Info { version = apiVersion, title = docsConfig.Title },
                host = root.Authority,
                basePath = basePath.Length == 0 ? "/" : basePath,
                schemes = new List<string> { root.Scheme },
                paths = paths,
                definitions = registry.Definitions.Count == 0 ? null : registry.Definitions,
            };
        }

        // "/api/items/{id}" from "api/items/{id:int}?filter={filter}".
        private static string PathOf(ApiDescription description)
        {
            var relative = description.RelativePath ?? "";
            var query = relative.IndexOf('?');
            if (query >= 0)
                relative = relative.Substring(0, query);
            return "/" + RouteParameter.Replace(relative, "{$1}");
        }

        private Operation CreateOperation(ApiDescription description, string path, SchemaRegistry registry, IList<IOperationFilter> filters)
        {
            var action = description.ActionDescriptor;
            var controller = action.ControllerDescriptor;
            var method = (action as ReflectedHttpActionDescriptor)?.MethodInfo;

            // Only the XML summary is read here, and nothing marks obsolete actions; Swashbuckle's
            // XML comments filter also fills description from remarks and response descriptions
            // from response tags, and Swashbuckle sets deprecated for obsolete actions.
            var operation = new Operation
            {
                tags = new List<string> { controller.ControllerName },
                summary = xmlComments.Summary(method) ?? NullIfEmpty(description.Documentation),
                operationId = controller.ControllerName + "_" + action.ActionName,
                consumes = MediaTypes(description.SupportedRequestBodyFormatters),
                produces = MediaTypes(description.SupportedResponseFormatters),
                parameters = new List<Parameter>(),
                responses = Responses(description, registry),
            };
            foreach (var parameter in description.ParameterDescriptions)
                AddParameters(operation.parameters, parameter, path, method, registry);

            foreach (var filter in filters)
                filter.Apply(operation, registry, description);

            if (operation.parameters?.Count == 0) operation.parameters = null;
            if (operation.consumes?.Count == 0) operation.consumes = null;
            if (operation.produces?.Count == 0) operation.produces = null;
            return operation;
        }

        private static IList<string> MediaTypes(IEnumerable<System.Net.Http.Formatting.MediaTypeFormatter> formatters) =>
            formatters.SelectMany(f => f.SupportedMediaTypes).Select(m => m.MediaType).Distinct().ToList();

        private void AddParameters(IList<Parameter> parameters, ApiParameterDescription parameter, string path, MethodInfo method, SchemaRegistry registry)
        {
            var descriptor = parameter.ParameterDescriptor;
            var description = xmlComments.ParameterDescription(method, parameter.Name) ?? NullIfEmpty(parameter.Documentation);
            var optional = descriptor?.IsOptional ?? false;

            if (parameter.Source == ApiParameterSource.FromBody)
            {
                parameters.Add(new Parameter
                {
                    name = parameter.Name,
                    @in = "body",
                    description = description,
                    required = !optional,
                    schema = registry.GetOrRegister(descriptor?.ParameterType) ?? new Schema { type = "object" },
                });
                return;
            }
            if (parameter.Source != ApiParameterSource.FromUri)
                return; // bound some other way (custom binders, the request itself): nothing for a client to send

            // The explorer may already have split a [FromUri] class into its properties.
            var type = descriptor?.ParameterType ?? typeof(string);
            if (descriptor != null && !string.Equals(parameter.Name, descriptor.ParameterName, StringComparison.OrdinalIgnoreCase))
                type = type.GetProperty(parameter.Name, BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase)?.PropertyType ?? typeof(string);

            if (IsSimple(type))
            {
                var inPath = path.IndexOf("{" + parameter.Name + "}", StringComparison.OrdinalIgnoreCase) >= 0;
                parameters.Add(SimpleParameter(parameter.Name, inPath ? "path" : "query", description, inPath || !optional, type, registry));
                return;
            }
            foreach (var property in type.GetProperties(BindingFlags.Public | BindingFlags.Instance).Where(p => p.CanWrite && IsSimple(p.PropertyType)))
                parameters.Add(SimpleParameter(property.Name, "query", null, false, property.PropertyType, registry));
        }

        private static Parameter SimpleParameter(string name, string location, string description, bool required, Type type, SchemaRegistry registry)
        {
            var schema = registry.GetOrRegister(type) ?? new Schema { type = "string" };
            // Array-typed query parameters get no collectionFormat in this stub, since Parameter
            // has no such member, whereas Swashbuckle sets collectionFormat to "multi" when a
            // parameter's type is array.
            return new Parameter
            {
                name = name,
                @in = location,
                description = description,
                required = required,
                type = schema.type ?? "string",
                format = schema.format,
                items = schema.items,
                @enum = schema.@enum,
            };
        }

        // A type bound from one string (Web API's own test), or a collection of such.
        private static bool IsSimple(Type type)
        {
            if (TypeDescriptor.GetConverter(type).CanConvertFrom(typeof(string)))
                return true;
            var element = SchemaRegistry.ElementType(type);
            return element != null && element != typeof(object) && TypeDescriptor.GetConverter(element).CanConvertFrom(typeof(string));
        }

        private static IDictionary<string, Response> Responses(ApiDescription description, SchemaRegistry registry)
        {
            var action = description.ActionDescriptor;
            var controller = action.ControllerDescriptor;
            var responses = new SortedDictionary<string, Response>(StringComparer.Ordinal);

            if (!action.GetCustomAttributes<SwaggerResponseRemoveDefaultsAttribute>().Any() &&
                !controller.GetCustomAttributes<SwaggerResponseRemoveDefaultsAttribute>().Any())
            {
                // This stub always adds "200 OK" as the default, even for void or missing response
                // types, in which case the schema is null; Swashbuckle instead adds "204 No
                // Content" when the response type is null or void and "200 OK" only otherwise.
                var type = description.ResponseDescription?.ResponseType ?? description.ResponseDescription?.DeclaredType;
                responses["200"] = new Response { description = "OK", schema = registry.GetOrRegister(type) };
            }

            // Controller-wide attributes first, so that the action's own ones win for the same code.
            foreach (var attribute in controller.GetCustomAttributes<SwaggerResponseAttribute>().Concat(action.GetCustomAttributes<SwaggerResponseAttribute>()))
            {
                responses[attribute.StatusCode.ToString()] = new Response
                {
                    description = attribute.Description ?? ((HttpStatusCode)attribute.StatusCode).ToString(),
                    schema = registry.GetOrRegister(attribute.Type),
                };
            }
            return responses;
        }

        private static string NullIfEmpty(string text) => string.IsNullOrWhiteSpace(text) ? null : text;
    }
}
