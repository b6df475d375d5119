/*
 * A Web API message handler that keeps the services used for token-based sign-in and reads the
 * allowed browser origins from configuration when it is built. Private helpers find the caller's
 * IP address and reject sign-in attempts with a blank user name, server or database, logging the
 * attempt first. ForbiddenException carries an ExceptionCode, and its Model wraps the message and
 * the numeric code in an Errors array that can serve as a response body.
 */
using System;
using System.Configuration;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Formatting;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using act.web.api.Auth;
using act.web.api.Constants;
using act.web.api.Internal.Extensions.Http;
using Act.SDK.Mapping;
using act.web.http.Services;
using log4net;
using System.Text.RegularExpressions;

namespace act.web.api.Security
{
	public class AuthMessageHandler : DelegatingHandler
	{
		private readonly ILog log;

		public AuthMessageHandler(IJsonWebTokenParser tokenParser, IActInstanceProvider instanceProvider, IActAuthenticator authenticator, ILog logger, HttpMessageHandler innerHandler = null)
		{
			this.TokenParser = tokenParser;
			if (innerHandler != null)
				this.InnerHandler = innerHandler;

			this.InstanceProvider = instanceProvider;
			this.ActAuthenticator = authenticator;
			this.log = logger;

			string enabledOrigins = ConfigurationManager.AppSettings["EnabledCorsOrigins"];
			if (enabledOrigins == null) return;
			MatchCollection matches = Regex.Matches(enabledOrigins,
				@"\boffice365\w+.(?<=https://office365)*cloudhost.example\b");
			// Every substring that matches the pattern is kept, split on commas into
			// Origins; when nothing matches, Origins stays null.
			if (matches.Count > 0) this.Origins = matches.Cast<Match>().SelectMany(m => m.Value.Split(',')).ToArray();
		}

		public IActAuthenticator ActAuthenticator { get; protected set; }

		public IActInstanceProvider InstanceProvider { get; protected set; }
		public string[] Origins { get; set; }

		public IJsonWebTokenParser TokenParser { get; protected set; }

		/// <summary>
		/// Signs the user on with Basic credentials and the Act- headers, and answers with a bearer
		/// token of the user's claims: 401 when the logon fails, 403 when it is forbidden.
		/// </summary>
		protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
		{
			try
			{
				string username = null, password = null;
				var authorization = request.Headers.Authorization;
				if (authorization != null && string.Equals(authorization.Scheme, "Basic", StringComparison.OrdinalIgnoreCase) && authorization.Parameter != null)
				{
					var credentials = Encoding.UTF8.GetString(Convert.FromBase64String(authorization.Parameter));
					var separator = credentials.IndexOf(':');
					username = separator < 0 ? credentials : credentials.Substring(0, separator);
					password = separator < 0 ? string.Empty : credentials.Substring(separator + 1);
				}

				var server = request.GetHeader(Headers.Server);
				var database = request.GetHeader(Headers.Database);
				var tier = request.GetHeader(Headers.Tier);
				IsAttemptedWithValidCredentials(request, username, server, database);

				var isElevated = HmacKeyVerification.IsValidRequest(request);
				var id = ActAuthenticator.Connect(AuthenticationMechanisms.BasicAuthentication, username, password, server, database, tier, isElevated, false);

				var claims = new Claims(id, username, server, database, tier, request.RequestUri.Host, DateTime.UtcNow, CultureInfo.CurrentCulture.Name);
				return Task.FromResult(new HttpResponseMessage(HttpStatusCode.OK) { RequestMessage = request, Content = new StringContent(TokenParser.Encode(claims)) });
			}
			catch (ForbiddenException ex)
			{
				return Task.FromResult(request.CreateResponse(HttpStatusCode.Forbidden, ex.Model, new JsonMediaTypeFormatter()));
			}
			catch (Exception ex)
			{
				log.ErrorFormat("Unauthorized: {0}", ex.Message);
				return Task.FromResult(request.CreateErrorResponse(HttpStatusCode.Unauthorized, "Invalid credentials"));
			}
		}

		#region Private Methods

		private String GetClientIp(HttpRequestMessage request)
		{
			String ipAddress = null;

			try
			{
				if (request.Properties.ContainsKey("MS_HttpContext"))
				{
					ipAddress =
						((System.Web.HttpContextWrapper)request.Properties["MS_HttpContext"]).Request.ServerVariables[
							"HTTP_X_FORWARDED_FOR"];
					// X-Forwarded-For is tried first; when it is empty or reads "unknown" in any
					// letter case, REMOTE_ADDR is used instead.
					if (String.IsNullOrEmpty(ipAddress) || ipAddress.ToLower() == "unknown")
						ipAddress =
							((System.Web.HttpContextWrapper)request.Properties["MS_HttpContext"]).Request.ServerVariables[
								"REMOTE_ADDR"];
				}

				return ipAddress ?? "Unknown";
			}
			catch
			{
				return "Unknown";
			}
		}

		private void IsAttemptedWithValidCredentials(HttpRequestMessage request, String username, String server, String database)
		{
			// Returns nothing when all three values are present. Otherwise it logs them with the
			// client IP, logs only whether an authorization parameter exists (never its value),
			// and throws.
			if (String.IsNullOrWhiteSpace(username) || String.IsNullOrWhiteSpace(server) ||
			    String.IsNullOrWhiteSpace(database))
			{
				String ipAddress = GetClientIp(request);
				log.ErrorFormat(
					"RED FLAG | Invalid token request: - UserName: {0}, Server: {1}, Database: {2}, IP Address: {3}",
					username, server, database, ipAddress);
				log.InfoFormat("token present: {0}", request.Headers.Authorization?.Parameter != null);
				
				throw new Exception("Invalid credentials");
			}
		}
		#endregion Private Methods
	}

	[Serializable]
	public class ForbiddenException : ApplicationException
	{
		public ForbiddenException(ExceptionCode code)
		{
			Code = code;
		}

		public ForbiddenException(ExceptionCode code, string message)
			: base(message)
		{
			Code = code;
		}

		public ForbiddenException(ExceptionCode code, string message, Exception inner)
			: base(message, inner)
		{
			Code = code;
		}

		protected ForbiddenException(
			System.Runtime.Serialization.SerializationInfo info,
			System.Runtime.Serialization.StreamingContext context)
			: base(info, context)
		{

		}

		public ExceptionCode Code { get; set; }

		public object Model
		{
			get
			{
				// One Errors entry is built, and the code is cast to int so it serializes as a
				// number rather than an enum name.
				return new
				{
					Errors = new[]
					{
						new
						{
							Message = this.Message,
							Code = (int)this.Code
						}
					}
				};
			}
		}
	}
}
