/*
 * Holds a token parser, instance provider, authenticator and logger for a Web API message handler.
 * It answers the cache-refresh route itself: the route gives it no inner handler.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Net.Http.Formatting;
using System.Threading;
using System.Threading.Tasks;
using act.web.api.Auth;
using act.web.http.Services;
using Act.SDK.Mapping;
using log4net;
using System.Web;

namespace act.web.api.Security
{
	public class CacheMessageHandler : DelegatingHandler
	{
		private readonly object cacheLock = new object();
		private readonly ILog log;

		public CacheMessageHandler(IJsonWebTokenParser tokenParser, IActInstanceProvider instanceProvider, IActAuthenticator authenticator, ILog logger, HttpMessageHandler innerHandler=null)
		{
			this.log = logger;
			this.TokenParser = tokenParser;
			// When no inner handler is given, InnerHandler keeps its default and has to be set
			// before the handler can send.
			if (innerHandler != null)
				this.InnerHandler = innerHandler;

			this.InstanceProvider = instanceProvider;
			this.ActAuthenticator = authenticator;
		}

		public IActAuthenticator ActAuthenticator { get; protected set; }

		public IActInstanceProvider InstanceProvider { get; protected set; }

		public IJsonWebTokenParser TokenParser { get; protected set; }

		/// <summary>
		/// Renews the session of the bearer token's user: a fresh framework on the next request.
		/// </summary>
		protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
		{
			try
			{
				var claims = TokenParser.Decode<Claims>(request.Headers.Authorization?.Parameter);
				lock (cacheLock)
				{
					ActAuthenticator.Connect(AuthenticationMechanisms.BearerToken, claims.Username, "", claims.Server, claims.Database, claims.Tier, HmacKeyVerification.IsValidRequest(request), true);
				}
				return Task.FromResult(request.CreateResponse(HttpStatusCode.NoContent));
			}
			catch (ForbiddenException ex)
			{
				return Task.FromResult(request.CreateResponse(HttpStatusCode.Forbidden, ex.Model, new JsonMediaTypeFormatter()));
			}
			catch (Exception ex)
			{
				log.ErrorFormat("Cache Refresh: {0}", ex.Message);
				return Task.FromResult(request.CreateErrorResponse(HttpStatusCode.Unauthorized, "Invalid token"));
			}
		}
	}
}
