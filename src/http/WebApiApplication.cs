using System;
using System.Reflection;
using System.Web;
using System.Web.Hosting;
using System.Web.Http;
using System.Web.Http.Dependencies;
using SimpleInjector;
using SimpleInjector.Integration.WebApi;
using SimpleInjector.Lifestyles;

namespace act.web.http
{
	/// <summary>
	/// The site's start: a SimpleInjector container for the Web API controllers and the services
	/// that the derived application registers, then its formatters, filters and routes.
	/// </summary>
	public abstract class WebApiApplication : HttpApplication
	{
		public virtual void Application_Start()
		{
			Configure(GlobalConfiguration.Configuration);

			act.web.api.SwaggerConfig.Register();

			InitHelp();
		}

		/// <summary>
		/// Fills the configuration: the controllers are registered first, because
		/// RegisterComponents resolves from the container, which allows no registration after.
		/// </summary>
		public Container Configure(HttpConfiguration configuration)
		{
			// The host object that HostingEnvironment.QueueBackgroundWorkItem asks for: Mono's
			// System.Web sets it only in a domain made by its own application manager, which
			// fastcgi-mono-server4 does not use. IIS's System.Web has no such type.
			var backgroundWorkHost = typeof(HostingEnvironment).Assembly.GetType("System.Web.Hosting.BareApplicationHost");
			if (backgroundWorkHost != null && typeof(HostingEnvironment).GetField("Host", BindingFlags.NonPublic | BindingFlags.Static)?.GetValue(null) == null)
				Activator.CreateInstance(backgroundWorkHost, true);

			var container = new Container();
			container.Options.DefaultScopedLifestyle = new AsyncScopedLifestyle();

			container.RegisterWebApiControllers(configuration);

			RegisterComponents(container, configuration);

			configuration.DependencyResolver = new SimpleInjectorWebApiDependencyResolver(container);

			PostRegisterComponents(configuration, configuration.DependencyResolver, container);

			// The mapper is built here, at the start: the services read AutoMapper's static maps,
			// which exist only once the registered mapper has made them.
			container.GetInstance<AutoMapper.IMapper>();

			return container;
		}

		public virtual void InitHelp()
		{
		}

		public virtual void RegisterComponents(Container container, HttpConfiguration configuration)
		{
		}

		public virtual void PostRegisterComponents(HttpConfiguration configuration, IDependencyScope dependencyResolver, Container container)
		{
		}
	}
}
