using System;
using System.Text;

namespace act.web.api
{
	/// <summary>
	/// The release date of this API, part of the key of the trusted clients' signatures.
	/// </summary>
	public static class ApiReleaseDate
	{
		public const string APIReleaseDate = "20221001";

		/// <summary>
		/// The client name as Base64 text of its ASCII bytes.
		/// </summary>
		public static string ClientId(string client)
		{
			return Convert.ToBase64String(Encoding.ASCII.GetBytes(client ?? string.Empty));
		}
	}
}
