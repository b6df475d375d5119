using Act.Framework;
using Act.SDK.Mapping;
using act.web.api.models.Users;
using Microsoft.AspNet.OData.Query;
using System;
using System.Collections.Generic;
using System.Linq;

namespace act.web.api.Services
{
	/// <summary>
	/// Interface that defines the UserService contract.
	/// </summary>
	public interface IUserService
	{
		/// <summary>
		/// Gets a specified user.
		/// </summary>
		/// <param name="id">Full contact identifier.</param>
		/// <param name="framework"><see cref="ActFramework" /> object.</param>
		/// <param name="mappers">Mapper dependencies.</param>
		/// <returns>The specified <see cref="UserInfo"/>.</returns>
		UserInfo Get(Guid id, ActFramework framework, IDictionary<Type, Mapper> mappers);

		/// <summary>
		/// Gets a list of users.
		/// </summary>
		/// <param name="framework"><see cref="ActFramework" /> object.</param>
		/// <param name="mappers">Mapper dependencies.</param>
		/// <param name="options">ODataQueryOptions.</param>
		/// <returns>Collection of <see cref="UserInfo"/>.</returns>
		IQueryable Get(ActFramework framework, IDictionary<Type, Mapper> mappers, ODataQueryOptions<UserInfo> options = null);

		/// <summary>
		/// Creates a contact allowing the specified user to be a user.
		/// </summary>
		/// <param name="id">Full contact identifier.</param>
		/// <param name="user">User data.</param>
		/// <param name="framework"><see cref="ActFramework" /> object.</param>
		/// <param name="mappers">Mapper dependencies.</param>
		/// <returns>The created <see cref="UserInfo"/>.</returns>
		UserInfo Create(Guid id, ConvertContact user, ActFramework framework, IDictionary<Type, Mapper> mappers);

		/// <summary>
		/// Creates a new, standalone user.
		/// </summary>
		/// <param name="id">Temporary identifier that will be replaced.</param>
		/// <param name="user">User data.</param>
		/// <param name="framework"><see cref="ActFramework" /> object.</param>
		/// <param name="mappers">Mapper dependencies.</param>
		/// <returns>The created <see cref="UserInfo"/>.</returns>
		UserInfo Create(Guid id, NewUser user, ActFramework framework, IDictionary<Type, Mapper> mappers);

		/// <summary>
		/// Gets the permissions granted to a user.
		/// </summary>
		/// <param name="userId">User identifier.</param>
		/// <param name="framework"><see cref="ActFramework" /> object.</param>
		/// <param name="mappers">Mapper dependencies.</param>
		/// <param name="options">ODataQueryOptions.</param>
		/// <returns>A collection of <see cref="Feature"/>.</returns>
		IQueryable GetPermissions(Guid userId, ActFramework framework, IDictionary<Type, Mapper> mappers, ODataQueryOptions<Feature> options);

		/// <summary>
		/// Gets the features available to the specified permission.
		/// </summary>
		/// <param name="userId">User identifier.</param>
		/// <param name="id">Permission identifier.</param>
		/// <param name="framework"><see cref="ActFramework" /> object.</param>
		/// <param name="mappers">Mapper dependencies.</param>
		/// <returns><see cref="Feature"/>object.</returns>
		Feature GetPermissions(Guid userId, Guid id, ActFramework framework, IDictionary<Type, Mapper> mappers);

		/// <summary>
		/// Gets the permissions available to apply to a user.
		/// </summary>
		/// <param name="userId">User identifier.</param>
		/// <param name="framework"><see cref="ActFramework" /> object.</param>
		/// <param name="options">ODataQueryOptions.</param>
		/// <returns>Collection of <see cref="Permission"/>.</returns>
		IQueryable GetAvailablePermissions(Guid userId, ActFramework framework, ODataQueryOptions<Permission> options);

		/// <summary>
		/// Gets the users accessors.
		/// </summary>
		/// <param name="framework"><see cref="ActFramework" /> object.</param>
		/// <param name="options">Options such as filter, sorting, etc.</param>
		/// <returns>A collection of <see cref="Accessor"/>.</returns>
		IQueryable GetAccessors(ActFramework framework, ODataQueryOptions<Accessor> options);

		/// <summary>
		/// Deletes a specified user.
		/// </summary>
		/// <param name="id">User identifier.</param>
		/// <param name="reassignTo">Reassign records associated to the specified user to another user based on the user identifier.</param>
		/// <param name="removeContact">If true and contact is marked as a user, the contact-user relationship
		/// will be removed. Otherwise, false.</param>
		/// <param name="framework"><see cref="ActFramework" /> object.</param>
		/// <returns>True if the user was deleted. Otherwise, false.</returns>
		bool Delete(Guid id, Guid? reassignTo, bool removeContact, ActFramework framework);

		/// <summary>
		/// Gets specified preferences for a user.
		/// </summary>
		/// <param name="id">User identifier.</param>
		/// <param name="base64Keys">Collection of base-64 encoded strings each representing the lower cased full name of the preference.</param>
		/// <param name="framework"><see cref="ActFramework" /> object.</param>
		/// <returns>Collection of <see cref="Preference"/>.</returns>
		IEnumerable<Preference> GetPreferences(Guid id, string[] base64Keys, ActFramework framework);

		/// <summary>
		/// Creates or modifies the specified preference.
		/// </summary>
		/// <param name="preference">Preference to create or modify.</param>
		/// <param name="persist">Indicates whether to persist changed.</param>
		/// <param name="framework"><see cref="ActFramework" /> object.</param>
		/// <returns>Updated preference.</returns>
		Preference CreateOrModifyPreference(Preference preference, bool persist, ActFramework framework);

		/// <summary>
		/// Gets all preferences for the specified user identifier.
		/// </summary>
		/// <param name="id">User identifier.</param>
		/// <param name="framework"><see cref="ActFramework" /> object.</param>
		/// <param name="options">ODataQueryOptions.</param>
		/// <returns>Collection of <see cref="Preference"/> objects.</returns>
		IQueryable GetAllPreferences(Guid id, ActFramework framework, ODataQueryOptions<Preference> options);

		/// <summary>
		/// Delete the specified preference.
		/// </summary>
		/// <param name="id">Preference identifier.</param>
		/// <param name="framework"><see cref="ActFramework" /> object.</param>
		/// <returns>True if the preference is deleted. Otherwise, false.</returns>
		bool DeletePreference(string id, ActFramework framework);
	}
}
