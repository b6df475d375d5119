using System;
using System.Collections.Generic;
using System.Configuration;
using System.Net.Http;
using System.Net.Http.Extensions.Compression.Core.Compressors;
using System.Net.Http.Extensions.Compression.Core.Interfaces;
using System.Net.Http.Formatting;
using System.Reflection;
using System.Resources;
using System.Web.Http;
using System.Web.Http.Cors;
using System.Web.Http.Dependencies;
using System.Web.Http.ExceptionHandling;

using AutoMapper;
using Microsoft.AspNet.OData.Extensions;
using Microsoft.AspNet.OData.Formatter;
using Microsoft.AspNet.WebApi.Extensions.Compression.Server;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using SimpleInjector;
using SimpleInjector.Integration.WebApi;
using System.IO;
using System.Data.SqlClient;

using act.web.api;

using act.web.api.Auth;
using act.web.api.Internal.Handlers;
using act.web.api.Internal.Providers;
using act.web.api.Models;
using act.web.api.Security;
using act.web.api.Services;
using act.web.api.Services.Preferences;
using act.web.http;
using act.web.http.Services;

using Microsoft.Win32;

using log4net;
using log4net.Config;

using Act.Framework;
using Act.SDK.Mapping;
using SimpleInjector.Lifestyles;
using System.Xml;
using System.Text.RegularExpressions;
using System.Web.Mvc;
using System.Web.Configuration;
using System.Globalization;
using System.Web.Routing;

namespace act.web.api
{
	/// <seealso cref="act.web.http.WebApiApplication" />
	public class WebApiApplication : act.web.http.WebApiApplication
	{
		private ILog log;

		/// <summary>
		/// The order matters. A missing install path throws here and aborts startup before anything
		/// else runs. Cleanup runs before logging is configured. Localization runs after the base
		/// start.
		/// </summary>
		public override void Application_Start()
		{
			// Get install path for cleanup
			var path = GetActInstallationPath();

			// Cleanup
			CleanUpAssemblies(path);

			// Setup logging.
			XmlConfigurator.Configure();
			// Setup MVC
			AreaRegistration.RegisterAllAreas();

			// Setup everything else
			base.Application_Start();

			SetLocalizationSettings(path);
		}

		/// <summary>
		/// Deletes leftover System.Web.OData files from the host folder. Then it copies
		/// SautinSoft.Document.dll from the install's APFW\bin folder when the host copy is missing
		/// or its file version differs. The log field may not be set yet at this point, hence the
		/// null-conditional call.
		/// </summary>
		void CleanUpAssemblies(string installPath)
		{
			// Cleanup any assembly files that failed to update
			var hostPath = System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().GetName().CodeBase)?.Replace("file:\\", "");
			if (hostPath != null)
			{
				string assemblyToDelete = string.Format("{0}\\System.Web.OData.dll", hostPath);
				string xmlToDelete = string.Format("{0}\\System.Web.OData.xml", hostPath);

				// Delayed cleanup
				if (File.Exists(assemblyToDelete)) { File.Delete(assemblyToDelete); }
				if (File.Exists(xmlToDelete)) { File.Delete(xmlToDelete); }

				// SautinSoft verification
				var s1 = Path.Combine(installPath, "APFW", "bin", "SautinSoft.Document.dll");
				var s2 = Path.Combine(hostPath, "SautinSoft.Document.dll");
				if (System.IO.File.Exists(s1))
				{
					try
					{
						if (System.IO.File.Exists(s2))
						{
							var s1Info = System.Diagnostics.FileVersionInfo.GetVersionInfo(s1);
							var s2Info = System.Diagnostics.FileVersionInfo.GetVersionInfo(s2);
							// Only the version strings are compared, so any difference, older or
							// newer, overwrites the host copy with the install copy.
							if (s1Info.FileVersion != s2Info.FileVersion)
							{
								System.IO.File.Copy(s1, s2, true);
							}
						}
						else
						{
							System.IO.File.Copy(s1, s2);
						}
					}
					catch (System.Exception e)
					{
						// Notify somehow, in case there is a version conflict and a file is locked
						log?.Error("SautinSoft Verification.  Unable to sync SautinSoft versions.");
					}
				}
			}
		}

