// Small replacement of Swashbuckle.Core 5, written for this project: the Swagger 2.0 document model
// (property names as in the spec) and the provider and operation filter contracts.
using System.Collections.Generic;
using System.Web.Http.Description;
using Newtonsoft.Json;

namespace Swashbuckle.Swagger
{
    public interface ISwaggerProvider
    {
        SwaggerDocument GetSwagger(string rootUrl, string apiVersion);
    }

    public interface IOperationFilter
    {
        void Apply(Operation operation, SchemaRegistry schemaRegistry, ApiDescription apiDescription);
    }

    public class SwaggerDocument
    {
        public string swagger { get; set; } = "2.0";
        public Info info { get; set; }
        public string host { get; set; }
        public string basePath { get; set; }
        public IList<string> schemes { get; set; }
        public IDictionary<string, PathItem> paths { get; set; }
        public IDictionary<string, Schema> definitions { get; set; }
    }

    public class Info
    {
        public string version { get; set; }
        public string title { get; set; }
    }

    public class PathItem
    {
        public Operation get { get; set; }
        public Operation put { get; set; }
        public Operation post { get; set; }
        public Operation delete { get; set; }
        public Operation options { get; set; }
        public Operation head { get; set; }
        public Operation patch { get; set; }
    }

    /// <summary>
    /// Operation in this stub has only these seven members; Swashbuckle's Operation also has
    /// description, deprecated, security and vendorExtensions, among others, so a filter that sets
    /// any of those does not compile against this stub.
    /// </summary>
    public class Operation
    {
        public IList<string> tags { get; set; }
        public string summary { get; set; }
        public string operationId { get; set; }
        public IList<string> consumes { get; set; }
        public IList<string> produces { get; set; }
        public IList<Parameter> parameters { get; set; }
        public IDictionary<string, Response> responses { get; set; }
    }

    public class Parameter
    {
        public string name { get; set; }
        public string @in { get; set; }
        public string description { get; set; }
        public bool? required { get; set; }
        public string type { get; set; }
        public string format { get; set; }
        public Schema items { get; set; }
        public IList<object> @enum { get; set; }
        public Schema schema { get; set; }
    }

    public class Response
    {
        public string description { get; set; }
        public Schema schema { get; set; }
    }

    public class Schema
    {
        [JsonProperty("$ref")]
        public string @ref { get; set; }
        public string type { get; set; }
        public string format { get; set; }
        public Schema items { get; set; }
        public IDictionary<string, Schema> properties { get; set; }
        public Schema additionalProperties { get; set; }
        public IList<object> @enum { get; set; }
    }
}
