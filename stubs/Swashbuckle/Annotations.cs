// Small replacement of Swashbuckle.Core 5, written for this project: the response attributes read by the generator.
using System;
using System.Net;

namespace Swashbuckle.Swagger.Annotations
{
    /// <summary>Documents one response of an action (or of every action of a controller).</summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Method, AllowMultiple = true)]
    public class SwaggerResponseAttribute : Attribute
    {
        public SwaggerResponseAttribute(HttpStatusCode statusCode, string description = null, Type type = null)
        {
            StatusCode = (int)statusCode;
            Description = description;
            Type = type;
        }

        public int StatusCode { get; }

        public string Description { get; set; }

        public Type Type { get; set; }
    }

    /// <summary>Drops the default "200" response the generator adds to an operation.</summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Method)]
    public class SwaggerResponseRemoveDefaultsAttribute : Attribute
    {
    }
}
