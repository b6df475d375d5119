/*
 * Makes and checks HS256 tokens with one shared key. Encode serializes the payload with Json.NET
 * and Base64url-encodes the fixed header and the payload. It then signs the two, joined by a dot,
 * with HMAC-SHA256. Decode splits on dots and recomputes that signature over the first two parts.
 * It compares the result with the third part before it reads the payload. The header part is
 * covered by the signature but never parsed.
 */
using System;
using System.Security;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json;

namespace act.web.http.Services
{
	/// <summary>
	/// A JSON Web Token signed with HMAC-SHA256: header, payload and signature, each Base64url
	/// text, joined by dots. The payload's member names are its DataMember names.
	/// </summary>
	public class JsonWebTokenParser : IJsonWebTokenParser
	{
		const string Header = "{\"alg\":\"HS256\",\"typ\":\"JWT\"}";

		readonly byte[] key;

		public JsonWebTokenParser(string key)
		{
			this.key = Encoding.UTF8.GetBytes(key ?? string.Empty);
		}

		public string Encode(object payload)
		{
			var content = Base64UrlEncode(Encoding.UTF8.GetBytes(Header)) + "." + Base64UrlEncode(Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(payload)));
			return content + "." + Base64UrlEncode(Sign(content));
		}

		public T Decode<T>(string token)
		{
			var parts = (token ?? string.Empty).Split('.');
			if (parts.Length != 3)
				throw new SecurityException("The token is malformed.");

			byte[] signature;
			try
			{
				signature = Base64UrlDecode(parts[2]);
			}
			catch (FormatException)
			{
				throw new SecurityException("The token is malformed.");
			}

			var expected = Sign(parts[0] + "." + parts[1]);
			// The loop visits every byte and ORs the differences instead of returning at the first
			// mismatch, so its time does not depend on where the bytes differ. The length XOR
			// makes a signature of the wrong length fail.
			var difference = expected.Length ^ signature.Length;
			for (int i = 0; i < expected.Length && i < signature.Length; i++)
				difference |= expected[i] ^ signature[i];
			if (difference != 0)
				throw new SecurityException("The token signature is invalid.");

			return JsonConvert.DeserializeObject<T>(Encoding.UTF8.GetString(Base64UrlDecode(parts[1])));
		}

		byte[] Sign(string content)
		{
			using (var hmac = new HMACSHA256(key))
			{
				return hmac.ComputeHash(Encoding.UTF8.GetBytes(content));
			}
		}

		static string Base64UrlEncode(byte[] data)
		{
			return Convert.ToBase64String(data).TrimEnd('=').Replace('+', '-').Replace('/', '_');
		}

		internal static byte[] Base64UrlDecode(string text)
		{
			text = text.Replace('-', '+').Replace('_', '/');
			// The stripped padding is restored. A 6-character text gets (4 - 2) % 4 = 2 '=' signs,
			// and an 8-character text gets (4 - 0) % 4 = 0.
			return Convert.FromBase64String(text.PadRight(text.Length + (4 - text.Length % 4) % 4, '='));
		}
	}
}