		string GetActInstallationPath()
		{
			// A missing key, a missing InstallPath value or a nonexistent directory throws, which
			// fails Application_Start.
			RegistryKey reg = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"Software\Act\Install");
			if (reg == null)
					throw new Exception("Registry path not found: HKEY_LOCAL_MACHINE\\Software\\Act\\Install");

			var installPath = reg.GetValue("InstallPath")?.ToString();
			if (installPath == null || !Directory.Exists(installPath))
					throw new DirectoryNotFoundException("Registry key not found: HKEY_LOCAL_MACHINE\\Software\\Act\\Install\\InstallPath");
			return installPath;
		}

		/// <summary>
		/// Returns the installed language from Act!.exe.config. Cloud deployments use the current
		/// culture name, and so does any failure: missing file, missing element or a short value.
		/// </summary>
		string GetActInstallationLocale(string installPath)
		{
			string temp_culture = CultureInfo.CurrentCulture.Name; // get en-US
			try
			{

				bool isCloud = false;
				bool.TryParse(ConfigurationManager.AppSettings["ActCloudDeployment"], out isCloud);
				if (isCloud)
					return temp_culture;

				var file = Path.Combine(installPath, "Act!.exe.config");
				XmlDocument xmlDoc = new XmlDocument();
				xmlDoc.XmlResolver = null;
				if (!File.Exists(file))
						throw new FileNotFoundException(@"Act! configuration file not found", "Act!.exe.config");

				xmlDoc.Load(file);
				var element = Regex.Match(xmlDoc.InnerXml, "<Installation(.*?)/>").ToString();

				if (element == String.Empty)
						throw new Exception("Unable to parse the XML element: <Installation installedLanguage=\"xx-XX\" />");

				// Takes the five characters after the first double quote, so the first attribute
				// is expected to hold a code like "de-DE". If fewer than five characters remain,
				// Substring throws, and the catch below falls back to the current culture.
				var lang = element.Substring(element.IndexOf('"') + 1, 5);
				if (string.IsNullOrWhiteSpace(lang))
						throw new Exception("Unable to extract the installation language setting from the act!.exe.config file.");

				return lang;
			}
			catch (Exception ex)
			{
				// System - default to GetCultureInfo()
				return temp_culture;
			}
		}

		IMapper GetMapper(Container container)
		{
			return container.GetInstance<MapperProvider>().GetMapper();
		}

		/// <summary>
		/// Writes the culture into web.config only when it differs, ignoring case, from the current
		/// culture. Saving web.config restarts the ASP.NET application; after the restart the
		/// cultures match and the write is skipped.
		/// </summary>
		void SetLocalizationSettings(string installPath)
		{
			//determine what the install locale is from registry path based on Act InstallPath Registry key
			string act_locale = GetActInstallationLocale(installPath);

			if (string.Compare(act_locale, CultureInfo.CurrentCulture.Name, StringComparison.OrdinalIgnoreCase) == 0)
			{
				return;
			}

			var config = WebConfigurationManager.OpenWebConfiguration("~");
			var section = (GlobalizationSection)config.GetSection("system.web/globalization");
			section.Culture = act_locale;
			section.UICulture = act_locale;
			config.Save();

		}

		public override void InitHelp()
		{
			RouteTable.Routes.MapRoute(
				"Index", // Route name
				"",
				new { controller = "Home", action = "Index" }
			);

			RouteTable.Routes.MapRoute(
				"OData", // Route name
				"OData/Index",
				new { controller = "OData", action = "Index", id = UrlParameter.Optional }
			);

			RouteTable.Routes.MapRoute(
				"ActHooks", // Route name
				"ActHooks/Index", // URL with parameters
				new { controller = "ActHooks", action = "Index", id = UrlParameter.Optional } // Parameter defaults
			);
		}

		public override void RegisterComponents(Container container, HttpConfiguration config)
		{
			// Get Basic Stuff
			container.Register<ILog>(() =>
			{
				return LogManager.GetLogger(MethodBase.GetCurrentMethod()?.DeclaringType);
			}, Lifestyle.Singleton);

			container.Register<IConfigurationService>(() => { return new ConfigurationService(); }, Lifestyle.Singleton);

			// Mapping Stuff
			container.Register<INeededMapProvider>(() => { return new NeededMapProvider(Assembly.GetExecutingAssembly()); }, Lifestyle.Transient);


			// Service Stuff
			container.Register<IActInstanceProvider>(() => { return new ActConnector(container.GetInstance<INeededMapProvider>(), container.GetInstance<ILog>()); }, Lifestyle.Singleton);
			// Shares the instance-provider singleton, so the registered provider must implement
			// IActAuthenticator or this cast throws on first resolve.
			container.Register<IActAuthenticator>(() => { return (IActAuthenticator)container.GetInstance<IActInstanceProvider>(); }, Lifestyle.Singleton);

			// Custom services
			// Note:  If adding a new service here, you must add a route, by controller, in Web.Api.Config to be able to call the resource
			// Example for API as follows:   "api/{Type}/{id}"
			container.Register<IAccessorService, AccessorService>(Lifestyle.Transient);
			container.Register<IActivityService, ActivityService>(Lifestyle.Transient);
			container.Register<IAnalyticService, AnalyticService>(Lifestyle.Transient);
			container.Register<IActivityTypesService, ActivityTypesService>(Lifestyle.Transient);
			container.Register<ICalendarService, CalendarService>(Lifestyle.Transient);
			container.Register<ICompaniesService, CompaniesService>(Lifestyle.Transient);
			container.Register<IContactsService, ContactsService>(Lifestyle.Transient);
			container.Register<ICustomEntityService, CustomEntityService>(Lifestyle.Transient);
			container.Register<IDatabaseService, DatabaseService>(Lifestyle.Transient);
			container.Register<IDocumentTypesService, DocumentTypesService>(Lifestyle.Transient);
			container.Register<IGeographicService, GeographicService>(Lifestyle.Transient);
			container.Register<IGroupService, GroupService>(Lifestyle.Transient);
			container.Register<IHistoryService, HistoryService>(Lifestyle.Transient);
			container.Register<IHistoryTypesService, HistoryTypesService>(Lifestyle.Transient);
			container.Register<IMarketingAutomation, MarketingAutomation>(Lifestyle.Transient);
			container.Register<IMetadataService, MetadataService>(Lifestyle.Transient);
			container.Register<INotesService, NotesService>(Lifestyle.Transient);
			container.Register<IOpportunitiesService, OpportunitiesService>(Lifestyle.Transient);
			container.Register<IProductsService, ProductsService>(Lifestyle.Transient);
			container.Register<ISearchService, SearchService>(Lifestyle.Transient);
			container.Register<ISupplementalFileService, SupplementalFileService>(Lifestyle.Transient);
			container.Register<ISystemService, SystemService>(Lifestyle.Transient);
			container.Register<ITaskTypesService, TaskTypesService>(Lifestyle.Transient);
			container.Register<IUserService, UserService>(Lifestyle.Transient);
			container.Register<IWebhooksService, WebhooksService>(Lifestyle.Transient);
			container.Register<IUserPreferencesService, UserPreferencesService>(Lifestyle.Transient);
			container.Register<ITeamsService, TeamsService>(Lifestyle.Transient);
			container.Register<ISyncDataService, SyncDataService>(Lifestyle.Transient);

			// notification services: the topic client publishes only while AWSSNSEnabled is true
			container.Register<Amazon.SimpleNotificationService.IAmazonSimpleNotificationService>(() => new Amazon.SimpleNotificationService.AmazonSimpleNotificationServiceClient(new Amazon.Runtime.BasicAWSCredentials("dummy", "dummy"), new Amazon.SimpleNotificationService.AmazonSimpleNotificationServiceConfig { ServiceURL = ConfigurationManager.AppSettings["AWSSNSServiceURL"], AuthenticationRegion = "us-east-1" }), Lifestyle.Singleton);
			container.Register<act.web.api.Services.SNS.ISnsPublishService, act.web.api.Services.SNS.SnsPublishService>(Lifestyle.Singleton);
			container.Register<INotificationService, NotificationService>(Lifestyle.Transient);

			// preferences services
			container.Register<ISalutationPreferenceService, SalutationPreferenceService>(Lifestyle.Transient);
			container.Register<ITaskPreferencesService, TaskPreferencesService>(Lifestyle.Transient);

			// mapper services
			container.RegisterSingleton(() => { return GetMapper(container); });

			container.Register<IRateLimitService>(() => { return new RateLimitService(ConfigurationManager.AppSettings["rateLimitAppID"], ConfigurationManager.AppSettings["rateLimitAppKey"], ConfigurationManager.AppSettings["rateLimitProviderKey"], ConfigurationManager.AppSettings["rateLimitURL"]); }, Lifestyle.Singleton);

			container.Register<IJsonWebTokenParser>(() => { return new JsonWebTokenParser(ConfigurationManager.AppSettings["BearerKey"]); }, Lifestyle.Singleton);

			container.Register(() => { return new ResourceManager("Act.Framework.Main", typeof(ActFramework).Module.Assembly); }, Lifestyle.Singleton);

			// For local exception handling
			log = container.GetInstance<ILog>();

			// Uses the configured origins, split on commas and de-duplicated, and otherwise the
			// built-in list. A whitespace-only value leaves CORS off entirely.
			var corsorigin = container.GetInstance<IConfigurationService>().GetValue("EnabledCorsOrigins", ConfigOperations.SplitUnique, ",") ??
				"file:\\127.0.0.1,https://office365connector.example,https://act.companion,http://act.companion,ionic://act.companion";

			if (!string.IsNullOrWhiteSpace(corsorigin))
			{

				// Allows any header and method with credentials, and exposes no extra response
				// headers.
				EnableCorsAttribute cors = new EnableCorsAttribute(corsorigin, "*", "*", "") { SupportsCredentials = true };
				config.EnableCors(new CorsOriginsPolicyProvider(cors, container.GetInstance<IConfigurationService>()));
			}
		}

		public override void PostRegisterComponents(HttpConfiguration configuration, IDependencyScope dependencyResolver, Container container)
		{
			// Formatters
			RegisterFormatters(configuration, dependencyResolver);

			// Services
			RegisterServices(configuration, container);

			// Routes
			RegisterRoutes(configuration);

			// Compress
			RegisterCompression(configuration);
		}

		void RegisterCompression(HttpConfiguration configuration)
		{
			int threshold;
			// Without a valid integer threshold, the handler's own default threshold applies.
			var messageHandler = int.TryParse(ConfigurationManager.AppSettings["CompressionThresholdBytes"], out threshold) ?
				new ServerCompressionHandler(threshold, new ICompressor[] { new GZipCompressor(), new DeflateCompressor() }) :
				new ServerCompressionHandler(new ICompressor[] { new GZipCompressor(), new DeflateCompressor() });
			// Inserted at index 0 so it is the outermost message handler and compresses responses
			// produced by all later handlers.
			configuration.MessageHandlers.Insert(0, messageHandler);
		}

		void RegisterFormatters(HttpConfiguration configuration, IDependencyScope dependencyResolver)
		{

			// Note:  For some reason, the PUT verb is returning text/json - most other verbs are application/json.  This removal not required if using normal Json
			configuration.Formatters.JsonFormatter.SupportedMediaTypes.Remove(new System.Net.Http.Headers.MediaTypeHeaderValue("text/xml"));
			configuration.Formatters.JsonFormatter.SupportedMediaTypes.Remove(new System.Net.Http.Headers.MediaTypeHeaderValue("text/json"));

			// Serialize camelCase properties
			configuration.Formatters.JsonFormatter.SerializerSettings.ContractResolver = new CamelCasePropertyNamesContractResolver();
			// The DateFormatString below overrides this for DateTime values. Local zone handling
			// converts UTC values to server time first, so output ends with the server's offset,
			// such as +02:00.
			configuration.Formatters.JsonFormatter.SerializerSettings.DateFormatHandling = DateFormatHandling.IsoDateFormat;
			configuration.Formatters.JsonFormatter.SerializerSettings.DateTimeZoneHandling = DateTimeZoneHandling.Local;
			configuration.Formatters.JsonFormatter.SerializerSettings.Formatting = Newtonsoft.Json.Formatting.Indented;
			configuration.Formatters.JsonFormatter.SerializerSettings.DateFormatString = "yyyy-MM-ddTHH:mm:sszzz";
		}

		void RegisterServices(HttpConfiguration configuration, Container container)
		{
			configuration.EnableDependencyInjection();

			// Replaces the default handler when one is registered, so only this handler runs.
			var ih = configuration.Services.GetService(typeof(IExceptionHandler));

			if (ih != null)
			{
				configuration.Services.Replace(typeof(IExceptionHandler), new ActFrameworkExceptionHandler(container.GetInstance<ILog>()));
			}
			else
			{
				configuration.Services.Add(typeof(IExceptionHandler), new ActFrameworkExceptionHandler(container.GetInstance<ILog>()));
			}
		}

		void RegisterRoutes(HttpConfiguration configuration)
		{
			// Used to verify user credentials and return auth token
			configuration.Filters.Add(new SecureMessageAttribute(
				((IJsonWebTokenParser)configuration.DependencyResolver.GetService(typeof(IJsonWebTokenParser))),
				((IActInstanceProvider)configuration.DependencyResolver.GetService(typeof(IActInstanceProvider))),
				((IActAuthenticator)configuration.DependencyResolver.GetService(typeof(IActAuthenticator))),
				((IRateLimitService)configuration.DependencyResolver.GetService(typeof(IRateLimitService))),
				log)
					);

			// Attribute routes are mapped before the convention routes below, so they are matched
			// first.
			configuration.MapHttpAttributeRoutes();

			configuration.Routes.MapHttpRoute(
				name: "AuthorizeAPI",
				routeTemplate: "authorize",
				defaults: null,
				constraints: null,
				handler: new AuthMessageHandler(
					((IJsonWebTokenParser)configuration.DependencyResolver.GetService(typeof(IJsonWebTokenParser))),
					((IActInstanceProvider)configuration.DependencyResolver.GetService(typeof(IActInstanceProvider))),
					((IActAuthenticator)configuration.DependencyResolver.GetService(typeof(IActAuthenticator))),
						log,
						null
				)
					);

			// Note - this sits on top of the /api route in Act Instances.
			configuration.Routes.MapHttpRoute(
				name: "WebApiCache",
				routeTemplate: "api/cache-refresh",
				defaults: null,
				constraints: null,
				handler: new CacheMessageHandler(
					((IJsonWebTokenParser)configuration.DependencyResolver.GetService(typeof(IJsonWebTokenParser))),
					((IActInstanceProvider)configuration.DependencyResolver.GetService(typeof(IActInstanceProvider))),
					((IActAuthenticator)configuration.DependencyResolver.GetService(typeof(IActAuthenticator))),
						log,
						null
				)
					);

			// Like the cache route, this must precede DefaultApi so "$batch" is not read as a
			// controller name.
			configuration.Routes.MapHttpBatchRoute(
				 routeName: "WebApiBatch",
				 routeTemplate: "api/$batch",
				 batchHandler: new ApiBatchHandler(GlobalConfiguration.DefaultServer));

			configuration.Routes.MapHttpRoute(
				name: "DefaultApi",
				routeTemplate: "api/{controller}/{id}",
				defaults: new { id = RouteParameter.Optional }
			);

			// Must come after every filter and route is added, since it finalizes the
			// configuration.
			configuration.EnsureInitialized();
		}
	}
}
