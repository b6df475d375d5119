/*
 * Runs in two steps on each request. AuthenticateAsync checks the Authorization header, decodes
 * the token's claims, asks the rate limit, connects the user through the authenticator and then
 * reads the session that connection cached, stopping at the first failure with a 401, 429 or 403
 * result. ChallengeAsync wraps every result so that a 401 carries a Bearer challenge.
 * ExecuteActionFilterAsync then puts the Principal that authentication set onto the thread that
 * runs the action.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Formatting;
using System.Net.Http.Headers;
using System.Security;
using System.Threading;
using System.Threading.Tasks;
using System.Web.Http;
using System.Web.Http.Controllers;
using System.Web.Http.Filters;
using System.Web.Http.Results;
using act.web.api.Auth;
using act.web.api.Services;
using act.web.http.Services;
using Act.SDK.Mapping;
using log4net;

namespace act.web.api.Security
{
	/// <summary>
	/// The global filter: reads the bearer token, asks the rate limit, finds the user's cached
	/// session and sets the Principal for the action.
	/// </summary>
	[AttributeUsage(AttributeTargets.Class | AttributeTargets.Method, AllowMultiple = false)]
	public class SecureMessageAttribute : Attribute, IAuthenticationFilter, IActionFilter
	{
		/// <summary>
		/// Gets the reason a token failed to decode and the case where no cached session is found.
		/// </summary>
		private readonly ILog log;

		public SecureMessageAttribute(IJsonWebTokenParser tokenParser, IActInstanceProvider instanceProvider, IActAuthenticator authenticator, IRateLimitService rateLimitService, ILog logger)
		{
			TokenParser = tokenParser;
			InstanceProvider = instanceProvider;
			ActAuthenticator = authenticator;
			RateLimitService = rateLimitService;
			log = logger;
		}

		public IJsonWebTokenParser TokenParser { get; protected set; }

		public IActInstanceProvider InstanceProvider { get; protected set; }

		public IActAuthenticator ActAuthenticator { get; protected set; }

		public IRateLimitService RateLimitService { get; protected set; }

		/// <summary>
		/// Tells Web API to apply only one instance of this filter to an action.
		/// </summary>
		public bool AllowMultiple
		{
			get { return false; }
		}

		public Task AuthenticateAsync(HttpAuthenticationContext context, CancellationToken cancellationToken)
		{
			var request = context.Request;
			var authorization = request.Headers.Authorization;
			// A missing header, another scheme (compared without regard to case) or a blank token
			// is refused before any parsing.
			if (authorization == null || !string.Equals(authorization.Scheme, "Bearer", StringComparison.OrdinalIgnoreCase) || string.IsNullOrWhiteSpace(authorization.Parameter))
			{
				context.ErrorResult = new UnauthorizedResult(new AuthenticationHeaderValue[0], request);
				return Task.FromResult(0);
			}

			Claims claims;
			try
			{
				// Any exception from decoding, whatever its type, becomes a 401; only its message
				// is logged.
				claims = TokenParser.Decode<Claims>(authorization.Parameter);
			}
			catch (Exception ex)
			{
				log.ErrorFormat("Unauthorized: {0}", ex.Message);
				context.ErrorResult = new UnauthorizedResult(new AuthenticationHeaderValue[0], request);
				return Task.FromResult(0);
			}

			// The rate limit is asked only once the token has decoded; a refusal answers 429, cast
			// because HttpStatusCode names no such member.
			if (!RateLimitService.Authorize().Authorized)
			{
				context.ErrorResult = new ResponseMessageResult(request.CreateErrorResponse((HttpStatusCode)429, "Rate limit exceeded."));
				return Task.FromResult(0);
			}

			try
			{
				// Logs the user on with an empty password and refresh off; elevation comes from
				// the request's HMAC check. The returned id is unused, since the session read back
				// below is what matters. Only ForbiddenException is caught here.
				ActAuthenticator.Connect(AuthenticationMechanisms.BearerToken, claims.Username, "", claims.Server, claims.Database, claims.Tier, HmacKeyVerification.IsValidRequest(request), false);
			}
			catch (ForbiddenException ex)
			{
				context.ErrorResult = new ResponseMessageResult(request.CreateResponse(HttpStatusCode.Forbidden, ex.Model, new JsonMediaTypeFormatter()));
				return Task.FromResult(0);
			}
			var instance = InstanceProvider.GetInstance(claims.Server, claims.Database);
			// The session is looked up by the lowercased user name; a missing instance, a missing
			// entry or a value of another type gives a 401.
			var session = instance?.UserInstances.GetCacheItem(claims.Username.ToLower())?.Value as ActUserInstance;
			if (session == null)
			{
				log.Error("Failed to find the user session.");
				context.ErrorResult = new UnauthorizedResult(new AuthenticationHeaderValue[0], request);
				return Task.FromResult(0);
			}

			// Set on both the context and the thread, so code reading either sees the same user,
			// framework and language.
			var principal = new Principal(new Identity(true, claims), session.Framework, session, claims.Language);
			context.Principal = principal;
			Thread.CurrentPrincipal = principal;
			return Task.FromResult(0);
		}

		public Task ChallengeAsync(HttpAuthenticationChallengeContext context, CancellationToken cancellationToken)
		{
			context.Result = new BearerChallengeResult(context.Result);
			return Task.FromResult(0);
		}

		public async Task<HttpResponseMessage> ExecuteActionFilterAsync(HttpActionContext actionContext, CancellationToken cancellationToken, Func<Task<HttpResponseMessage>> continuation)
		{
			// Requests whose principal is not this site's Principal run the action unchanged.
			var principal = actionContext.RequestContext.Principal as Principal;
			if (principal == null)
				return await continuation();

			// The user's session lock is a Mutex, owned by the thread that takes it: it is not held
			// across the awaited action, and the actions take it where they need it.
			Thread.CurrentPrincipal = principal;
			return await continuation();
		}

		/// <summary>
		/// Adds the Bearer challenge to a 401 answer.
		/// </summary>
		class BearerChallengeResult : IHttpActionResult
		{
			readonly IHttpActionResult inner;

			public BearerChallengeResult(IHttpActionResult inner)
			{
				this.inner = inner;
			}

			public async Task<HttpResponseMessage> ExecuteAsync(CancellationToken cancellationToken)
			{
				var response = await inner.ExecuteAsync(cancellationToken);
				// The challenge is added only to a 401 and only once, even if the inner result
				// already set one.
				if (response.StatusCode == HttpStatusCode.Unauthorized && !response.Headers.WwwAuthenticate.Any(h => h.Scheme == "Bearer"))
					response.Headers.WwwAuthenticate.Add(new AuthenticationHeaderValue("Bearer"));
				return response;
			}
		}
	}
}
