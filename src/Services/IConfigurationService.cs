using System;

namespace act.web.api.Services
{
	/// <summary>
	/// How a setting is read when both the customer settings and appSettings may hold it.
	/// </summary>
	[Flags]
	public enum ConfigOperations
	{
		None = 0,
		PreferCustomer = 1,
		PreferDormerel = 2,
		Concatenate = 4,
		SplitUnique = 8
	}

	public interface IConfigurationService
	{
		string GetValue(string key, ConfigOperations operations, string separator = null);

		string SetValue(string key, string value, ConfigOperations operations = ConfigOperations.None, string separator = null);
	}
}
