/*
 * Holds a token parser, instance provider, authenticator and logger for a Web API message handler.
 * It overrides nothing, so requests reach the inner handler unchanged.
 */
using System.Net.Http;
using act.web.api.Auth;
using act.web.http.Services;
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
	}
}
