using System;
using System.Net.Http;
using System.Text;
using Newtonsoft.Json.Linq;

namespace act.web.api.Tests
{
    /// <summary>
    /// What every test file uses: request and response bodies, names no other test has taken, and
    /// the users the Demo database is seeded with.
    /// </summary>
    public static class Shared
    {
        public static readonly Guid Admin = Guid.Parse("5f1b6a52-3c1e-4f43-9d0a-1b2c3d4e5f60");
        public static readonly Guid Jane = Guid.Parse("6a2c7b63-4d2f-4054-8e1b-2c3d4e5f6071");
        public static readonly Guid Viewer = Guid.Parse("7b3d8c74-5e30-4165-9f2c-3d4e5f607182");

        public static StringContent Json(object body) => new StringContent(JToken.FromObject(body).ToString(), Encoding.UTF8, "application/json");

        public static JToken Read(HttpResponseMessage response) => JToken.Parse(response.Content.ReadAsStringAsync().Result);

        public static string Unique(string prefix) => prefix + Guid.NewGuid().ToString("N").Substring(0, 8);
    }
}
