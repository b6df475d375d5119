using System;
using System.Collections.Generic;

namespace act.web.api.models.Teams
{
    /// <summary>The users to add to or remove from a team's roster.</summary>
    public class TeamRoster
    {
        public List<Guid> Users { get; set; }
    }
}
