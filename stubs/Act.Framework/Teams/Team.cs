// Stand-in for the CRM engine's team: a TEAM row whose roster is the link table TEAM_USER; changes are saved at once.
using System;
using System.Collections.Generic;
using System.Linq;
using Act.Framework.Users;

namespace Act.Framework.Teams
{
    public partial class Team
    {
        readonly ActFramework framework;

        internal Team(ActFramework framework, Store.Row row)
        {
            this.framework = framework;
            Row = row;
        }

        internal Store.Row Row { get; }

        Store.Links Members => new Store.Links(framework.Store, "TEAM_USER");

        public Guid Id => Row.ID;

        public string Name
        {
            get => (string)Row["NAME"];
            set { lock (framework.Store.Sync) Row["NAME"] = value; }
        }

        public string Description
        {
            get => (string)Row["DESCRIPTION"];
            set { lock (framework.Store.Sync) Row["DESCRIPTION"] = value; }
        }

        /// <summary>The team's users, in the order of the user list.</summary>
        public IEnumerable<User> Roster
        {
            get
            {
                var ids = Members.Get("TEAMID", Id, "USERID");
                lock (framework.Store.Sync)
                    return framework.Store.Table("USERS").Rows.Where(r => ids.Contains(r.ID)).Select(r => new User(framework, r)).ToList();
            }
        }

        public void AddUsers(User[] users)
        {
            foreach (var user in users ?? new User[0])
                Members.Add("TEAMID", Id, "USERID", user.ID);
        }

        public void RemoveUsers(User[] users)
        {
            foreach (var user in users ?? new User[0])
                Members.Remove("TEAMID", Id, "USERID", user.ID);
        }

        public void RemoveAllUsers() => Members.RemoveAll("TEAMID", Id);

        public override string ToString() => Name;
    }
}
