using System;
using Act.SDK.Mapping;

namespace act.web.api.Auth
{
    /// <summary>
    /// Logs a user on to a database and caches the session; returns the user's id.
    /// </summary>
    public interface IActAuthenticator
    {
        Guid Connect(AuthenticationMechanisms mechanism, string username, string password, string server, string database, string tier, bool isElevated, bool refresh);
    }
}
