// Small working replacement of the engine SDK's API release date: the date and the client id
// that start the key of the trusted clients' signatures.
using System;
using System.Text;

namespace Act.SDK.Mapping
{
    public static class ApiReleaseDate
    {
        public const string APIReleaseDate = "20221001";

        /// <summary>The client name as Base64 text of its ASCII bytes.</summary>
        public static string ClientId(string client = null)
        {
            return Convert.ToBase64String(Encoding.ASCII.GetBytes(client ?? string.Empty));
        }
    }
}
