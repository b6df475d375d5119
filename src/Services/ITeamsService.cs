using Act.Framework;
using Act.SDK.Mapping;
using act.web.api.models.Teams;
using Microsoft.AspNet.OData.Query;
using System;
using System.Collections.Generic;
using System.Linq;

namespace act.web.api.Services
{
	/// <summary>
	/// Contract for teams and their user rosters. GetTeamRoster takes the team as a string that may
	/// be either its name or its identifier, while every other member takes a Guid. The roster is
	/// returned as UserInfo from the users models namespace, written out in full. Update defaults
	/// partial to false, so leaving it out gives a full update. Roster changes take any sequence of
	/// user identifiers and return only a success flag, not the changed team.
	/// </summary>
	public interface ITeamsService
	{
		/// <summary>
		/// Gets a roster of teams users.
		/// </summary>
		/// <param name="teamNameOrId">Team name or identifier.</param>
		/// <param name="framework"><see cref="ActFramework" /> object.</param>
		/// <param name="mappers">Mapper dependencies.</param>
		/// <returns>Collection of <see cref="UserInfo"/> objects.</returns>
		IEnumerable<act.web.api.models.Users.UserInfo> GetTeamRoster(string teamNameOrId, ActFramework framework,
			IDictionary<Type, Mapper> mappers);

		/// <summary>
		/// Gets the specified team.
		/// </summary>
		/// <param name="id">Team identifier.</param>
		/// <param name="framework"><see cref="ActFramework" /> object.</param>
		/// <param name="mappers">Mapper dependencies.</param>
		/// <returns>Team model.</returns>
		Team Get(Guid id, ActFramework framework, IDictionary<Type, Mapper> mappers);

		/// <summary>
		/// Gets all teams.
		/// </summary>
		/// <param name="options">OdataQueryOptions.</param>
		/// <param name="framework"><see cref="ActFramework" /> object.</param>
		/// <param name="mappers">Mapper dependencies.</param>
		/// <returns>Collection of <see cref="Team"/> objects.</returns>
		IQueryable Get(ODataQueryOptions<Team> options, ActFramework framework, IDictionary<Type, Mapper> mappers);

		/// <summary>
		/// Creates a team.
		/// </summary>
		/// <param name="team">Team to create.</param>
		/// <param name="framework"><see cref="ActFramework" /> object.</param>
		/// <param name="mappers">Mapper dependencies.</param>
		/// <returns>The created team.</returns>
		Team Create(Team team, ActFramework framework, IDictionary<Type, Mapper> mappers);

		/// <summary>
		/// Deletes a team.
		/// </summary>
		/// <param name="id">Team identifier.</param>
		/// <param name="framework"><see cref="ActFramework" /> object.</param>
		/// <returns>True if the team has been deleted. Otherwise, false.</returns>
		bool Delete(Guid id, ActFramework framework);

		/// <summary>
		/// Updates a team.
		/// </summary>
		/// <param name="team">Team to be updated.</param>
		/// <param name="framework"><see cref="ActFramework" /> object.</param>
		/// <param name="mappers">Mapper dependencies.</param>
		/// <param name="partial">A boolean that indicates whether to apply partial updates.</param>
		/// <returns>The modified <see cref="Team"/> model.</returns>
		Team Update(Team team, ActFramework framework, IDictionary<Type, Mapper> mappers, bool partial = false);

		/// <summary>
		/// Adds a users to a team roster.
		/// </summary>
		/// <param name="id">Team identifier.</param>
		/// <param name="users">List of user identifiers.</param>
		/// <param name="framework"><see cref="ActFramework" /> object.</param>
		/// <param name="mappers">Mapper dependencies.</param>
		/// <returns>True if roster updated. Otherwise, false.</returns>
		bool AddUsersToTeamRoster(Guid id, IEnumerable<Guid> users, ActFramework framework, IDictionary<Type, Mapper> mappers);

		/// <summary>
		/// Removes users from a team roster.
		/// </summary>
		/// <param name="id">Team identifier.</param>
		/// <param name="users">List of user identifiers.</param>
		/// <param name="framework"><see cref="ActFramework" /> object.</param>
		/// <param name="mappers">Mapper dependencies.</param>
		/// <returns>True if roster updated. Otherwise, false.</returns>
		bool RemoveUsersFromTeamRoster(Guid id, IEnumerable<Guid> users, ActFramework framework,
			IDictionary<Type, Mapper> mappers);
	}
}
