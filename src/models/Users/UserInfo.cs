using System;
using Act.Framework.Users;

namespace act.web.api.models.Users
{
    /// <summary>A user of the database: its id, names, role and e-mail address.</summary>
    [Act.SDK.Mapping.MapHint]
    public class UserInfo
    {
        public Guid ID { get; set; }

        public string UserName { get; set; }

        public string DisplayName { get; set; }

        public string Email { get; set; }

        public string Role { get; set; }

        public Status Status { get; set; }
    }
}
