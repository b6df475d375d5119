/*
 * Holds a team's id, name, description and roster as plain properties, with no change tracking of
 * which values were set.
 */
using System;
using System.Collections.Generic;
using Act.SDK.Mapping;
using act.web.api.models.Users;

namespace act.web.api.models.Teams
{
    /// <summary>A team of users.</summary>
    [MapHint("Teams")]
    public class Team
    {
        public Guid Id { get; set; }

        public string Name { get; set; }

        public string Description { get; set; }

        public List<UserInfo> Roster { get; set; }
    }
}
