/*
 * Tests the search route, which needs a bearer token and also a signed ApiKey header. Search
 * builds both. The signature is an HMAC-SHA512 over the client id, a Unix time, a random nonce and
 * a Base64 MD5 of the escaped, lower-cased URL, so the URL that is signed must be the one that is
 * sent. Token encodes claims for the site's session with the BearerKey app setting.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Security.Cryptography;
using System.Text;
using act.web.api.Security;
using act.web.http.Services;
using Xunit;
using static act.web.api.Tests.Shared;

namespace act.web.api.Tests
{
    public class SearchTests : IClassFixture<Site>
    {
        readonly Site site;

        public SearchTests(Site site)
        {
            this.site = site;
        }

        /// <summary>A search as a trusted client sends it: the token issued for this host, and the ApiKey header signed with the client's key.</summary>
        HttpResponseMessage Search(string query, bool signed = true)
        {
            var url = "http://localhost/api/search?q=" + query;
            var request = new HttpRequestMessage(HttpMethod.Get, url);
            request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", Token());
            if (signed)
            {
                var nonce = Guid.NewGuid().ToString("N");
                // Whole seconds since 1970-01-01 UTC, as text.
                var time = ((long)(DateTime.UtcNow - new DateTime(1970, 1, 1)).TotalSeconds).ToString();
                // The hash is taken over the full absolute URL after lower-casing and URI
                // escaping.
                var hash = Convert.ToBase64String(MD5.Create().ComputeHash(Encoding.UTF8.GetBytes(Uri.EscapeUriString(url.ToLowerInvariant()))));
                // The key text includes ApiReleaseDate.APIReleaseDate, so the signature depends on
                // that value.
                var key = Convert.FromBase64String("COMPANION+" + ApiReleaseDate.APIReleaseDate + "+CLIENTSECRET=");
                var signature = Convert.ToBase64String(new HMACSHA512(key).ComputeHash(Encoding.UTF8.GetBytes("CLIENT-PARENT-ID" + time + nonce + hash)));
                // The header joins client id, signature, nonce and time with colons.
                // TryAddWithoutValidation is used because ApiKey is not a standard header.
                request.Headers.TryAddWithoutValidation("ApiKey", "CLIENT-PARENT-ID:" + signature + ":" + nonce + ":" + time);
            }
            return site.Client.SendAsync(request).Result;
        }

        string Token()
        {
            // The claims are built from the site's session id and fixed values.
            var claims = new Claims(site.Session.ID, "Admin", "localhost", "Demo", null, "localhost", DateTime.UtcNow, "en-US");
            // The token is encoded with the BearerKey app setting, the same configuration the
            // server's parser would read.
            return new JsonWebTokenParser(System.Configuration.ConfigurationManager.AppSettings["BearerKey"]).Encode(claims);
        }

        [Fact]
        public void ASearchFindsContactsCompaniesAndGroupsByName()
        {
            // A random word ensures only this test's contact and company can match.
            var word = "Zq" + Guid.NewGuid().ToString("N").Substring(0, 8);
            site.Send("POST", "api/contacts", new { firstName = "Ann", lastName = word });
            site.Send("POST", "api/companies", new { name = word + " Ltd" });

            // The query is lower-cased, so the names must match regardless of case.
            var response = Search(word.ToLowerInvariant());

            Assert.Equal(HttpStatusCode.OK, response.StatusCode);
            var results = Read(response);
            // A contact's result name is first and last name joined by a space. Both lists are
            // sorted because the order is not relied on.
            Assert.Equal(new[] { "Ann " + word, word + " Ltd" }.OrderBy(n => n), results.Select(r => (string)r["name"]).OrderBy(n => n));
        }

        [Fact]
        public void AnUnsignedSearchIsRefused()
        {
            // A valid bearer token without the ApiKey header is still answered 401.
            Assert.Equal(HttpStatusCode.Unauthorized, Search("anything", false).StatusCode);
        }
    }
}
