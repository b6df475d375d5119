namespace act.web.http.Services
{
	/// <summary>
	/// Writes a payload into a signed token and reads it back.
	/// </summary>
	public interface IJsonWebTokenParser
	{
		string Encode(object payload);

		/// <summary>
		/// Throws a SecurityException for a token that is malformed or not signed with this key.
		/// </summary>
		T Decode<T>(string token);
	}
}
