using Act.Framework;
using act.web.api.models.Users;
using Microsoft.AspNet.OData.Query;
using System;
using System.Collections.Generic;
using System.Linq;

namespace act.web.api.Services
{
	/// <summary>
	/// Defines functionality available from the UserPreferencesService contract.
	/// </summary>
	public interface IUserPreferencesService
	{
		/// <summary>
		/// Creates or modifies the specified preference.
		/// </summary>
		/// <param name="preference">Preference to create or modify.</param>
		/// <param name="persist">Indicates whether to persist changed.</param>
		/// <param name="framework"><see cref="ActFramework" /> object.</param>
		/// <returns>Updated preference.</returns>
		Preference CreateOrModifyPreference(Preference preference, bool persist, ActFramework framework);

		/// <summary>
		/// Delete the specified preference.
		/// </summary>
		/// <param name="id">Preference identifier.</param>
		/// <param name="framework"><see cref="ActFramework" /> object.</param>
		/// <returns>True if the preference is deleted. Otherwise, false.</returns>
		bool DeletePreference(string id, ActFramework framework);

		/// <summary>
		/// Gets all preferences for the specified user identifier.
		/// </summary>
		/// <param name="id">User identifier.</param>
		/// <param name="framework"><see cref="ActFramework" /> object.</param>
		/// <param name="options">Options such as filter, sorting, etc.</param>
		/// <returns>Collection of <see cref="Preference"/> objects.</returns>
		IQueryable GetAllPreferences(Guid id, ActFramework framework, ODataQueryOptions<Preference> options);

		/// <summary>
		/// Gets the specified preferences for the specified user.
		/// </summary>
		/// <param name="id">User identifier.</param>
		/// <param name="base64Keys">A collection of base-64 encoded names.</param>
		/// <param name="framework"><see cref="ActFramework" /> object.</param>
		/// <returns>Collection of <see cref="Preference"/> objects.</returns>
		IEnumerable<Preference> GetPreferences(Guid id, string[] base64Keys, ActFramework framework);

		/// <summary>
		/// Returns a collection of preferences beginning with a specific value.
		/// </summary>
		/// <param name="id">User identifier.</param>
		/// <param name="name">Preference name on which to match.</param>
		/// <param name="framework"><see cref="ActFramework" /> object.</param>
		/// <returns>Collection of <see cref="Preference"/> objects.</returns>
		IEnumerable<Preference> GetPreferencesByPrefixMatch(Guid id, string name, ActFramework framework);
	}
}
