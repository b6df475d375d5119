using System;
using System.Collections.Generic;
using System.Linq;
using Act.Framework;
using Act.Framework.Teams;
using Act.Framework.Users;
using Act.SDK.Mapping;
using Act.SDK.Mapping.Converters;
using Act.SDK.Mapping.Exceptions;
using Microsoft.AspNet.OData.Query;
using act.web.api.models.Teams;
using act.web.api.models.Users;
using FrameworkTeam = Act.Framework.Teams.Team;

namespace act.web.api.Services
{
	public class TeamsService : ITeamsService
	{
		/// <summary>
		/// A value that parses as a Guid is always looked up by id, never by name, so a team whose
		/// name is itself a Guid string cannot be found this way. An unknown team gives an empty
		/// roster, not null.
		/// </summary>
		public IEnumerable<UserInfo> GetTeamRoster(string teamNameOrId, ActFramework framework, IDictionary<Type, Mapper> mappers)
		{
			FrameworkTeam team;
			Guid id;
			if(Guid.TryParse(teamNameOrId, out id))
			{
				team = framework.Teams.GetTeam(id);
			}
			else
			{
				team = framework.Teams.GetTeam(teamNameOrId);
			}
			return GetTeamRoster(team, mappers);
		}

		public models.Teams.Team Get(Guid id, ActFramework framework, IDictionary<Type, Mapper> mappers)
		{
			var team = framework.Teams.GetTeam(id);
			if (team == null)
			{
				return null;
			}

			var atlasTeam = mappers[typeof(models.Teams.Team)].MapFromWithoutCustomFields<models.Teams.Team, FrameworkEntity<FrameworkTeam>, FrameworkTeam>(new FrameworkEntity<FrameworkTeam>(team), null);
			atlasTeam.Roster = GetTeamRoster(team, mappers).ToList();
			return atlasTeam;
		}

		/// <summary>
		/// Every team and its whole roster are mapped before the OData options run, and the options
		/// are then applied in memory over that list.
		/// </summary>
		public IQueryable Get(ODataQueryOptions<models.Teams.Team> options, ActFramework framework, IDictionary<Type, Mapper> mappers)
		{
			var teams = framework.Teams.Teams.Select(t =>
			{
				var team = mappers[typeof(models.Teams.Team)].MapFromWithoutCustomFields<models.Teams.Team, FrameworkEntity<FrameworkTeam>, FrameworkTeam>(new FrameworkEntity<FrameworkTeam>(t), null);
				team.Roster = GetTeamRoster(t, mappers).ToList();
				return team;
			}).AsQueryable();
			if(options == null)
			{
				return teams;
			}
			return options.ApplyTo(teams);
		}

		public models.Teams.Team Create(models.Teams.Team team, ActFramework framework, IDictionary<Type, Mapper> mappers)
		{
			// Users are matched by ID against existing framework users, so unknown IDs are dropped
			// without error.
			var roster = GetUsers(team.Roster, framework);
			var atlasTeam = framework.Teams.CreateTeam(team.Name, team.Description, roster.ToArray());
			
			var atlasTeamDto = mappers[typeof(models.Teams.Team)].MapFromWithoutCustomFields<models.Teams.Team, FrameworkEntity<FrameworkTeam>, FrameworkTeam>(new FrameworkEntity<FrameworkTeam>(atlasTeam), null);
			atlasTeamDto.Roster = GetTeamRoster(atlasTeam, mappers).ToList();
			return atlasTeamDto;
		}

		public bool Delete(Guid id, ActFramework framework)
		{
			var team = framework.Teams.GetTeam(id);
			if (team == null)
			{
				return false;
			}
			framework.Teams.RemoveTeam(team);
			return true;
		}

