using System;

namespace act.web.api.models.Users
{
    /// <summary>A permission that may be given to a user: its id and its name.</summary>
    public class Permission
    {
        public Guid Id { get; set; }

        public string Alias { get; set; }
    }
}
