namespace act.web.api.Constants
{
	/// <summary>
	/// The request headers that name the server, the database and the tier of a sign-in.
	/// </summary>
	public static class Headers
	{
		public const string Server = "Act-Server-Name";
		public const string Database = "Act-Database-Name";
		public const string Tier = "Act-Tier";
	}
}
