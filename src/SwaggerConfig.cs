using System.Linq;
using System.Reflection;
using System.Web.Http;
using act.web.api.Attributes;
using act.web.api.Swagger;
using Swashbuckle.Application;

namespace act.web.api
{
	public class SwaggerConfig
	{
		/// <summary>
		/// Use this method to initialize Swagger specific configuration.
		/// </summary>
		public static void Register()
		{
			var thisAssembly = typeof(SwaggerConfig).Assembly;

			GlobalConfiguration.Configuration
				.EnableSwagger(c => ConfigureSwagger(c))
				;
		}

		static string GetXmlCommentsPath()
		{
			return string.Format("{0}\\App_Data\\XmlDocument.xml", System.AppDomain.CurrentDomain.BaseDirectory);
		}

		/// <summary>
		/// Returns true only when the route has an "apiVersion" regex constraint whose pattern,
		/// split on '|', contains the exact target. For example, "v1|v2" supports "v2", but
		/// "(v1|v2)" splits into "(v1" and "v2)" and matches neither. A route without the
		/// constraint returns false.
		/// </summary>
		public static bool ResolveVersionSupportByRouteConstraint(System.Web.Http.Description.ApiDescription apiDesc, string targetApiVersion)
		{
			var constraint = ((System.Collections.Generic.IDictionary<string, object>)(apiDesc.Route.Constraints)).ContainsKey("apiVersion") ? ((System.Collections.Generic.IDictionary<string, object>)(apiDesc.Route.Constraints))["apiVersion"] as System.Web.Http.Routing.Constraints.RegexRouteConstraint : null;
			return constraint != null && constraint.Pattern.Split('|').Contains(targetApiVersion);
		}

		private static void ConfigureSwagger(SwaggerDocsConfig c)
		{

			c.SingleApiVersion("v1", "act.web.api");

			c.IncludeXmlComments(GetXmlCommentsPath());
			c.UseFullTypeNameInSchemaIds();
			c.DescribeAllEnumsAsStrings(false);

			// Coerce dupes
			c.OperationFilter<MultipleOperationsWithSameVerbFilter>();
			c.OperationFilter<MultipartFileParamTypes>();
			// When several actions share a path and verb, only the first description is kept in
			// the document.
			c.ResolveConflictingActions(apiDescriptions => apiDescriptions.First());
			c.CustomProvider(defaultProvider => new CachingSwaggerProvider(defaultProvider));

		}
	}
}
