// Small replacement of Swashbuckle.Core 5, written for this project: the settings the site gives
// EnableSwagger, read by the generator and the docs handler.
using System;
using System.Collections.Generic;
using System.Web.Http.Description;
using Swashbuckle.Swagger;

namespace Swashbuckle.Application
{
    public class SwaggerDocsConfig
    {
        internal string Version { get; private set; } = "v1";
        internal string Title { get; private set; } = "API";
        internal List<string> XmlCommentsPaths { get; } = new List<string>();
        internal bool UseFullTypeNames { get; private set; }
        internal bool EnumsAsStrings { get; private set; }
        internal bool CamelCaseEnums { get; private set; }
        internal List<Type> OperationFilterTypes { get; } = new List<Type>();
        internal Func<IEnumerable<ApiDescription>, ApiDescription> ConflictResolver { get; private set; }
        internal Func<ISwaggerProvider, ISwaggerProvider> ProviderFactory { get; private set; } = provider => provider;

        /// <summary>The one version served (at swagger/docs/{version}) and the document's title.</summary>
        public void SingleApiVersion(string version, string title)
        {
            Version = version;
            Title = title;
        }

        /// <summary>An XML documentation file for summaries; a file that does not exist is ignored.</summary>
        public void IncludeXmlComments(string filePath) => XmlCommentsPaths.Add(filePath);

        /// <summary>Schema ids with the namespace ("My.Models.Contact") rather than the bare type name.</summary>
        public void UseFullTypeNameInSchemaIds() => UseFullTypeNames = true;

        /// <summary>Enums as their names (first letter lowered when <paramref name="camelCase"/>) instead of their numbers.</summary>
        public void DescribeAllEnumsAsStrings(bool camelCase = true)
        {
            EnumsAsStrings = true;
            CamelCaseEnums = camelCase;
        }

        /// <summary>A filter created for each document and applied to every operation, in registration order.</summary>
        public void OperationFilter<TFilter>() where TFilter : IOperationFilter, new() => OperationFilterTypes.Add(typeof(TFilter));

        /// <summary>Picks the one description kept when several actions share a path and an HTTP method.</summary>
        public void ResolveConflictingActions(Func<IEnumerable<ApiDescription>, ApiDescription> conflictingActionsResolver) =>
            ConflictResolver = conflictingActionsResolver;

        /// <summary>Wraps or replaces the default provider; the handler serves what the factory returns.</summary>
        public void CustomProvider(Func<ISwaggerProvider, ISwaggerProvider> customProviderFactory) =>
            ProviderFactory = customProviderFactory;
    }
}
