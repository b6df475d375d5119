/*
 * Checks the ApiKey header sent by trusted client apps. The header holds four colon-separated
 * parts: client parent id, signature, nonce and a Unix timestamp in seconds. A key passes only
 * when the parent id matches, the nonce is unseen, and the timestamp lies within an hour of now.
 * Its signature must also equal an HMAC-SHA512 over the parent id, timestamp, nonce and an MD5
 * digest of the request URL, keyed from the client id, the API release date and the secret.
 * Accepted nonces stay in the process-wide MemoryCache until the key expires, so each key is
 * accepted once.
 */
using System;
using System.Configuration;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Reflection;
using System.Runtime.Caching;
using System.Security.Authentication;
using System.Security.Cryptography;
using System.Text;
using System.Web;
using Act.SDK.Mapping;
using Act.SDK.Mapping.Extensions;
using log4net;

namespace act.web.api.Security
{
	/// <summary>
	/// Any security breaches will in practice take effect 
	/// from the next time a new ApiKey is generated. 
	/// 
	/// To avoid that, the client secret key needs to change 
	/// and the client needs to generate a new ApiKey 
	/// with the latest date.
	/// </summary>
	public static class HmacKeyVerification
	{
		private static readonly ILog log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod()?.DeclaringType);
		private const string clientParentId = "CLIENT_PARENT_ID_PLACEHOLDER";  // This is static between client AND in this validate method.
		private const string clientSecret = "CLIENT_SECRET_PLACEHOLDER";

		private static string GetDomainUrl(HttpRequestMessage request)
		{
			string url = string.Empty;
			string gatewayDomainUrl = ConfigurationManager.AppSettings["GatewayDomainURL"];
			if (string.IsNullOrEmpty(gatewayDomainUrl))
			{
				log.DebugFormat("RequestURI: {0}", request.RequestUri);
				return request.RequestUri.ToString();
			}

			string leftPart = $"{request.RequestUri.Scheme}://{request.RequestUri.Host}";
			url = System.Web.HttpUtility.UrlDecode( request.RequestUri.ToString().Replace(leftPart, $"https://{gatewayDomainUrl}"));
				
			log.DebugFormat("Modifying the RequestUri. Replacing {0} in {1} to make it {2}", 
				gatewayDomainUrl, request.RequestUri, url);
			return url;
		}
		
		public static bool IsValidRequest(HttpRequestMessage request)
		{
			string url = GetDomainUrl(request);
			// The ClientId header is matched ignoring case and its first value is taken; without
			// the header, "COMPANION" selects the client id used in the HMAC key.
			var client = request.Headers.FirstOrDefault(h => h.Key.Equals("ClientId", StringComparison.CurrentCultureIgnoreCase)).Value?.ToList()[0];
			if (client == null) { client = "COMPANION"; }
			var authHeaders = request.Headers.FirstOrDefault(h => h.Key.Equals("ApiKey", StringComparison.CurrentCultureIgnoreCase));
			if (authHeaders.Value == null || !authHeaders.Value.Any())
			{
				return false;
			}
			AuthenticationHeaderValue headerValue = new AuthenticationHeaderValue("ApiKey", authHeaders.Value.ToList()[0]);
			string key = headerValue.Parameter;

			var credentials = key.Split(':');
			if (credentials.Length != 4)
			{
				log.ErrorFormat("Unauthorized: Invalid {0} ApiKey key (Length != 4). Url: {1}", client, url);
				return false;
			}
      if (!credentials[0].Equals(clientParentId, StringComparison.OrdinalIgnoreCase)) {
        log.ErrorFormat("Unauthorized: Invalid client id {0}.  Url: {1}", client, url);
        return false;
      }
      
      // check if nonce is in cache
      if (MemoryCache.Default.Contains(credentials[2])) {
        log.ErrorFormat("Unauthorized: Invalid {0} API key (token already in use).  Url: {1}", client, url);
        return false; //duplicate nonce found - token is being reused
      }

			long ticks;
			if (!long.TryParse(credentials[3], out ticks))
			{
				log.ErrorFormat("Unauthorized: Invalid {0} ApiKey timestamp.  Url: {1}", client, url);
				return false;
			}
			long then = ticks;

      long now = System.DateTime.UtcNow.UnixTimeFromDateTime();
			// The window is symmetric in both directions: with now at 10000, a timestamp of 6500
			// passes (3500 apart), while 13700 fails (3700 apart).
			if (Math.Abs(now - then)  > 3600) {
				log.ErrorFormat("Unauthorized: {0} ApiKey expired.  Url: {1}", client, url);
				return false;
			}

			MD5 md5 = MD5.Create();
			string escapedurl = Uri.EscapeUriString(url.ToLowerInvariant());
			string contentBase64String = Convert.ToBase64String(md5.ComputeHash(Encoding.UTF8.GetBytes(escapedurl)));
			// The signed string joins parent id, timestamp, nonce and URL digest with no
			// separators, in that order, which differs from the order of the parts in the key.
			string toSign = string.Format("{0}{1}{2}{3}", clientParentId, credentials[3], credentials[2], contentBase64String);
			// The HMAC key bytes are Base64-decoded from client id, "+", release date and secret
			// joined together.
			using (HMACSHA512 keyHash = new HMACSHA512(Convert.FromBase64String(string.Format("{0}+{1}{2}", ClientId(client), ApiReleaseDate.APIReleaseDate, clientSecret))))
			{
				var hashedBytes = keyHash.ComputeHash(Encoding.UTF8.GetBytes(toSign));
				var hash = Convert.ToBase64String(hashedBytes);

				if (!credentials[1].Equals(hash, StringComparison.OrdinalIgnoreCase))
				{
					log.ErrorFormat("Unauthorized: Denied {0} HMAC (Elevated Permissions Denied).  Url: {1}", client, url);
					log.ErrorFormat("Client {0} ApiKey: {1}", client, credentials[1]);

					// The debug lines record each input to the signature, so the server's
					// computation can be compared with the client's.
					log.DebugFormat("url: {0}", escapedurl);
					log.DebugFormat("contentBase64String: {0}", contentBase64String);
					log.DebugFormat("clientParentId: {0}", clientParentId);
					log.DebugFormat("timeStamp: {0}", credentials[3]);
					log.DebugFormat("nonce: {0}", credentials[2]);
					log.DebugFormat("contentBase64String: {0}", contentBase64String);
					log.DebugFormat("token: {0}", toSign);
					log.DebugFormat("client signature: {0}", credentials[1]);

					return false;
				}
			}

			// remember the nonce for as long as the key is valid
			if (!MemoryCache.Default.Add(credentials[2], then, DateTimeOffset.FromUnixTimeSeconds(then).AddSeconds(3600)))
			{
				log.ErrorFormat("Unauthorized: Invalid {0} API key (token already in use).  Url: {1}", client, url);
				return false;
			}
			log.InfoFormat("Authorized: Granted {0} HMAC (Elevated Permissions granted).  Url: {1}", client, url);
			return true;
		}

		private static string ClientId(string client = null)
		{
			// The client name is turned into Base64 text by ApiReleaseDate.ClientId, which is
			// decoded here as ASCII to start the HMAC key string.
			byte[] data = Convert.FromBase64String(ApiReleaseDate.ClientId(client));

			return System.Text.Encoding.ASCII.GetString(data);
		}
	}
}
