namespace act.web.api
{
	/// <summary>
	/// Fixed texts used to describe response codes in the API documentation. They are const, so
	/// assemblies that use them embed the value and must be rebuilt when a text changes.
	/// </summary>
	public class OpenIDConst
	{
		/// <summary>
		/// Oks the that the request succeeded and that the requested information is in the response.
		/// </summary>
		public const string SwagOk = "OK indicates that the request succeeded and that the requested information is in the response.";

		/// <summary>
		/// No Contents the that the request has been successfully processed and that the response is intentionally blank.
		/// </summary>
		public const string SwagNoContent = "NoContent indicates that the request has been successfully processed and that the response is intentionally blank.";

		/// <summary>
		/// Bads the request that the request could not be understood by the server. BadRequest is sent when no other error is applicable, or if the exact error is unknown or does not have its own error code.
		/// </summary>
		public const string SwagBadRequest = "BadRequest indicates that the request could not be understood by the server. BadRequest is sent when no other error is applicable, or if the exact error is unknown or does not have its own error code.";

		/// <summary>
		/// Unauthorizeds the that the requested resource requires authentication. The WWW-Authenticate header contains the details of how to perform the authentication.
		/// </summary>
		public const string SwagUnauthorized = "Unauthorized indicates that the requested resource requires authentication. The WWW-Authenticate header contains the details of how to perform the authentication.";

		/// <summary>
		/// Not Founds the that the requested resource does not exist on the server.
		/// </summary>
		public const string SwagNotFound = "NotFound indicates that the requested resource does not exist on the server.";

		/// <summary>
		/// Internals the server error.
		/// </summary>
		public const string SwagInternalServerError = "Unexpected error.";
	}
}
