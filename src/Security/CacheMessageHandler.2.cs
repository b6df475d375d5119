using System.Net.Http;
using Act.Server.Contracts.Providers.Security;
using act.web.api.Auth;
using act.web.api.Constants;
using act.web.api.models.Users;
using act.web.http.Services;
using log4net;
using System.Collections.Concurrent;
using System.Net.Http.Headers;
using Act.Framework;
using Newtonsoft.Json;

namespace act.web.api.Security
{
	/// <summary>
	/// Holds the token parser, instance provider and authenticator for derived handlers.
	/// </summary>
	public class CacheMessageHandler : DelegatingHandler
	{
		private readonly ILog log;
		private readonly object cacheLock = new object();


		public CacheMessageHandler(IJsonWebTokenParser tokenParser, IActInstanceProvider instanceProvider,
			IActAuthenticator authenticator, ILog logger, HttpMessageHandler innerHandler = null)
		{
			this.log = logger;
			this.TokenParser = tokenParser;
			// Assigned only when given, so the pipeline can supply the inner handler instead. A
			// handler must have one before it sends.
			if (innerHandler != null)
				this.InnerHandler = innerHandler;

			this.InstanceProvider = instanceProvider;
			this.ActAuthenticator = authenticator;
		}

		public IActAuthenticator ActAuthenticator { get; protected set; }

		public IActInstanceProvider InstanceProvider { get; protected set; }

		public IJsonWebTokenParser TokenParser { get; protected set; }
	}
}
