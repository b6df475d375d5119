using System;
using System.Linq;
using System.Net.Http.Headers;
using System.Security;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using act.web.http.Services;
using SecurityClaims = act.web.api.Security.Claims;

namespace act.web.api.Internal.Extensions.Types.x509
{
    /// <summary>
    /// Reads the claims of the bearer token (a JSON Web Token: header, payload and signature,
    /// Base64url text joined by dots) that an Authorization header carries.
    /// </summary>
    public static class ClaimsExtensions
    {
        /// <summary>
        /// The token's claims, read without checking its signature: the request filter has
        /// already checked it. A header with no readable token gives claims with every member
        /// empty.
        /// </summary>
        public static SecurityClaims Claims(this AuthenticationHeaderValue header)
        {
            var parts = Parts(header);
            if (parts != null)
            {
                try
                {
                    return JsonConvert.DeserializeObject<SecurityClaims>(Encoding.UTF8.GetString(JsonWebTokenParser.Base64UrlDecode(parts[1])));
                }
                catch (Exception ex) when (ex is FormatException || ex is JsonException)
                {
                }
            }
            return new SecurityClaims(Guid.Empty, null, null, null, null, null, DateTime.MinValue, null);
        }

        /// <summary>
        /// The claims of a token that a gateway signed with RS256, checked with the public key of
        /// its X.509 certificate (Base64 DER, with or without its PEM lines). Null when there is no token or no key to check it with; a token that fails the
        /// check throws a SecurityException.
        /// </summary>
        public static SecurityClaims CertificateClaims(this AuthenticationHeaderValue header, string publicKey)
        {
            var parts = Parts(header);
            if (parts == null || string.IsNullOrWhiteSpace(publicKey))
            {
                return null;
            }

            var algorithm = (string)JObject.Parse(Encoding.UTF8.GetString(JsonWebTokenParser.Base64UrlDecode(parts[0])))["alg"];
            if (algorithm != "RS256")
            {
                throw new SecurityException("The token is not signed with RS256.");
            }

            using (var rsa = PublicKey(publicKey))
            {
                var signed = Encoding.ASCII.GetBytes(parts[0] + "." + parts[1]);
                if (!rsa.VerifyData(signed, JsonWebTokenParser.Base64UrlDecode(parts[2]), HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1))
                {
                    throw new SecurityException("The token signature is invalid.");
                }
            }

            return JsonConvert.DeserializeObject<SecurityClaims>(Encoding.UTF8.GetString(JsonWebTokenParser.Base64UrlDecode(parts[1])));
        }

        static string[] Parts(AuthenticationHeaderValue header)
        {
            var parts = header?.Parameter?.Split('.');
            return parts != null && parts.Length == 3 && parts.All(p => p.Length > 0) ? parts : null;
        }

        static RSA PublicKey(string key)
        {
            var der = string.Concat(key.Split('\n').Select(l => l.Trim()).Where(l => l.Length > 0 && !l.StartsWith("-----", StringComparison.Ordinal)));
            using (var certificate = new X509Certificate2(Convert.FromBase64String(der)))
            using (var certificateKey = certificate.GetRSAPublicKey())
            {
                var rsa = RSA.Create();
                rsa.ImportParameters(certificateKey.ExportParameters(false));
                return rsa;
            }
        }
    }
}
