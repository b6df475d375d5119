// Stand-in for the CRM engine's team manager: teams are rows of the TEAM table.
using System;
using System.Collections.Generic;
using System.Linq;
using Act.Framework.Users;

namespace Act.Framework.Teams
{
    public partial class TeamManager
    {
        readonly ActFramework framework;

        internal TeamManager(ActFramework framework)
        {
            this.framework = framework;
        }

        Store.Table Table => framework.Store.Table("TEAM");

        /// <summary>Every team, by name.</summary>
        public IEnumerable<Team> Teams
        {
            get
            {
                lock (framework.Store.Sync)
                    return Table.Rows.Select(r => new Team(framework, r)).OrderBy(t => t.Name, StringComparer.CurrentCultureIgnoreCase).ToList();
            }
        }

        public Team GetTeam(Guid id)
        {
            lock (framework.Store.Sync)
            {
                var row = Table.Get(id);
                return row == null ? null : new Team(framework, row);
            }
        }

        /// <summary>The team with the name, ignoring case; null when there is none.</summary>
        public Team GetTeam(string name) => Teams.FirstOrDefault(t => string.Equals(t.Name, name, StringComparison.CurrentCultureIgnoreCase));

        public Team CreateTeam(string name, string description, User[] roster)
        {
            Team team;
            lock (framework.Store.Sync)
            {
                var row = Table.Insert(Guid.NewGuid());
                row["NAME"] = name;
                row["DESCRIPTION"] = description;
                team = new Team(framework, row);
            }
            team.AddUsers(roster);
            return team;
        }

        public void RemoveTeam(Team team)
        {
            team.RemoveAllUsers();
            lock (framework.Store.Sync)
                Table.Remove(team.Id);
        }
    }
}
