using System;
using Act.Framework.Users;

namespace act.web.api.models.Users
{
    /// <summary>
    /// Makes an existing contact a user: the user's name and password, role, status, permissions and
    /// password rules.
    /// </summary>
    public class ConvertContact
    {
        public string Username { get; set; }

        public string Password { get; set; }

        public string RoleName { get; set; }

        public Status Status { get; set; }

        public UserPermissions Permissions { get; set; }

        public bool MustChangePassword { get; set; }

        public bool CanChangePassword { get; set; } = true;

        public DateTime? PasswordExpires { get; set; }
    }
}
