// Small replacement of SimpleInjector.Integration.WebApi, written for this project: the published
// 3.2.2 opens its request scopes in the logical call context, which Mono's host carries out of the
// site's domain and whose lease runs out there; this one opens them on SimpleInjector 4's own
// AsyncScopedLifestyle (of its netstandard2.0 build, on the framework's AsyncLocal).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.Http;
using System.Web.Http.Dependencies;
using SimpleInjector.Diagnostics;
using SimpleInjector.Lifestyles;

namespace SimpleInjector
{
    public static class SimpleInjectorWebApiExtensions
    {
        /// <summary>
        /// Registers each controller type that Web API finds, transient: a controller is made for
        /// one request and Web API disposes it.
        /// </summary>
        public static void RegisterWebApiControllers(this Container container, HttpConfiguration configuration)
        {
            var types = configuration.Services.GetHttpControllerTypeResolver().GetControllerTypes(configuration.Services.GetAssembliesResolver());
            foreach (var type in types)
            {
                var registration = Lifestyle.Transient.CreateRegistration(type, container);
                registration.SuppressDiagnosticWarning(DiagnosticType.DisposableTransientComponent, "Web API disposes its controllers.");
                container.AddRegistration(type, registration);
            }
        }
    }
}

namespace SimpleInjector.Integration.WebApi
{
    /// <summary>
    /// Web API's resolver over the container; each request's scope is an async scope.
    /// </summary>
    public sealed class SimpleInjectorWebApiDependencyResolver : IDependencyResolver
    {
        readonly Container container;
        readonly Scope scope;

        public SimpleInjectorWebApiDependencyResolver(Container container) : this(container, null)
        {
        }

        SimpleInjectorWebApiDependencyResolver(Container container, Scope scope)
        {
            this.container = container;
            this.scope = scope;
        }

        public IDependencyScope BeginScope() => new SimpleInjectorWebApiDependencyResolver(container, AsyncScopedLifestyle.BeginScope(container));

        public object GetService(Type serviceType) => ((IServiceProvider)container).GetService(serviceType);

        public IEnumerable<object> GetServices(Type serviceType) =>
            (IEnumerable<object>)((IServiceProvider)container).GetService(typeof(IEnumerable<>).MakeGenericType(serviceType)) ?? Enumerable.Empty<object>();

        public void Dispose() => scope?.Dispose();
    }
}