		public models.Teams.Team Update(models.Teams.Team team, ActFramework framework, IDictionary<Type, Mapper> mappers, bool partial = false)
		{
			var atlasTeam = framework.Teams.GetTeam(team.Id);
			if (atlasTeam == null)
			{
				return null;
			}
			
			if(partial)
			{
				// The duplicate-name check runs before any field is changed, so a name clash
				// throws with the team left as it was. Names are compared ignoring case in the
				// current culture, and a name that differs only in case skips this block.
				if(!string.IsNullOrEmpty(team.Name) && !atlasTeam.Name.Equals(team.Name, StringComparison.CurrentCultureIgnoreCase))
				{
					if(framework.Teams.GetTeam(team.Name) != null)
					{
						var validation = new System.Web.Http.ModelBinding.ModelStateDictionary();
						validation.AddModelError("Name", string.Format("Team with name '{0}' already exist.", team.Name));
						throw new ModelStateException("Model validation exceptions") { ModelState = validation };
					}
					atlasTeam.Name = team.Name;
				}

				// In partial mode a null Description or Roster leaves that field as it is, while
				// an empty Roster clears every member.
				if(team.Description != null)
					atlasTeam.Description = team.Description;

				if(team.Roster != null)
				{
					// remove all roster members
					atlasTeam.RemoveAllUsers();

					// add passed users
					var roster = GetUsers(team.Roster, framework);
					atlasTeam.AddUsers(roster.ToArray());
				}
			}
			else
			{
				if(!atlasTeam.Name.Equals(team.Name, StringComparison.CurrentCultureIgnoreCase))
				{
					if(framework.Teams.GetTeam(team.Name) != null)
					{
						var validation = new System.Web.Http.ModelBinding.ModelStateDictionary();
						validation.AddModelError("Name", string.Format("Team with name '{0}' already exist.", team.Name));
						throw new ModelStateException("Model validation exceptions") { ModelState = validation };
					}
					atlasTeam.Name = team.Name;
				}
				// A full update always overwrites Description, even with null, and replaces the
				// roster with the passed users.
				atlasTeam.Description = team.Description;
				atlasTeam.RemoveAllUsers();
				var roster = GetUsers(team.Roster ?? new List<UserInfo>(), framework);
				atlasTeam.AddUsers(roster.ToArray());
			}


			var atlasTeamDto = mappers[typeof(models.Teams.Team)].MapFromWithoutCustomFields<models.Teams.Team, FrameworkEntity<FrameworkTeam>, FrameworkTeam>(new FrameworkEntity<FrameworkTeam>(atlasTeam), null);
			atlasTeamDto.Roster = GetTeamRoster(atlasTeam, mappers).ToList();
			return atlasTeamDto;
		}

		public bool AddUsersToTeamRoster(Guid id, IEnumerable<Guid> users, ActFramework framework, IDictionary<Type, Mapper> mappers)
		{
			var team = framework.Teams.GetTeam(id);
			if (team == null)
			{
				return false;
			}

			// Returns true whenever the team exists, even if none of the IDs match a user.
			var roster = GetUsers(users.ToList(), framework);
			team.AddUsers(roster.ToArray());

			return true;
		}

		public bool RemoveUsersFromTeamRoster(Guid id, IEnumerable<Guid> users, ActFramework framework, IDictionary<Type, Mapper> mappers)
		{
			var team = framework.Teams.GetTeam(id);
			if (team == null)
			{
				return false;
			}

			var remove = GetUsers(users.ToList(), framework);
			team.RemoveUsers(remove.ToArray());

			return true;
		}

		private IEnumerable<UserInfo> GetTeamRoster(FrameworkTeam team, IDictionary<Type, Mapper> mappers)
		{
			if(team == null)
			{
				yield break;
			}

			foreach(var user in team.Roster)
			{
				var atlasUser = mappers[typeof(UserInfo)].MapFromWithoutCustomFields<UserInfo, FrameworkEntity<User>, User>(new FrameworkEntity<User>(user), null);
				atlasUser.Email = user.Contact?.ValidEmailAddress;
				atlasUser.Role = user.Role.Name;
				yield return atlasUser;
			}
		}

		/// <summary>
		/// Each framework user is tested once against the passed IDs, so a duplicated ID still adds
		/// that user only once. The result is lazy and is read when the caller calls ToArray.
		/// </summary>
		private IEnumerable<User> GetUsers(List<UserInfo> users, ActFramework framework)
		{
			var userIds = users.Select(x => x.ID).AsEnumerable();
			return framework.Users.Users.Where(x => userIds.Contains(x.ID));
		}

		private IEnumerable<User> GetUsers(List<Guid> users, ActFramework framework)
		{
			return framework.Users.Users.Where(x => users.Contains(x.ID));
		}
	}
}
